/*
 * Builds the editor window. It registers the font-group tools by key on the toolbars manager, then
 * hands the manager and the text control to RibbonGroupFont. Each key press goes to letter speech,
 * and each key or mouse release asks the font group to refresh its buttons. The Voice menu drives
 * the same LetterSpeechHandler through IVoiceNames.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Infragistics.Win.UltraWinToolbars;
using Scilene.Objects;
using TXTextControl;

namespace linglyder
{
    /// <summary>
    /// The main window: the text control, the toolbars with every tool of the font group, and
    /// letter speech for each key typed, with a Voice menu.
    /// </summary>
    internal class MainWindow : Form
    {
        internal readonly TextControl TextControl = new TextControl { Dock = DockStyle.Fill, Font = new Font(FontFamily.GenericSansSerif, 12f) };
        internal readonly UltraToolbarsManager ToolbarsManager = new UltraToolbarsManager();
        internal readonly LetterSpeechHandler LetterSpeech = new LetterSpeechHandler(null);
        internal readonly RibbonGroupFont FontGroup;

        public MainWindow()
        {
            Text = "linglyder";
            ClientSize = new Size(1000, 560);

            // Every tool is added before FontGroup is built, so all of them exist when it receives
            // the manager.
            ToolbarsManager.Tools.Add(new FontListTool("FontName"));
            ToolbarsManager.Tools.Add(new ComboBoxTool("FontSize"));
            foreach (string key in new[] { "Grow Font", "Shrink Font", "Bold", "Italic", "Strikethrough" })
                ToolbarsManager.Tools.Add(new StateButtonTool(key));
            ToolbarsManager.Tools.Add(new PopupMenuTool("UnderlineStyles"));
            foreach (string key in new[] { "Single", "Double", "SingleWordsOnly", "DoubledWordsOnly" })
                ToolbarsManager.Tools.Add(new StateButtonTool(key));
            ToolbarsManager.Tools.Add(new PopupColorPickerTool("Font Color"));
            ToolbarsManager.Tools.Add(new PopupColorPickerTool("Text Highlight Color"));
            ToolbarsManager.Tools.Add(new PopupMenuTool("Change Case"));
            foreach (string key in new[] { "Sentence Case", "lowercase", "UPPERCASE", "Capitalize Each Word", "tOGGLE cASE", "Clear Formatting" })
                ToolbarsManager.Tools.Add(new ButtonTool(key));

            FontGroup = new RibbonGroupFont(TextControl, ToolbarsManager);
            // KeyDown passes the key code, so it fires for every key, Shift and the arrows
            // included, and again for each repeat while a key is held.
            TextControl.KeyDown += (s, e) => LetterSpeech.Speak(e.KeyValue);
            TextControl.KeyUp += (s, e) => FontGroup.EnableToolButtons();
            TextControl.MouseUp += (s, e) => FontGroup.EnableToolButtons();

            // The text control is added first because WinForms docks from the end of the Controls
            // collection. The later menu and tool strip then take the top, and the filled text
            // control gets the rest.
            Controls.Add(TextControl);
            ToolbarsManager.DockWithinContainer = this;
            MainMenuStrip = new MenuStrip();
            MainMenuStrip.Items.Add(VoiceMenu(LetterSpeech));
            Controls.Add(MainMenuStrip);
        }

        /// <summary>The installed voices, the first one chosen, and the letter switch.</summary>
        private ToolStripMenuItem VoiceMenu(IVoiceNames voiceNames)
        {
            var menu = new ToolStripMenuItem("Voice");
            var voiceItems = new List<ToolStripMenuItem>();
            foreach (string voice in voiceNames.GetInstalledVoices())
            {
                // Each handler captures its own voice and item, since a foreach variable is fresh
                // per iteration, and a click unticks every other item.
                var item = new ToolStripMenuItem(voice) { Checked = voiceItems.Count == 0 };
                item.Click += (s, e) =>
                {
                    voiceNames.SelectVoiceByName(voice);
                    voiceItems.ForEach(other => other.Checked = other == item);
                };
                voiceItems.Add(item);
                menu.DropDownItems.Add(item);
            }
            // The first voice is also selected in code so that speech matches the ticked item;
            // with no voices installed, nothing is selected.
            if (voiceItems.Count > 0) { voiceNames.SelectVoiceByName(voiceItems[0].Text); }

            var speakLetter = new ToolStripMenuItem("Speak letter") { CheckOnClick = true };
            speakLetter.CheckedChanged += (s, e) => LetterSpeech.SetSpeakLetter(speakLetter.Checked);
            menu.DropDownItems.Add(new ToolStripSeparator());
            menu.DropDownItems.Add(speakLetter);
            return menu;
        }
    }
}
