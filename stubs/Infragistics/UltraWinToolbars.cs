// Stand-in for Infragistics.Win.UltraWinToolbars, a commercial toolbars library that no registry
// serves. UltraToolbarsManager shows every tool of Tools, in the order added, on one plain strip
// on the form given to DockWithinContainer. Only what linglyder calls.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Infragistics.Win.UltraWinToolbars
{
    public delegate void ToolClickEventHandler(object sender, ToolClickEventArgs e);
    public delegate void ToolEventHandler(object sender, ToolEventArgs e);
    public delegate void ToolKeyEventHandler(object sender, ToolKeyEventArgs e);

    /// <summary>
    /// These arguments carry no tool in this stub, unlike Infragistics, where ToolClickEventArgs
    /// and ToolEventArgs give the tool through their Tool property.
    /// </summary>
    public class ToolClickEventArgs : EventArgs { }

    public class ToolEventArgs : EventArgs { }

    public class ToolKeyEventArgs : EventArgs
    {
        public ToolKeyEventArgs(Keys keyData) { KeyData = keyData; }
        public Keys KeyData { get; private set; }
    }

    public class SharedProps
    {
        /// <summary>
        /// Only ButtonTool reads Enabled, and only once, when it builds its control, so a later
        /// change does nothing on the strip. In Infragistics, by contrast, setting
        /// SharedProps.Enabled enables or disables every instance of the tool at once.
        /// </summary>
        public bool Enabled = true;
    }

    public class UltraToolbarsManager : System.ComponentModel.Component
    {
        private FlowLayoutPanel _strip;
        private ContainerControl _container;

        public UltraToolbarsManager()
        {
            Tools = new ToolsCollection(this);
        }

        public ToolsCollection Tools { get; private set; }

        /// <summary>The form on whose top the strip of tools is placed.</summary>
        public ContainerControl DockWithinContainer
        {
            get { return _container; }
            set
            {
                _container = value;
                _strip = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink };
                foreach (ToolBase tool in Tools.InOrder) { Show(tool); }
                value.Controls.Add(_strip);
            }
        }

        internal void Show(ToolBase tool)
        {
            if (_strip != null) { _strip.Controls.Add(tool.CreateControl()); }
        }
    }

    public class ToolsCollection
    {
        private readonly UltraToolbarsManager _manager;
        internal readonly List<ToolBase> InOrder = new List<ToolBase>();

        internal ToolsCollection(UltraToolbarsManager manager) { _manager = manager; }

        public ToolBase this[string key]
        {
            get
            {
                ToolBase tool = InOrder.Find(t => t.Key == key);
                if (tool == null) { throw new KeyNotFoundException("No tool has the key " + key); }
                return tool;
            }
        }

        public void Add(ToolBase tool)
        {
            InOrder.Add(tool);
            _manager.Show(tool);
        }
    }

    public abstract class ToolBase
    {
        protected ToolBase(string key)
        {
            Key = key;
            SharedProps = new SharedProps();
        }

        public string Key { get; private set; }
        public SharedProps SharedProps { get; private set; }
        public event ToolClickEventHandler ToolClick;
        public event ToolEventHandler ToolValueChanged;

        /// <summary>Raised when a value changes, so that the strip shows changes made in code.</summary>
        internal event Action Changed;

        protected void OnChanged(bool valueChanged)
        {
            if (Changed != null) { Changed(); }
            if (valueChanged && ToolValueChanged != null) { ToolValueChanged(this, new ToolEventArgs()); }
        }

        protected void OnToolClick()
        {
            if (ToolClick != null) { ToolClick(this, new ToolClickEventArgs()); }
        }

        internal abstract Control CreateControl();

        protected static Control Row(params Control[] controls)
        {
            var row = new FlowLayoutPanel { AutoSize = true, WrapContents = false, Margin = new Padding(0) };
            row.Controls.AddRange(controls);
            return row;
        }

        protected Label Caption()
        {
            return new Label { Text = Key, AutoSize = true, Anchor = AnchorStyles.Left };
        }
    }

    public class ButtonTool : ToolBase
    {
        public ButtonTool(string key) : base(key) { }

        internal override Control CreateControl()
        {
            var button = new Button { Text = Key, AutoSize = true, Enabled = SharedProps.Enabled };
            button.Click += (s, e) => OnToolClick();
            return button;
        }
    }

    /// <summary>Setting Checked to a new value raises ToolClick, as a click does.</summary>
    public class StateButtonTool : ToolBase
    {
        private bool _checked;

        public StateButtonTool(string key) : base(key) { }

        public bool Checked
        {
            get { return _checked; }
            set
            {
                if (value == _checked) { return; }
                _checked = value;
                OnChanged(false);
                OnToolClick();
            }
        }

        internal override Control CreateControl()
        {
            var box = new CheckBox { Text = Key, AutoSize = true, Appearance = Appearance.Button, Checked = Checked };
            box.CheckedChanged += (s, e) => Checked = box.Checked;
            Changed += () => box.Checked = Checked;
            return box;
        }
    }

    public class PopupMenuTool : StateButtonTool
    {
        public PopupMenuTool(string key) : base(key) { }
    }

    /// <summary>A state tool with a colour; setting SelectedColor to a new value raises
    /// ToolValueChanged. On the strip, "..." picks the colour with WinForms' ColorDialog.</summary>
    public class PopupColorPickerTool : StateButtonTool
    {
        private Color _selectedColor = Color.Black;

        public PopupColorPickerTool(string key) : base(key) { }

        public Color SelectedColor
        {
            get { return _selectedColor; }
            set
            {
                if (value.ToArgb() == _selectedColor.ToArgb()) { return; }
                _selectedColor = value;
                OnChanged(true);
            }
        }

        internal override Control CreateControl()
        {
            var pick = new Button { Text = "...", Width = 28, BackColor = SelectedColor };
            pick.Click += (s, e) =>
            {
                using (var dialog = new ColorDialog { Color = SelectedColor })
                {
                    if (dialog.ShowDialog(pick) == DialogResult.OK) { SelectedColor = dialog.Color; }
                }
            };
            Changed += () => pick.BackColor = SelectedColor;
            return Row(base.CreateControl(), pick);
        }
    }

    /// <summary>A text box: setting Text to a new value raises ToolValueChanged, and its key
    /// presses are handed on as ToolKeyDown.</summary>
    public class ComboBoxTool : ToolBase
    {
        private string _text = "";

        public ComboBoxTool(string key) : base(key) { }

        public event ToolKeyEventHandler ToolKeyDown;

        public string Text
        {
            get { return _text; }
            set
            {
                if ((value ?? "") == _text) { return; }
                _text = value ?? "";
                OnChanged(true);
            }
        }

        internal void OnToolKeyDown(Keys keyData)
        {
            if (ToolKeyDown != null) { ToolKeyDown(this, new ToolKeyEventArgs(keyData)); }
        }

        internal override Control CreateControl()
        {
            var box = new TextBox { Text = Text, Width = 50 };
            box.TextChanged += (s, e) => Text = box.Text;
            box.KeyDown += (s, e) => OnToolKeyDown(e.KeyData);
            Changed += () => { if (box.Text != Text) { box.Text = Text; } };
            return Row(Caption(), box);
        }
    }

    /// <summary>The installed font families; Value is the chosen name, and setting it to a new
    /// value raises ToolValueChanged.</summary>
    public class FontListTool : ToolBase
    {
        private object _value = "";

        public FontListTool(string key) : base(key) { }

        public object Value
        {
            get { return _value; }
            set
            {
                if (Equals(value, _value)) { return; }
                _value = value;
                OnChanged(true);
            }
        }

        internal override Control CreateControl()
        {
            var list = new ComboBox { Width = 160, Text = Convert.ToString(Value) };
            foreach (FontFamily family in FontFamily.Families) { list.Items.Add(family.Name); }
            list.SelectionChangeCommitted += (s, e) => Value = list.SelectedItem;
            Changed += () => list.Text = Convert.ToString(Value);
            return Row(Caption(), list);
        }
    }
}
