// Stand-in for the TXTextControl word-processing control, which no registry serves: the
// selection, the formats each character keeps, paragraphs, paragraph styles and characters, with
// only the members that linglyder calls. See TextControl.cs.
using System;
using System.Collections.Generic;
using System.Drawing;

namespace TXTextControl
{
    public enum FontUnderlineStyle { None, Single, Doubled, SingleWordsOnly, DoubledWordsOnly }

    public class ListFormat { }

    public class ParagraphFormat { }

    /// <summary>The formats one character keeps. FontSize is in twentieths of a point.</summary>
    public class CharFormat
    {
        public string FontName;
        public int FontSize;
        public bool Bold;
        public bool Italic;
        public FontUnderlineStyle Underline;
        public bool Strikeout;
        public int Baseline;
        public Color ForeColor;
        public Color TextBackColor;
        public ListFormat ListFormat;
        public ParagraphFormat ParagraphFormat;

        internal CharFormat Clone()
        {
            return (CharFormat)MemberwiseClone();
        }
    }

    public class ParagraphStyle : CharFormat
    {
        public string Name;
    }

    /// <summary>
    /// Zero-based Start and Length. With nothing selected, getters read the format at the caret
    /// and setters set the format that the next typed text takes.
    /// </summary>
    public class Selection
    {
        public enum Attribute { FontName, FontSize, Underline, ForeColor, TextBackColor }

        private readonly TextControl _tc;
        private int _start, _length, _caret;
        private CharFormat _inputFormat;

        internal Selection(TextControl tc)
        {
            _tc = tc;
        }

        public int Start { get { return _start; } set { Set(value, _length, value); } }
        public int Length { get { return _length; } set { Set(_start, value, _start + value); } }
        internal int Caret { get { return _caret; } }
        internal int Anchor { get { return _caret == _start ? _start + _length : _start; } }

        internal void Set(int start, int length, int caret)
        {
            int n = _tc.Chars.Length;
            _start = Math.Max(0, Math.Min(start, n));
            _length = Math.Max(0, Math.Min(length, n - _start));
            _caret = Math.Max(_start, Math.Min(caret, _start + _length));
            _inputFormat = null;
            _tc.Invalidate();
        }

        /// <summary>The selected text, paragraph breaks as Environment.NewLine. Setting it
        /// replaces the selection; the new characters take the format of the character before
        /// them, and the caret ends after them.</summary>
        public string Text
        {
            get { return _tc.Chars.ToString(_start, _length).Replace("\n", Environment.NewLine); }
            set
            {
                string text = (value ?? "").Replace("\r\n", "\n").Replace('\r', '\n');
                CharFormat format = _length == 0 ? InputFormat : _tc.FormatBefore(_start);
                _tc.Chars.Remove(_start, _length);
                _tc.Formats.RemoveRange(_start, _length);
                _tc.Chars.Insert(_start, text);
                for (int i = 0; i < text.Length; i++)
                {
                    _tc.Formats.Insert(_start + i, format.Clone());
                }
                _tc.Changed();
                Set(_start + text.Length, 0, _start + text.Length);
            }
        }

        private CharFormat InputFormat
        {
            get { return _inputFormat ?? _tc.FormatBefore(_caret); }
        }

        private T Get<T>(Func<CharFormat, T> get)
        {
            return get(_length == 0 ? InputFormat : _tc.Formats[_start]);
        }

        private void Apply(Action<CharFormat> set)
        {
            if (_length == 0)
            {
                _inputFormat = InputFormat.Clone();
                set(_inputFormat);
            }
            for (int i = _start; i < _start + _length; i++)
            {
                set(_tc.Formats[i]);
            }
            _tc.Changed();
        }

        public string FontName { get { return Get(f => f.FontName); } set { Apply(f => f.FontName = value); } }
        public bool Bold { get { return Get(f => f.Bold); } set { Apply(f => f.Bold = value); } }
        public bool Italic { get { return Get(f => f.Italic); } set { Apply(f => f.Italic = value); } }
        public FontUnderlineStyle Underline { get { return Get(f => f.Underline); } set { Apply(f => f.Underline = value); } }
        public bool Strikeout { get { return Get(f => f.Strikeout); } set { Apply(f => f.Strikeout = value); } }
        public int Baseline { get { return Get(f => f.Baseline); } set { Apply(f => f.Baseline = value); } }
        public Color ForeColor { get { return Get(f => f.ForeColor); } set { Apply(f => f.ForeColor = value); } }
        public Color TextBackColor { get { return Get(f => f.TextBackColor); } set { Apply(f => f.TextBackColor = value); } }
        public ListFormat ListFormat { get { return Get(f => f.ListFormat); } set { Apply(f => f.ListFormat = value); } }
        public ParagraphFormat ParagraphFormat { get { return Get(f => f.ParagraphFormat); } set { Apply(f => f.ParagraphFormat = value); } }

