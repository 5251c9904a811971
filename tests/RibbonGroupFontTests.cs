/*
 * Drives the main window's font group and letter speech the way user input would, calling the
 * tools' and text control's non-public handlers (OnToolClick, OnMouseUp, OnKeyDown, OnToolKeyDown)
 * by reflection. Each test gets a new MainWindow, which Dispose releases. Select ends with a mouse
 * up so the window can refresh its tools from the selection. Marks reads formatting one character
 * at a time and leaves the selection moved. Spoken points process standard output at a temp file
 * through libc to capture what the native speech code prints.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Infragistics.Win.UltraWinToolbars;
using linglyder;
using Scilene.Objects;
using TXTextControl;
using Xunit;

/// <summary>The font group and letter speech as the main window joins them, on the stand-ins.</summary>
public class RibbonGroupFontTests : IDisposable
{
    private readonly MainWindow _window = new MainWindow();
    private TextControl Text { get { return _window.TextControl; } }

    public void Dispose()
    {
        _window.Dispose();
    }

    private T Tool<T>(string key) where T : ToolBase
    {
        // Throws InvalidCastException when the tool under that key is of another type.
        return (T)_window.ToolbarsManager.Tools[key];
    }

    private static void Call(object target, string method, params object[] args)
    {
        // If the method is missing, GetMethod yields null and the Invoke throws, so a renamed
        // handler fails the test.
        target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(target, args);
    }

    private void Click(string buttonKey)
    {
        Call(Tool<ButtonTool>(buttonKey), "OnToolClick");
    }

    /// <summary>Selects as the user does: the selection is set, then the mouse is released.</summary>
    private void Select(int start, int length)
    {
        Text.Select(start, length);
        // The release carries no button. The tests rely on the window updating its tools after
        // this call.
        Call(Text, "OnMouseUp", new MouseEventArgs(MouseButtons.None, 1, 0, 0, 0));
    }

    /// <summary>A mark for each character: '+' where the format test holds.</summary>
    private string Marks(Func<Selection, bool> test)
    {
        // Reselects each character in turn, so afterwards only the last character is selected.
        // Tests call Select again before acting. Bold on "two" in "one two" gives "----+++".
        return new string(Enumerable.Range(0, Text.Text.Length).Select(i => { Text.Select(i, 1); return test(Text.Selection) ? '+' : '-'; }).ToArray());
    }

    [Fact]
    public void Start_ToolsShowTheCaretFont()
    {
        // The caret starts at 12 points.
        Assert.Equal("12", Tool<ComboBoxTool>("FontSize").Text);
        Assert.Equal(Text.Font.Name, Tool<FontListTool>("FontName").Value);
        Assert.IsType<ButtonTool>(_window.ToolbarsManager.Tools["FontDialog"]);
    }

    [Fact]
    public void BoldItalicStrikethrough_OnTheSelection()
    {
        Text.Text = "one two";
        Select(4, 3);
        Tool<StateButtonTool>("Bold").Checked = true;
        Tool<StateButtonTool>("Italic").Checked = true;
        Tool<StateButtonTool>("Strikethrough").Checked = true;
        Assert.Equal("----+++", Marks(s => s.Bold && s.Italic && s.Strikeout));

        Select(4, 3);
        // Unchecking Bold removes only bold; italic stays.
        Tool<StateButtonTool>("Bold").Checked = false;
        Assert.Equal("-------", Marks(s => s.Bold));
        Assert.Equal("----+++", Marks(s => s.Italic));
    }

    [Fact]
    public void Underline_MenuStyles_ButtonReappliesLastOrRemoves_StyleButtonsFollow()
    {
        Text.Text = "one two";
        Select(0, 3);
        var underline = Tool<PopupMenuTool>("UnderlineStyles");
        var styles = new[] { "Single", "Double", "SingleWordsOnly", "DoubledWordsOnly" };
        // Pairs each menu key with its style; "Double" maps to Doubled.
        foreach (var (key, style) in styles.Zip(new[] { FontUnderlineStyle.Single, FontUnderlineStyle.Doubled, FontUnderlineStyle.SingleWordsOnly, FontUnderlineStyle.DoubledWordsOnly }, (k, s) => (k, s)))
        {
            Tool<StateButtonTool>(key).Checked = true;
            Assert.Equal(style, Text.Selection.Underline);
            Assert.True(underline.Checked);
            // The styles are exclusive: only the one just chosen stays checked.
            Assert.Equal(new[] { key }, styles.Where(k => Tool<StateButtonTool>(k).Checked));
        }

        // Unchecking the parent menu removes the underline and clears every style button.
        underline.Checked = false;
        Assert.Equal(FontUnderlineStyle.None, Text.Selection.Underline);
        Assert.DoesNotContain(styles, k => Tool<StateButtonTool>(k).Checked);

        Select(4, 3);
        // Checking it again on another selection applies the last style used, which is
        // DoubledWordsOnly from the loop.
        underline.Checked = true;
        Assert.Equal(FontUnderlineStyle.DoubledWordsOnly, Text.Selection.Underline);
        Assert.True(Tool<StateButtonTool>("DoubledWordsOnly").Checked);
    }

    [Fact]
    public void FontName_FromTheList()
    {
        Text.Text = "abc";
        Select(1, 2);
        Tool<FontListTool>("FontName").Value = "Serif";
        Assert.Equal("-++", Marks(s => s.FontName == "Serif"));
    }

    [Fact]
    public void FontSize_TypedAndAppliedOnReturn()
    {
        Text.Text = "one two";
        Select(0, 3);
        var size = Tool<ComboBoxTool>("FontSize");
        // The typed size does nothing until Return. Both words end at 18 points (360), not just
        // the one selected when Return was pressed.
        size.Text = "18";
        Select(4, 3);
        Call(size, "OnToolKeyDown", Keys.Return);
        Assert.Equal("+++-+++", Marks(s => s.FontSize == 360));
    }

    [Fact]
    public void GrowAndShrinkFont_ByTheirSteps()
    {
        Text.Text = "abc";
        Select(0, 3);
        var size = Tool<ComboBoxTool>("FontSize");
        StateButtonTool grow = Tool<StateButtonTool>("Grow Font"), shrink = Tool<StateButtonTool>("Shrink Font");
        // Each row gives a tool, a starting size and the expected size. Grow moves 10.5 to 11, 50
        // to 72 and 72 to 80. Shrink moves 85 to 80, 90 to 80 and 100 to 90.
        var steps = new[]
        {
            (grow, "10.5", "11"), (grow, "13", "14"), (grow, "14", "16"), (grow, "30", "36"), (grow, "40", "48"), (grow, "50", "72"), (grow, "72", "80"),
            (shrink, "12", "11"), (shrink, "13", "12"), (shrink, "28", "26"), (shrink, "30", "28"), (shrink, "40", "36"), (shrink, "50", "48"),
            (shrink, "80", "72"), (shrink, "85", "80"), (shrink, "90", "80"), (shrink, "100", "90"),
        };
        foreach (var (tool, from, to) in steps)
        {
            size.Text = from;
            tool.Checked = true;
            Assert.Equal(to, size.Text);
            // The selection stores the size in points times 20, and the tool springs back
            // unchecked.
            Assert.Equal(int.Parse(to) * 20, Text.Selection.FontSize);
            Assert.False(tool.Checked);
        }
    }

    [Fact]
    public void FontColor_PickedApplies_ArmedAppliesOnMouseRelease()
    {
        PickedAndArmed("Font Color", s => s.ForeColor);
    }

    [Fact]
    public void TextHighlightColor_PickedApplies_ArmedAppliesOnMouseRelease_AgainRestores()
    {
        PickedAndArmed("Text Highlight Color", s => s.TextBackColor);
        // With the picker still armed, releasing again over text already in the armed colour
        // restores the control's own background.
        Select(8, 4);
        Assert.Equal(Text.TextBackColor.ToArgb(), Text.Selection.TextBackColor.ToArgb());
    }

    private void PickedAndArmed(string key, Func<Selection, Color> color)
    {
        var picker = Tool<PopupColorPickerTool>(key);
        Text.Text = "red and blue";
        Select(0, 3);
        // A picked colour goes straight to the current selection.
        picker.SelectedColor = Color.Red;

        Select(8, 0);
        picker.SelectedColor = Color.Blue;
        // With an empty selection, checking the picker arms it: the cursor becomes a hand, and the
        // colour lands only when the mouse is released over "blue". The picker stays armed
        // afterwards.
        picker.Checked = true;
        Assert.Equal(Cursors.Hand, Text.Cursor);
        Select(8, 4);

        Assert.Equal("+++---------", Marks(s => color(s).ToArgb() == Color.Red.ToArgb()));
        Assert.Equal("--------++++", Marks(s => color(s).ToArgb() == Color.Blue.ToArgb()));
        Assert.True(picker.Checked);
    }

    [Fact]
    public void ChangeCase_FiveModes_KeepingFormats()
    {
        // Rows give the key, the input and the output. Sentence case capitalises after ". " and
        // after a line break, UPPERCASE turns "2u" into "2U", and a hyphen starts a new word.
        var cases = new[]
        {
            ("Sentence Case", "hello WORLD. new one\nnext", "Hello world. New one\nNext"),
            ("lowercase", "Hello World", "hello world"),
            ("UPPERCASE", "Hello 2u", "HELLO 2U"),
            ("Capitalize Each Word", "hello big-world\nnew", "Hello Big-World\nNew"),
            ("tOGGLE cASE", "Hello", "hELLO"),
        };
        foreach (var (key, from, to) in cases)
        {
            Text.Text = from;
            // Bold on the second character must survive the case change, and the selection keeps
            // its length.
            Text.Select(1, 1);
            Text.Selection.Bold = true;
            Select(0, from.Length);
            Click(key);
            Assert.Equal(to, Text.Text);
            Assert.Equal(from.Length, Text.Selection.Length);
            Assert.Equal("-+" + new string('-', from.Length - 2), Marks(s => s.Bold));
        }
    }

    [Fact]
    public void CapitalizeEachWord_StartsAWordOnlyAfterANonLetter()
    {
        Text.Text = "hello world";
        // The selection starts inside "world" after a letter, so nothing is capitalised. From
        // index 6 the word starts after a space and gets its capital.
        Select(7, 4);
        Click("Capitalize Each Word");
        Assert.Equal("hello world", Text.Text);

        Select(6, 5);
        Click("Capitalize Each Word");
        Assert.Equal("hello World", Text.Text);
    }

    [Fact]
    public void ClearFormatting_BackToTheParagraphStyle_AcrossParagraphs()
    {
        Text.Text = "aaa\nbbb\nccc";
        // Bold, 20 points and red cover the whole text. Clearing indexes 5 to 9 spans the second
        // line break, and those characters return to 12 points (240) and the control's fore
        // colour.
        Text.Select(0, 11);
        Text.Selection.Bold = true;
        Text.Selection.FontSize = 400;
        Text.Selection.ForeColor = Color.Red;
        Select(5, 5);
        Click("Clear Formatting");

        // These are checked before Marks, which moves the selection.
        Assert.Equal(5, Text.Selection.Start);
        Assert.Equal(5, Text.Selection.Length);
        Assert.Equal("+++++-----+", Marks(s => s.Bold || s.FontSize == 400 || s.ForeColor.ToArgb() == Color.Red.ToArgb()));
        Assert.Equal("-----+++++-", Marks(s => s.FontSize == 240 && s.ForeColor.ToArgb() == Text.ForeColor.ToArgb()));

        // With an empty selection, clearing also drops bold that was set at the caret.
        Select(0, 0);
        Text.Selection.Bold = true;
        Click("Clear Formatting");
        Assert.False(Text.Selection.Bold);
    }

    [Fact]
    public void Tools_FollowTheSelection_MixedIncluded()
    {
        Text.Text = "plain bold";
        Text.Select(6, 4);
        Text.Selection.Bold = true;
        Text.Selection.FontSize = 400;
        Text.Selection.FontName = "Serif";
        Text.Selection.Underline = FontUnderlineStyle.Single;

        Select(6, 4);
        Assert.True(Tool<StateButtonTool>("Bold").Checked);
        // 400 shows as "20".
        Assert.Equal("20", Tool<ComboBoxTool>("FontSize").Text);
        Assert.Equal("Serif", Tool<FontListTool>("FontName").Value);
        Assert.True(Tool<PopupMenuTool>("UnderlineStyles").Checked);
        Assert.True(Tool<StateButtonTool>("Single").Checked);

        // Over mixed formatting the tools show empty or unchecked, and the text is not altered.
        Select(0, 10);
        Assert.False(Tool<StateButtonTool>("Bold").Checked);
        Assert.Equal("", Tool<ComboBoxTool>("FontSize").Text);
        Assert.Equal("", Tool<FontListTool>("FontName").Value);
        Assert.False(Tool<PopupMenuTool>("UnderlineStyles").Checked);
        Assert.Equal("plain bold", Text.Text);
    }

    /// <summary>
    /// These calls need a loadable libc.
    /// </summary>
    [DllImport("libc")] private static extern int dup(int fd);
    [DllImport("libc")] private static extern int dup2(int fd, int fd2);
    [DllImport("libc")] private static extern int open(string path, int flags, int mode);

    /// <summary>What the native speech library writes to standard output while the keys are typed.</summary>
    private string Spoken(params Keys[] keys)
    {
        string path = Path.GetTempFileName();
        // saved keeps a copy of standard output so it can be restored before the file is read.
        int saved = dup(1), file = open(path, 1 | 512, 0);
        dup2(file, 1);
        // Keys go through the control's own OnKeyDown, as typing would.
        foreach (Keys key in keys) { Call(Text, "OnKeyDown", new KeyEventArgs(key)); }
        dup2(saved, 1);
        string spoken = File.ReadAllText(path);
        File.Delete(path);
        return spoken;
    }

    [Fact]
    public void LetterSpeech_ListsTheVoiceFolders_SpeaksEachKeyInTheChosenVoice_LetterSwitch()
    {
        IVoiceNames voices = _window.LetterSpeech;
        // The voice names come from the window's installed voice folders.
        Assert.Equal(new[] { "placeholder" }, voices.GetInstalledVoices());
        Assert.Equal("lyder: voice placeholder, key 65 'A', lettersound 0\n", Spoken(Keys.A));

        var menu = (ToolStripMenuItem)_window.MainMenuStrip.Items[0];
        // The last item of the first main menu switches the letter mode, after which the output
        // shows lettersound 1.
        menu.DropDownItems.Cast<ToolStripItem>().Last().PerformClick();
        Assert.Contains("key 66 'B', lettersound 1", Spoken(Keys.B));
    }
}
