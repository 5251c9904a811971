// Stand-in for TXTextControl.TextControl, a commercial word-processing control that no registry
// serves and that would not run here. It keeps real text with a format for each character, draws
// it wrapped at its width with the selection and the caret, and takes typing, Enter, Backspace,
// Delete, the arrow keys (Shift selects) and click-and-drag selection. Only what linglyder calls.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace TXTextControl
{
    public class TextControl : Control
    {
        internal readonly StringBuilder Chars = new StringBuilder();
        internal readonly List<CharFormat> Formats = new List<CharFormat>();
        private readonly Dictionary<string, Font> _fonts = new Dictionary<string, Font>();
        private RectangleF[] _boxes;
        private int _dragAnchor;

        public TextControl()
        {
            Selection = new Selection(this);
            InputPosition = new InputPosition(this);
            Paragraphs = new ParagraphCollection(this);
            ParagraphStyles = new ParagraphStyleCollection(this);
            TextChars = new TextCharCollection(this);
            TextBackColor = Color.White;
            BackColor = Color.White;
            Cursor = Cursors.IBeam;
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw | ControlStyles.Selectable, true);
        }

        public Selection Selection { get; private set; }
        public InputPosition InputPosition { get; private set; }
        public ParagraphCollection Paragraphs { get; private set; }
        public ParagraphStyleCollection ParagraphStyles { get; private set; }
        public TextCharCollection TextChars { get; private set; }

        /// <summary>The text background colour that formatting falls back to.</summary>
        public Color TextBackColor { get; set; }

        public override string Text
        {
            get { return Selection == null ? base.Text : Chars.ToString(); }
            set
            {
                if (Selection == null) { base.Text = value; return; }
                Select(0, Chars.Length);
                Selection.Text = value;
            }
        }

        /// <summary>Selects length characters from the zero-based start; the caret goes to the end.</summary>
        public void Select(int start, int length)
        {
            Selection.Set(start, length, start + length);
        }

        /// <summary>Shows WinForms' font dialog for the selection and applies what the user picks.</summary>
        public void FontDialog()
        {
            using (var dialog = new System.Windows.Forms.FontDialog())
            {
                dialog.Font = new Font(Selection.FontName, Selection.FontSize / 20f, (Selection.Bold ? FontStyle.Bold : 0) | (Selection.Italic ? FontStyle.Italic : 0));
                if (dialog.ShowDialog(this) != DialogResult.OK) { return; }
                Selection.FontName = dialog.Font.Name;
                Selection.FontSize = (int)Math.Round(dialog.Font.SizeInPoints * 20);
                Selection.Bold = dialog.Font.Bold;
                Selection.Italic = dialog.Font.Italic;
                Selection.Strikeout = dialog.Font.Strikeout;
                Selection.Underline = dialog.Font.Underline ? FontUnderlineStyle.Single : FontUnderlineStyle.None;
            }
        }

        internal CharFormat DefaultFormat()
        {
            return new CharFormat
            {
                FontName = Font.Name, FontSize = (int)Math.Round(Font.SizeInPoints * 20),
                ForeColor = ForeColor, TextBackColor = TextBackColor
            };
        }

        /// <summary>The format of the character before the position, else of the first one.</summary>
        internal CharFormat FormatBefore(int position)
        {
            return position > 0 ? Formats[position - 1] : Formats.Count > 0 ? Formats[0] : DefaultFormat();
        }

        internal void Changed()
        {
            _boxes = null;
            Invalidate();
        }

        private Font FontOf(CharFormat f)
        {
            FontStyle style = (f.Bold ? FontStyle.Bold : 0) | (f.Italic ? FontStyle.Italic : 0);
            string key = f.FontName + "/" + f.FontSize + "/" + style;
            Font font;
            if (!_fonts.TryGetValue(key, out font))
            {
                font = new Font(f.FontName, f.FontSize / 20f, style);
                _fonts[key] = font;
            }
            return font;
        }

        /// <summary>A box for each character and one for the end of the text, lines wrapped at the
        /// width and the characters of a line standing on its bottom.</summary>
        private RectangleF[] Layout(Graphics g)
        {
            // Lines that run past the bottom of the control are laid out but never brought into
            // view, as this stub has no scrolling. TX Text Control, unlike it, scrolls to keep the
            // caret visible.
            var boxes = new RectangleF[Chars.Length + 1];
            var format = new StringFormat(StringFormat.GenericTypographic) { FormatFlags = StringFormatFlags.MeasureTrailingSpaces };
            float x = 2, top = 2;
            int lineStart = 0;
            for (int i = 0; i <= Chars.Length; i++)
            {
                bool lineEnd = i == Chars.Length || Chars[i] == '\n';
                Font font = FontOf(i < Chars.Length ? Formats[i] : FormatBefore(i));
                float width = lineEnd ? 4 : g.MeasureString(Chars[i].ToString(), font, PointF.Empty, format).Width;
                if (x + width > ClientSize.Width - 2 && x > 2)
                {
                    top = EndLine(boxes, lineStart, i, top);
                    lineStart = i;
                    x = 2;
                }
                boxes[i] = new RectangleF(x, top, width, font.GetHeight(g));
                x += width;
                if (lineEnd)
                {
                    top = EndLine(boxes, lineStart, i + 1, top);
                    lineStart = i + 1;
                    x = 2;
                }
            }
            return boxes;
        }

        private static float EndLine(RectangleF[] boxes, int from, int to, float top)
        {
            float height = 0;
            for (int i = from; i < to; i++) { height = Math.Max(height, boxes[i].Height); }
            for (int i = from; i < to; i++) { boxes[i].Y = top + height - boxes[i].Height; }
            return top + height;
        }

        private RectangleF[] Boxes()
        {
            if (_boxes == null)
            {
                using (Graphics g = CreateGraphics()) { _boxes = Layout(g); }
            }
            return _boxes;
        }

        /// <summary>The position nearest the point: on the line at its height (the last line
        /// below the text), before the first character whose middle lies right of it.</summary>
        private int HitTest(PointF point)
        {
            RectangleF[] boxes = Boxes();
            float bottom = boxes.Where(b => b.Bottom >= point.Y).Select(b => b.Bottom).DefaultIfEmpty(boxes.Max(b => b.Bottom)).Min();
            int last = 0;
            for (int i = 0; i < boxes.Length; i++)
            {
                if (Math.Abs(boxes[i].Bottom - bottom) > 0.5f) { continue; }
                if (point.X < boxes[i].Left + boxes[i].Width / 2) { return i; }
                last = i;
            }
            return last;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            _boxes = Layout(e.Graphics);
            int start = Selection.Start, end = Selection.Start + Selection.Length;
            for (int i = 0; i < Chars.Length; i++)
            {
                CharFormat f = Formats[i];
                RectangleF r = _boxes[i];
                bool selected = i >= start && i < end;
                using (var back = new SolidBrush(selected ? SystemColors.Highlight : f.TextBackColor)) { e.Graphics.FillRectangle(back, r); }
                if (Chars[i] == '\n') { continue; }
                Color color = selected ? SystemColors.HighlightText : f.ForeColor;
                r.Y -= f.Baseline / 15f;
                using (var brush = new SolidBrush(color)) { e.Graphics.DrawString(Chars[i].ToString(), FontOf(f), brush, r.Location, StringFormat.GenericTypographic); }
                using (var pen = new Pen(color))
                {
                    bool wordsOnly = f.Underline == FontUnderlineStyle.SingleWordsOnly || f.Underline == FontUnderlineStyle.DoubledWordsOnly;
                    if (f.Underline != FontUnderlineStyle.None && !(wordsOnly && Char.IsWhiteSpace(Chars[i])))
                    {
                        e.Graphics.DrawLine(pen, r.Left, r.Bottom - 3, r.Right, r.Bottom - 3);
                        if (f.Underline == FontUnderlineStyle.Doubled || f.Underline == FontUnderlineStyle.DoubledWordsOnly)
                            e.Graphics.DrawLine(pen, r.Left, r.Bottom - 1, r.Right, r.Bottom - 1);
                    }
                    if (f.Strikeout) { e.Graphics.DrawLine(pen, r.Left, r.Top + r.Height / 2, r.Right, r.Top + r.Height / 2); }
                }
            }
            if (Focused && Selection.Length == 0)
            {
                RectangleF caret = _boxes[Selection.Caret];
                e.Graphics.DrawLine(Pens.Black, caret.Left, caret.Top, caret.Left, caret.Bottom);
            }
        }

        private void MoveCaret(int position, bool extend)
        {
            position = Math.Max(0, Math.Min(position, Chars.Length));
            SelectFromTo(extend ? Selection.Anchor : position, position);
        }

        /// <summary>Selects from the anchor to the caret, in either direction.</summary>
        private void SelectFromTo(int anchor, int caret)
        {
            Selection.Set(Math.Min(anchor, caret), Math.Abs(caret - anchor), caret);
        }

        protected override bool IsInputKey(Keys keyData)
        {
            Keys key = keyData & Keys.KeyCode;
            return key == Keys.Left || key == Keys.Right || key == Keys.Up || key == Keys.Down || base.IsInputKey(keyData);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            // Only the arrows and Delete act here. Home, End, Page Up and Page Down do nothing,
            // unlike TX Text Control, which moves the caret with them.
            switch (e.KeyCode)
            {
                case Keys.Left: MoveCaret(Selection.Caret - 1, e.Shift); break;
                case Keys.Right: MoveCaret(Selection.Caret + 1, e.Shift); break;
                case Keys.Up: MoveCaret(HitTest(new PointF(Boxes()[Selection.Caret].Left, Boxes()[Selection.Caret].Top - 1)), e.Shift); break;
                case Keys.Down: MoveCaret(HitTest(new PointF(Boxes()[Selection.Caret].Left, Boxes()[Selection.Caret].Bottom + 1)), e.Shift); break;
                case Keys.Delete:
                    if (Selection.Length == 0) { Select(Selection.Caret, 1); }
                    Selection.Text = "";
                    break;
            }
        }

        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            base.OnKeyPress(e);
            // Control characters other than Backspace and Enter are dropped, so Ctrl+C, Ctrl+V and
            // Ctrl+Z do nothing. TX Text Control, unlike this stub, handles clipboard and undo
            // keys.
            if (e.KeyChar == '\b')
            {
                if (Selection.Length == 0 && Selection.Caret > 0) { Select(Selection.Caret - 1, 1); }
                Selection.Text = "";
            }
            else if (e.KeyChar == '\r' || !Char.IsControl(e.KeyChar))
            {
                Selection.Text = e.KeyChar == '\r' ? "\n" : e.KeyChar.ToString();
            }
            e.Handled = true;
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            Focus();
            _dragAnchor = HitTest(e.Location);
            Select(_dragAnchor, 0);
            base.OnMouseDown(e);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left) { SelectFromTo(_dragAnchor, HitTest(e.Location)); }
            base.OnMouseMove(e);
        }

        /// <summary>The drag sets the selection before MouseUp is raised.</summary>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left) { SelectFromTo(_dragAnchor, HitTest(e.Location)); }
            base.OnMouseUp(e);
        }

        protected override void OnGotFocus(EventArgs e) { base.OnGotFocus(e); Invalidate(); }
        protected override void OnLostFocus(EventArgs e) { base.OnLostFocus(e); Invalidate(); }
        protected override void OnResize(EventArgs e) { _boxes = null; base.OnResize(e); }
    }
}