        /// <summary>In twentieths of a point; a size of 0 or less is refused.</summary>
        public int FontSize
        {
            get { return Get(f => f.FontSize); }
            set
            {
                if (value <= 0) { throw new ArgumentOutOfRangeException("FontSize", value, "No font takes this size."); }
                Apply(f => f.FontSize = value);
            }
        }

        /// <summary>Whether every selected character has the same value of the attribute.</summary>
        public bool IsCommonValueSelected(Attribute attribute)
        {
            Func<CharFormat, object> get =
                attribute == Attribute.FontName ? f => f.FontName :
                attribute == Attribute.FontSize ? f => f.FontSize :
                attribute == Attribute.Underline ? f => f.Underline :
                attribute == Attribute.ForeColor ? f => f.ForeColor.ToArgb() :
                (Func<CharFormat, object>)(f => f.TextBackColor.ToArgb());
            for (int i = _start + 1; i < _start + _length; i++)
            {
                if (!Equals(get(_tc.Formats[i]), get(_tc.Formats[_start]))) { return false; }
            }
            return true;
        }
    }

    public class InputPosition
    {
        private readonly TextControl _tc;
        internal InputPosition(TextControl tc) { _tc = tc; }

        /// <summary>The caret: the end of the selection that moved last.</summary>
        public int TextPosition { get { return _tc.Selection.Caret; } }
    }

    /// <summary>Start is the one-based number of its first character; Length counts its
    /// characters with its paragraph break.</summary>
    public class Paragraph
    {
        private readonly TextControl _tc;
        internal Paragraph(TextControl tc, int number, int start, int length)
        {
            _tc = tc;
            Number = number;
            Start = start;
            Length = length;
        }

        public int Number { get; private set; }
        public int Start { get; private set; }
        public int Length { get; private set; }
        public string FormattingStyle { get { return ParagraphStyleCollection.Normal; } }

        public void Select()
        {
            _tc.Select(Start - 1, Length);
        }
    }

    public class ParagraphCollection
    {
        private readonly TextControl _tc;
        internal ParagraphCollection(TextControl tc) { _tc = tc; }

        /// <summary>The paragraph with this one-based number.</summary>
        public Paragraph this[int number] { get { return All()[number - 1]; } }

        /// <summary>The paragraph holding the zero-based position: the last one for a position
        /// past the end of the text. A position before the text is refused.</summary>
        public Paragraph GetItem(int textPosition)
        {
            if (textPosition < 0) throw new ArgumentOutOfRangeException("textPosition");
            List<Paragraph> all = All();
            return all.Find(p => textPosition < p.Start - 1 + p.Length) ?? all[all.Count - 1];
        }

        private List<Paragraph> All()
        {
            var result = new List<Paragraph>();
            string text = _tc.Chars.ToString();
            int start = 0;
            while (true)
            {
                int end = text.IndexOf('\n', start);
                int length = (end < 0 ? text.Length : end + 1) - start;
                result.Add(new Paragraph(_tc, result.Count + 1, start + 1, length));
                if (end < 0) { return result; }
                start = end + 1;
            }
        }
    }

    /// <summary>One style, "[Normal]", with the control's own font and colours.</summary>
    public class ParagraphStyleCollection
    {
        internal const string Normal = "[Normal]";
        private readonly TextControl _tc;
        internal ParagraphStyleCollection(TextControl tc) { _tc = tc; }

        public ParagraphStyle GetItem(string name)
        {
            if (name != Normal) { return null; }
            CharFormat format = _tc.DefaultFormat();
            return new ParagraphStyle
            {
                Name = name, FontName = format.FontName, FontSize = format.FontSize,
                ForeColor = format.ForeColor, TextBackColor = format.TextBackColor
            };
        }
    }

    public class TextChar
    {
        internal TextChar(char c) { Char = c; }
        public char Char { get; private set; }
    }

    public class TextCharCollection
    {
        private readonly TextControl _tc;
        internal TextCharCollection(TextControl tc) { _tc = tc; }

        /// <summary>The n-th character, one-based.</summary>
        public TextChar this[int n] { get { return new TextChar(_tc.Chars[n - 1]); } }
    }
}
