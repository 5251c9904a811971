/*
 * Connects a ribbon's font group to a TX Text Control editor. The constructor takes the font tools
 * from the toolbars manager, adds a font dialog button, and wires handlers that write each tool's
 * value into the editor's current selection. EnableToolButtons does the reverse and reads the
 * selection back into the tools. Whenever a tool's state is set from code, its handler is detached
 * first, so a ribbon refresh does not write values back into the text. The font and highlight
 * color pickers can also act as a painter: armed with nothing selected, they color the text
 * dragged over on the next mouse-up. Case changes rewrite the selection one letter at a time, and
 * grow and shrink step the size along a fixed ladder of point values.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Infragistics.Win.UltraWinToolbars;
using TXTextControl;

namespace linglyder
{
    /// <summary>
    /// Works entirely on the inherited _txTextControl field, which the constructor assigns before
    /// anything else touches it; every handler reads or writes that control's Selection.
    /// </summary>
    internal class RibbonGroupFont : linglyder.SuperRibbonGroup
    {
        private Infragistics.Win.UltraWinToolbars.ButtonTool _btCapitalizeEachWord;
        private Infragistics.Win.UltraWinToolbars.ButtonTool _btClearFormatting;
        private Infragistics.Win.UltraWinToolbars.ButtonTool _btFontDialog;
        private Infragistics.Win.UltraWinToolbars.ButtonTool _btLowerCase;
        private Infragistics.Win.UltraWinToolbars.ButtonTool _btSentenceCase;
        private Infragistics.Win.UltraWinToolbars.ButtonTool _btToggleCase;
        private Infragistics.Win.UltraWinToolbars.ButtonTool _btUpperCase;
        private Infragistics.Win.UltraWinToolbars.ComboBoxTool _cbtFontSize;
        /// <summary>
        /// Hand cursor shown over the editor while a color picker is armed with no text selected,
        /// signalling that the next drag will be painted.
        /// </summary>
        private Cursor _curPainter;
        private Infragistics.Win.UltraWinToolbars.FontListTool _fltFontName;
        private Infragistics.Win.UltraWinToolbars.PopupColorPickerTool _pcptFontColor;
        private Infragistics.Win.UltraWinToolbars.PopupColorPickerTool _pcptTextHighlightColor;
        private Infragistics.Win.UltraWinToolbars.PopupMenuTool _pmtChangeCase;
        private Infragistics.Win.UltraWinToolbars.PopupMenuTool _pmtUnderline;
        private Infragistics.Win.UltraWinToolbars.StateButtonTool _stbBold;
        private Infragistics.Win.UltraWinToolbars.StateButtonTool _stbGrowFont;
        private Infragistics.Win.UltraWinToolbars.StateButtonTool _stbItalic;
        private Infragistics.Win.UltraWinToolbars.StateButtonTool _stbShrinkFont;
        private Infragistics.Win.UltraWinToolbars.StateButtonTool _stbStrikeThrough;
        private Infragistics.Win.UltraWinToolbars.StateButtonTool _stbUnderlineDouble;
        private Infragistics.Win.UltraWinToolbars.StateButtonTool _stbUnderlineDoubledWordsOnly;
        private Infragistics.Win.UltraWinToolbars.StateButtonTool _stbUnderlineSingle;
        private Infragistics.Win.UltraWinToolbars.StateButtonTool _stbUnderlineSingleWordsOnly;
        /// <summary>
        /// Text length at construction or at the last EnableToolButtons call. If the length has
        /// changed and the selection is empty, the next refresh disarms both color pickers.
        /// </summary>
        private int _iTextLength;
        /// <summary>
        /// Set when the size box's value changes, so the next EnableToolButtons call leaves the box
        /// text alone once; that call then clears the flag again.
        /// </summary>
        private bool _bFontSizeChecked = false;
        /// <summary>
        /// Style the main underline button applies when it is switched on. Each style button stores
        /// its style here, so until one is picked the main button applies Single.
        /// </summary>
        private FontUnderlineStyle _fusLastFontUnderlineStyle = FontUnderlineStyle.Single;

        /// <summary>
        /// Every tool except the font dialog must already exist in the manager under these keys and
        /// with these types, because each lookup is cast directly. The boxes are filled before any
        /// handler is attached, so their initial values are not written back to the selection.
        /// </summary>
        public RibbonGroupFont(TXTextControl.TextControl TxTextControl, UltraToolbarsManager UtmUltraToolbarsManager)
        {
            this._txTextControl = TxTextControl;

            _curPainter = Cursors.Hand;

            this._btCapitalizeEachWord = (Infragistics.Win.UltraWinToolbars.ButtonTool)UtmUltraToolbarsManager.Tools["Capitalize Each Word"];
            this._btClearFormatting = (Infragistics.Win.UltraWinToolbars.ButtonTool)UtmUltraToolbarsManager.Tools["Clear Formatting"];
            // Created here instead of being looked up, then registered with the manager's tool
            // collection.
            this._btFontDialog = new Infragistics.Win.UltraWinToolbars.ButtonTool("FontDialog");
            this._btLowerCase = (Infragistics.Win.UltraWinToolbars.ButtonTool)UtmUltraToolbarsManager.Tools["lowercase"];
            this._btSentenceCase = (Infragistics.Win.UltraWinToolbars.ButtonTool)UtmUltraToolbarsManager.Tools["Sentence Case"];
            this._btToggleCase = (Infragistics.Win.UltraWinToolbars.ButtonTool)UtmUltraToolbarsManager.Tools["tOGGLE cASE"];
            this._btUpperCase = (Infragistics.Win.UltraWinToolbars.ButtonTool)UtmUltraToolbarsManager.Tools["UPPERCASE"];
            this._cbtFontSize = (Infragistics.Win.UltraWinToolbars.ComboBoxTool)UtmUltraToolbarsManager.Tools["FontSize"];
            this._fltFontName = (Infragistics.Win.UltraWinToolbars.FontListTool)UtmUltraToolbarsManager.Tools["FontName"];
            this._pcptFontColor = (Infragistics.Win.UltraWinToolbars.PopupColorPickerTool)UtmUltraToolbarsManager.Tools["Font Color"];
            this._pcptTextHighlightColor = (Infragistics.Win.UltraWinToolbars.PopupColorPickerTool)UtmUltraToolbarsManager.Tools["Text Highlight Color"];
            this._pmtChangeCase = (Infragistics.Win.UltraWinToolbars.PopupMenuTool)UtmUltraToolbarsManager.Tools["Change Case"];
            this._pmtUnderline = (Infragistics.Win.UltraWinToolbars.PopupMenuTool)UtmUltraToolbarsManager.Tools["UnderlineStyles"];
            this._stbBold = (Infragistics.Win.UltraWinToolbars.StateButtonTool)UtmUltraToolbarsManager.Tools["Bold"];
            this._stbGrowFont = (Infragistics.Win.UltraWinToolbars.StateButtonTool)UtmUltraToolbarsManager.Tools["Grow Font"];
            this._stbItalic = (Infragistics.Win.UltraWinToolbars.StateButtonTool)UtmUltraToolbarsManager.Tools["Italic"];
            this._stbShrinkFont = (Infragistics.Win.UltraWinToolbars.StateButtonTool)UtmUltraToolbarsManager.Tools["Shrink Font"];
            this._stbStrikeThrough = (Infragistics.Win.UltraWinToolbars.StateButtonTool)UtmUltraToolbarsManager.Tools["Strikethrough"];
            this._stbUnderlineDouble = (Infragistics.Win.UltraWinToolbars.StateButtonTool)UtmUltraToolbarsManager.Tools["Double"];
            this._stbUnderlineDoubledWordsOnly = (Infragistics.Win.UltraWinToolbars.StateButtonTool)UtmUltraToolbarsManager.Tools["DoubledWordsOnly"];
            this._stbUnderlineSingle = (Infragistics.Win.UltraWinToolbars.StateButtonTool)UtmUltraToolbarsManager.Tools["Single"];
            this._stbUnderlineSingleWordsOnly = (Infragistics.Win.UltraWinToolbars.StateButtonTool)UtmUltraToolbarsManager.Tools["SingleWordsOnly"];

            UtmUltraToolbarsManager.Tools.Add(this._btFontDialog);

            // The control's FontSize is in twentieths of a point, so a value of 240 shows as 12 in
            // the box.
            this._cbtFontSize.Text = (TxTextControl.Selection.FontSize / 20.0).ToString();
            this._fltFontName.Value = TxTextControl.Selection.FontName;

            // Baseline for the painter check in EnableToolButtons.
            this._iTextLength = TxTextControl.Text.Length;

            this._txTextControl.MouseUp += new MouseEventHandler(this._txTextControl_MouseUp);
            this._pmtUnderline.ToolClick += new ToolClickEventHandler(this.underline_ToolClick);
            this._btFontDialog.ToolClick += new ToolClickEventHandler(this.fontDialog_ToolClick);
            this._btCapitalizeEachWord.ToolClick += new ToolClickEventHandler(this.capitalizeEachWord_ToolClick);
            this._btClearFormatting.ToolClick += new ToolClickEventHandler(this.clearFormatting_ToolClick);
            this._btLowerCase.ToolClick += new ToolClickEventHandler(this.lowerCase_ToolClick);
            this._btSentenceCase.ToolClick += new ToolClickEventHandler(this.sentenceCase_ToolClick);
            this._btToggleCase.ToolClick += new ToolClickEventHandler(this.toggleCase_ToolClick);
            this._btUpperCase.ToolClick += new ToolClickEventHandler(this.upperCase_ToolClick);
            this._cbtFontSize.ToolKeyDown += new ToolKeyEventHandler(this.fontSize_ToolKeyDown);
            this._cbtFontSize.ToolValueChanged += new ToolEventHandler(this.fontSize_ToolValueChanged);
            this._pcptFontColor.ToolClick += new ToolClickEventHandler(this.fontColor_ToolClick);
            this._pcptFontColor.ToolValueChanged += new ToolEventHandler(this.fontColor_ToolValueChanged);
            this._fltFontName.ToolValueChanged += new ToolEventHandler(this.fontName_ToolValueChanged);
            this._pcptTextHighlightColor.ToolClick += new ToolClickEventHandler(this.textHighlightColor_ToolClick);
            this._pcptTextHighlightColor.ToolValueChanged += new ToolEventHandler(this.textHighlightColor_ToolValueChanged);
            this._stbBold.ToolClick += new ToolClickEventHandler(this.bold_ToolClick);
            this._stbGrowFont.ToolClick += new ToolClickEventHandler(this.growFont_ToolClick);
            this._stbItalic.ToolClick += new ToolClickEventHandler(this.italic_ToolClick);
            this._stbShrinkFont.ToolClick += new ToolClickEventHandler(this.shrinkFont_ToolClick);
            this._stbStrikeThrough.ToolClick += new ToolClickEventHandler(this.strikethrough_ToolClick);
            this._stbUnderlineDouble.ToolClick += new ToolClickEventHandler(this.underline_double_ToolClick);
            this._stbUnderlineDoubledWordsOnly.ToolClick += new ToolClickEventHandler(this.underline_doubledWordsOnly_ToolClick);
            this._stbUnderlineSingle.ToolClick += new ToolClickEventHandler(this.underline_single_ToolClick);
            this._stbUnderlineSingleWordsOnly.ToolClick += new ToolClickEventHandler(this.underline_singleWordsOnly_ToolClick);
        }

        /// <summary>
        /// Applies an armed picker's color to the text the user has just dragged over. The
        /// highlight runs first and collapses the selection, so if both pickers are armed, only the
        /// highlight is applied on that mouse-up.
        /// </summary>
        private void _txTextControl_MouseUp(object sender, MouseEventArgs e)
        {
            if (this._pcptTextHighlightColor.Checked)
            {
                this.SelectionTextBackColor();
            }
            if (this._pcptFontColor.Checked)
            {
                this.SelectionFontColor();
            }
        }

        /// <summary>
        /// When ToolClick runs, the state button's Checked already holds its new state, and that
        /// value is copied straight into the selection. Italic and strikethrough work the same way.
        /// </summary>
        private void bold_ToolClick(object sender, Infragistics.Win.UltraWinToolbars.ToolClickEventArgs e)
        {
            this._txTextControl.Selection.Bold = this._stbBold.Checked;
        }

        /// <summary>
        /// The five case buttons differ only in the mode number passed to ChangeCase: 1 sentence, 2
        /// lower, 3 upper, 4 each word, 5 toggle.
        /// </summary>
        private void sentenceCase_ToolClick(object sender, Infragistics.Win.UltraWinToolbars.ToolClickEventArgs e)
        {
            this.ChangeCase(1);
        }

        private void lowerCase_ToolClick(object sender, Infragistics.Win.UltraWinToolbars.ToolClickEventArgs e)
        {
            this.ChangeCase(2);
        }

        private void upperCase_ToolClick(object sender, Infragistics.Win.UltraWinToolbars.ToolClickEventArgs e)
        {
            this.ChangeCase(3);
        }

        private void capitalizeEachWord_ToolClick(object sender, Infragistics.Win.UltraWinToolbars.ToolClickEventArgs e)
        {
            this.ChangeCase(4);
        }

        private void toggleCase_ToolClick(object sender, Infragistics.Win.UltraWinToolbars.ToolClickEventArgs e)
        {
            this.ChangeCase(5);
        }

        /// <summary>
        /// Resets character and paragraph formatting in the selection to the values of each
        /// paragraph's own formatting style. For a selection spanning several paragraphs, each
        /// paragraph's part is selected and reset in turn, and the original selection is then
        /// restored.
        /// </summary>
        private void clearFormatting_ToolClick(object sender, Infragistics.Win.UltraWinToolbars.ToolClickEventArgs e)
        {

            int iStart = this._txTextControl.Selection.Start;
            // iEnd is exclusive: a selection starting at 10 with length 5 gives iEnd 15.
            int iEnd = iStart + this._txTextControl.Selection.Length;

            // The end paragraph is found from the last selected character, not from iEnd, so a
            // selection ending exactly at a paragraph's end does not pull in the next paragraph.
            // With an empty selection, Math.Max keeps the lookup at the start, so both numbers
            // match.
            int iStartPara = this._txTextControl.Paragraphs.GetItem(this._txTextControl.Selection.Start).Number;
            int iEndPara = this._txTextControl.Paragraphs.GetItem(
                this._txTextControl.Selection.Start + Math.Max(this._txTextControl.Selection.Length - 1, 0)).Number;
            for (int i = iStartPara; i <= iEndPara; i++)
            {

                TXTextControl.Paragraph p = this._txTextControl.Paragraphs[i];
                // Each paragraph is reset to its own style, looked up by the name stored in
                // FormattingStyle.
                TXTextControl.ParagraphStyle style = this._txTextControl.ParagraphStyles.GetItem(p.FormattingStyle);

                // In the first of several paragraphs, the selection is shortened to run from
                // iStart to that paragraph's end. With a single paragraph, the original length is
                // kept.
                this._txTextControl.Selection.Length = i == iStartPara && iStartPara != iEndPara ? p.Start + p.Length - iStart - 1 : this._txTextControl.Selection.Length;

                if (i != iStartPara)
                {
                    if (i == iEndPara)
                    {
                        // Last paragraph: the selection runs from p.Start - 1 up to the original
                        // iEnd, so only the part inside the user's selection is reset. For
                        // example, p.Start 41 and iEnd 50 select from 40 with length 10.
                        this._txTextControl.Selection.Start = p.Start - 1;
                        this._txTextControl.Selection.Length = iEnd - p.Start + 1;
                    }
                    else
                    {
                        // Middle paragraphs lie wholly inside the selection, so the full paragraph
                        // is selected.
                        p.Select();
                    }
                }

                // List and paragraph formats are copied along with the character attributes, so a
                // reset also undoes indents, alignment and list settings.
                this._txTextControl.Selection.Baseline = style.Baseline;
                this._txTextControl.Selection.Bold = style.Bold;
                this._txTextControl.Selection.FontName = style.FontName;
                this._txTextControl.Selection.FontSize = style.FontSize;
                this._txTextControl.Selection.ForeColor = style.ForeColor;
                this._txTextControl.Selection.Italic = style.Italic;
                this._txTextControl.Selection.ListFormat = style.ListFormat;
                this._txTextControl.Selection.ParagraphFormat = style.ParagraphFormat;
                this._txTextControl.Selection.Strikeout = style.Strikeout;
                this._txTextControl.Selection.TextBackColor = style.TextBackColor;
                this._txTextControl.Selection.Underline = style.Underline;

                // A single-paragraph selection was never moved, so there is nothing to restore and
                // the method ends here.
                if (iStartPara == iEndPara)
                {
                    return;
                }
            }            
            // Restores the selection the user had before the per-paragraph selections moved it.
            this._txTextControl.Selection.Start = iStart;
            this._txTextControl.Selection.Length = iEnd - iStart;
        }

        /// <summary>
        /// When the picker becomes checked and text is selected, the color is applied at once and
        /// the picker unchecks itself. When it becomes checked with no selection, the picker stays
        /// armed and shows the hand cursor until a later mouse-up paints. Unchecking it restores
        /// the default cursor.
        /// </summary>
        private void fontColor_ToolClick(object sender, Infragistics.Win.UltraWinToolbars.ToolClickEventArgs e)
        {
            if (this._pcptFontColor.Checked)
            {
                if (this._txTextControl.Selection.Length > 0)
                {
                    // Detached while Checked is reset so that the change does not run this handler
                    // again.
                    this._pcptFontColor.ToolClick -= new ToolClickEventHandler(this.fontColor_ToolClick);
                    this._pcptFontColor.Checked = false;
                    this._txTextControl.Selection.ForeColor = this._pcptFontColor.SelectedColor;
                    this._pcptFontColor.ToolClick += new ToolClickEventHandler(this.fontColor_ToolClick);
                }
                else
                {
                    this._txTextControl.Cursor = this._curPainter;
                }
            }
            else
            {
                this._txTextControl.Cursor = Cursors.Default;
            }
        }

        /// <summary>
        /// Picking a new color from the dropdown colors the current selection directly, whether or
        /// not the picker is armed.
        /// </summary>
        private void fontColor_ToolValueChanged(object sender, Infragistics.Win.UltraWinToolbars.ToolEventArgs e)
        {
            this._txTextControl.Selection.ForeColor = this._pcptFontColor.SelectedColor;
        }

        private void fontName_ToolValueChanged(object sender, Infragistics.Win.UltraWinToolbars.ToolEventArgs e)
        {
            // An empty font name keeps the selection's current font. EnableToolButtons shows an
            // empty name when the selection mixes fonts.
            this._txTextControl.Selection.FontName = this._fltFontName.Value.ToString() != "" ? this._fltFontName.Value.ToString() : this._txTextControl.Selection.FontName;
        }

        /// <summary>
        /// Only the Return key commits typed text. "10.5" becomes 210 in the control's units, and
        /// text that is not a number shows a message and puts back the selection's size.
        /// </summary>
        private void fontSize_ToolKeyDown(object sender, Infragistics.Win.UltraWinToolbars.ToolKeyEventArgs e)
        {
            if (e.KeyData == Keys.Return)
            {
                try
                {
                    this._txTextControl.Selection.FontSize = (int)(System.Convert.ToDouble(this._cbtFontSize.Text) * 20);
                }
                catch
                {
                    MessageBox.Show("Incorrect Value.", "TX Text Control Words", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    // If the selection mixes sizes, there is no common value to show, so the box
                    // is left empty.
                    this._cbtFontSize.Text = this._txTextControl.Selection.IsCommonValueSelected(TXTextControl.Selection.Attribute.FontSize) ? (this._txTextControl.Selection.FontSize / 20.0).ToString() : String.Empty;
                }
            }
        }

        /// <summary>
        /// The flag is set before parsing, so even text that fails to parse keeps the next refresh
        /// from overwriting the box. Parse failures are swallowed silently here; only Return in
        /// fontSize_ToolKeyDown reports them.
        /// </summary>
        private void fontSize_ToolValueChanged(object sender, Infragistics.Win.UltraWinToolbars.ToolEventArgs e)
        {
            try
            {
                this._bFontSizeChecked = true;
                this._txTextControl.Selection.FontSize = (int)(System.Convert.ToDouble(this._cbtFontSize.Text) * 20);
            }
            catch {}
        }

        /// <summary>
        /// Raises the size in the box to the next step of a fixed ladder and applies it. Below 12
        /// add 1 (11 -&gt; 12). From 12 to under 28, even sizes gain 2 and odd sizes gain 1 (12
        /// -&gt; 14, 13 -&gt; 14). Under 36 -&gt; 36, under 48 -&gt; 48, under 72 -&gt; 72. From 72
        /// up, the size moves to the next multiple of ten (72 -&gt; 80, 85 -&gt; 90).
        /// </summary>
        private void growFont_ToolClick(object sender, Infragistics.Win.UltraWinToolbars.ToolClickEventArgs e)
        {
            try
            {
                double dSize = System.Convert.ToDouble(this._cbtFontSize.Text);
                // The later lines overwrite iRange only inside their own range, so iRange stays 0
                // for sizes of 72 and above. That makes those sizes use the default case.
                int iRange = dSize < 12 ? 1 : 0;
                iRange = dSize >= 12 && dSize < 28 ? 2 : (iRange);
                iRange = dSize >= 28 && dSize < 36 ? 3 : (iRange);
                iRange = dSize >= 36 && dSize < 48 ? 4 : (iRange);
                iRange = dSize >= 48 && dSize < 72 ? 5 : (iRange);
                switch (iRange)
                {
                    case 1:
                        {
                            dSize = (int)dSize + 1;
                            break;
                        }
                    case 2:
                        {
                            // The fraction is dropped before the parity test, so 12.5 counts as
                            // even 12 and becomes 14.
                            dSize = (int)dSize % 2 == 0 ? (int)dSize + 2 : (int)dSize + 1;
                            break;
                        }
                    case 3:
                        {
                            dSize = 36;
                            break;
                        }
                    case 4:
                        {
                            dSize = 48;
                            break;
                        }
                    case 5:
                        {
                            dSize = 72;
                            break;
                        }
                    default:
                        {
                            // Integer division drops the ones digit: 72 / 10 * 10 + 10 gives 80,
                            // and 80 gives 90.
                            dSize = (int)dSize / 10 * 10 + 10;
                            break;
                        }
                }
                // The cast applies to dSize before the multiplication, so any fraction left after
                // a ladder step is dropped. The box is then refilled from the control, so it shows
                // the size that was actually stored.
                this._txTextControl.Selection.FontSize = (int)dSize * 20;
                this._cbtFontSize.Text = (this._txTextControl.Selection.FontSize / 20.0).ToString();
            }
            catch
            {
                MessageBox.Show("This is not a valid number.", "TX Text Control Words", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                this._cbtFontSize.Text = this._txTextControl.Selection.IsCommonValueSelected(TXTextControl.Selection.Attribute.FontSize) ? (this._txTextControl.Selection.FontSize / 20.0).ToString() : String.Empty;
            }
            // A state button stays checked after a click, so it is switched back off with its
            // handler detached; the grow button therefore acts like a plain push button.
            this._stbGrowFont.ToolClick -= new ToolClickEventHandler(this.growFont_ToolClick);
            this._stbGrowFont.Checked = false;
            this._stbGrowFont.ToolClick += new ToolClickEventHandler(this.growFont_ToolClick);
        }

        private void italic_ToolClick(object sender, Infragistics.Win.UltraWinToolbars.ToolClickEventArgs e)
        {
            this._txTextControl.Selection.Italic = this._stbItalic.Checked;
        }

        /// <summary>
        /// Lowers the size in the box to the step below; this mirrors growFont_ToolClick but with
        /// inclusive upper bounds. At 12 or less subtract 1 (12 -&gt; 11). Above 12 up to 28, even
        /// sizes lose 2 and odd sizes lose 1 (28 -&gt; 26, 13 -&gt; 12). 29-36 -&gt; 28, 37-48
        /// -&gt; 36, 49-72 -&gt; 48, 73-80 -&gt; 72. Above 80 the size drops to the multiple of ten
        /// below it (85 -&gt; 80, 90 -&gt; 80, 100 -&gt; 90).
        /// </summary>
        private void shrinkFont_ToolClick(object sender, Infragistics.Win.UltraWinToolbars.ToolClickEventArgs e)
        {
            try
            {
                double dSize = System.Convert.ToDouble(this._cbtFontSize.Text);
                int iRange = dSize <= 12 ? 1 : 0;
                iRange = dSize > 12 && dSize <= 28 ? 2 : (iRange);
                iRange = dSize > 28 && dSize <= 36 ? 3 : (iRange);
                iRange = dSize > 36 && dSize <= 48 ? 4 : (iRange);
                iRange = dSize > 48 && dSize <= 72 ? 5 : (iRange);
                iRange = dSize > 72 && dSize <= 80 ? 6 : (iRange);
                switch (iRange)
                {
                    case 1:
                        {
                            dSize = (int)dSize - 1;
                            break;
                        }
                    case 2:
                        {
                            // The fraction is dropped before the parity test, so 12.5 is treated
                            // as even 12 and falls to 10.
                            dSize = (int)dSize % 2 == 0 ? (int)dSize - 2 : (int)dSize - 1;
                            break;
                        }
                    case 3:
                        {
                            dSize = 28;
                            break;
                        }
                    case 4:
                        {
                            dSize = 36;
                            break;
                        }
                    case 5:
                        {
                            dSize = 48;
                            break;
                        }
                    case 6:
                        {
                            dSize = 72;
                            break;
                        }
                    default:
                        {
                            // 85.5 rounds up to 90 and then drops to 80. An exact multiple such as
                            // 90 drops by a full ten to 80.
                            dSize = Math.Ceiling(dSize / 10) * 10 - 10;
                            break;
                        }
                }
                // As in growFont_ToolClick, the fraction is dropped and the box is refilled with
                // what the control stored.
                this._txTextControl.Selection.FontSize = (int)dSize * 20;
                this._cbtFontSize.Text = (this._txTextControl.Selection.FontSize / 20.0).ToString();
            }
            catch
            {
                MessageBox.Show("This is not a valid number.", "TX Text Control Words", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                this._cbtFontSize.Text = this._txTextControl.Selection.IsCommonValueSelected(TXTextControl.Selection.Attribute.FontSize) ? (this._txTextControl.Selection.FontSize / 20.0).ToString() : String.Empty;
            }
            // Switched back off without re-entering this handler, as with the grow button.
            this._stbShrinkFont.ToolClick -= new ToolClickEventHandler(this.shrinkFont_ToolClick);
            this._stbShrinkFont.Checked = false;
            this._stbShrinkFont.ToolClick += new ToolClickEventHandler(this.shrinkFont_ToolClick);
        }

        private void strikethrough_ToolClick(object sender, Infragistics.Win.UltraWinToolbars.ToolClickEventArgs e)
        {
            this._txTextControl.Selection.Strikeout = this._stbStrikeThrough.Checked;
        }

        /// <summary>
        /// Same painter logic as fontColor_ToolClick, applied to the text background color.
        /// </summary>
        private void textHighlightColor_ToolClick(object sender, Infragistics.Win.UltraWinToolbars.ToolClickEventArgs e)
        {
            if (this._pcptTextHighlightColor.Checked)
            {
                if (this._txTextControl.Selection.Length > 0)
                {
                    this._pcptTextHighlightColor.ToolClick -= new ToolClickEventHandler(this.textHighlightColor_ToolClick);
                    this._pcptTextHighlightColor.Checked = false;
                    this._txTextControl.Selection.TextBackColor = this._pcptTextHighlightColor.SelectedColor;
                    this._pcptTextHighlightColor.ToolClick += new ToolClickEventHandler(this.textHighlightColor_ToolClick);
                }
                else
                {
                    this._txTextControl.Cursor = this._curPainter;
                }
            }
            else
            {
                this._txTextControl.Cursor = Cursors.Default;
            }
        }

        private void textHighlightColor_ToolValueChanged(object sender, Infragistics.Win.UltraWinToolbars.ToolEventArgs e)
        {
            this._txTextControl.Selection.TextBackColor = this._pcptTextHighlightColor.SelectedColor;
        }

        /// <summary>
        /// The main underline button switches underlining on with the last style chosen, or off
        /// with None. The style buttons are then synced so that only the applied style shows as
        /// checked.
        /// </summary>
        private void underline_ToolClick(object sender, Infragistics.Win.UltraWinToolbars.ToolClickEventArgs e)
        {
            this._txTextControl.Selection.Underline = this._pmtUnderline.Checked ? _fusLastFontUnderlineStyle : TXTextControl.FontUnderlineStyle.None;
            this.CheckUnderlineToolButtons(this._txTextControl.Selection.Underline);
        }

        /// <summary>
        /// Checking a style remembers it, applies it, and checks the main button. On the else
        /// branch, Selection.Underline is not changed here, and CheckUnderlineToolButtons re-syncs
        /// the style buttons to whatever underline the selection still has.
        /// </summary>
        private void underline_double_ToolClick(object sender, Infragistics.Win.UltraWinToolbars.ToolClickEventArgs e)
        {
            if (this._stbUnderlineDouble.Checked)
            {
                _fusLastFontUnderlineStyle = TXTextControl.FontUnderlineStyle.Doubled;
                this._txTextControl.Selection.Underline = _fusLastFontUnderlineStyle;
                // Detached so that checking the main button does not apply
                // _fusLastFontUnderlineStyle a second time.
                this._pmtUnderline.ToolClick -= new ToolClickEventHandler(this.underline_ToolClick);
                this._pmtUnderline.Checked = true;
                this._pmtUnderline.ToolClick += new ToolClickEventHandler(this.underline_ToolClick);
            }
            else
            {
                this._pmtUnderline.Checked = false;
            }
            this.CheckUnderlineToolButtons(this._txTextControl.Selection.Underline);
        }

        /// <summary>
        /// Same flow as underline_double_ToolClick, for the doubled words-only style.
        /// </summary>
        private void underline_doubledWordsOnly_ToolClick(object sender, Infragistics.Win.UltraWinToolbars.ToolClickEventArgs e)
        {
            if (this._stbUnderlineDoubledWordsOnly.Checked)
            {
                _fusLastFontUnderlineStyle = TXTextControl.FontUnderlineStyle.DoubledWordsOnly;
                this._txTextControl.Selection.Underline = _fusLastFontUnderlineStyle;
                this._pmtUnderline.ToolClick -= new ToolClickEventHandler(this.underline_ToolClick);
                this._pmtUnderline.Checked = true;
                this._pmtUnderline.ToolClick += new ToolClickEventHandler(this.underline_ToolClick);
            }
            else
            {
                this._pmtUnderline.Checked = false;
            }
            this.CheckUnderlineToolButtons(this._txTextControl.Selection.Underline);
        }

        /// <summary>
        /// Same flow as underline_double_ToolClick, for the single style.
        /// </summary>
        private void underline_single_ToolClick(object sender, Infragistics.Win.UltraWinToolbars.ToolClickEventArgs e)
        {
            if (this._stbUnderlineSingle.Checked)
            {
                _fusLastFontUnderlineStyle = TXTextControl.FontUnderlineStyle.Single;
                this._txTextControl.Selection.Underline = _fusLastFontUnderlineStyle;
                this._pmtUnderline.ToolClick -= new ToolClickEventHandler(this.underline_ToolClick);
                this._pmtUnderline.Checked = true;
                this._pmtUnderline.ToolClick += new ToolClickEventHandler(this.underline_ToolClick);
            }
            else
            {
                this._pmtUnderline.Checked = false;
            }
            this.CheckUnderlineToolButtons(this._txTextControl.Selection.Underline);
        }

        /// <summary>
        /// Same flow as underline_double_ToolClick, for the single words-only style.
        /// </summary>
        private void underline_singleWordsOnly_ToolClick(object sender, Infragistics.Win.UltraWinToolbars.ToolClickEventArgs e)
        {
            if (this._stbUnderlineSingleWordsOnly.Checked)
            {
                _fusLastFontUnderlineStyle = TXTextControl.FontUnderlineStyle.SingleWordsOnly;
                this._txTextControl.Selection.Underline = _fusLastFontUnderlineStyle;
                this._pmtUnderline.ToolClick -= new ToolClickEventHandler(this.underline_ToolClick);
                this._pmtUnderline.Checked = true;
                this._pmtUnderline.ToolClick += new ToolClickEventHandler(this.underline_ToolClick);
            }
            else
            {
                this._pmtUnderline.Checked = false;
            }
            this.CheckUnderlineToolButtons(this._txTextControl.Selection.Underline);
        }

        /// <summary>
        /// Opens the text control's own font dialog, but only while the button is enabled.
        /// </summary>
        private void fontDialog_ToolClick(object sender, Infragistics.Win.UltraWinToolbars.ToolClickEventArgs e)
        {
            if (this._btFontDialog.SharedProps.Enabled)
            {
                this._txTextControl.FontDialog();
            }
        }
        
        /// <summary>
        /// Rewrites the case of the selection one character at a time: each character is selected,
        /// and ChangeText replaces it with its converted form. Every replacement keeps the text
        /// length, so the precomputed iEnd stays valid through the loop. An empty selection runs no
        /// iterations and only reselects the caret position.
        /// </summary>
        private void ChangeCase(int iMode)
        {

            int iStart = this._txTextControl.Selection.Start;
            int iEnd = this._txTextControl.Selection.Length + this._txTextControl.Selection.Start;
            string strValue = "";
            bool bCapitalizeNext = false;
            bool bSentenceEnd = false;
            bool bFirstParagraph = false;
            // These two flags describe where the selection starts, so sentence case and word case
            // can capitalize a letter that opens a paragraph or word even though the selection
            // begins mid-text.
            bool bFirstLetterOfParagraph = this.FirstLetterOfParagraph(this._txTextControl.Selection.Start);
            bool bFirstWord = this.FirstLetterOfWord(this._txTextControl.Selection.Start);

            for (int i = iStart; i <= iEnd - 1; i++)
            {
                // The one-character selection is what ChangeText works on, so it must be set
                // before every call.
                this._txTextControl.Select(i, 1);
                strValue = this._txTextControl.Selection.Text;
                switch (iMode)
                {
                    // Change to Sentence Case
                    case 1:
                        {
                            // A sentence end (. ! ?) followed by a space arms bCapitalizeNext. The
                            // next non-space character is then capitalized. Any other character
                            // after the end mark disarms it.
                            if (bSentenceEnd && strValue == " ")
                                bCapitalizeNext = true;
                            else
                                bSentenceEnd = false;
                            if ((bFirstLetterOfParagraph || bFirstParagraph || bCapitalizeNext && strValue != " "))
                            {
                                this.ChangeText(strValue.ToUpper());
                                bSentenceEnd = false;
                                bCapitalizeNext = false;
                                // The start flags are cleared only once a letter has been
                                // capitalized, so leading spaces or punctuation do not use up the
                                // capital. For " hello", the space passes through and "h" becomes
                                // "H".
                                if (Char.IsLetter(strValue, 0))
                                {
                                    bFirstLetterOfParagraph = false;
                                    bFirstParagraph = false;
                                }
                            }
                            else
                            {
                                this.ChangeText(strValue.ToLower());
                            }
                            bFirstParagraph = strValue == System.Environment.NewLine ? true : bFirstParagraph;
                            bSentenceEnd = strValue == "." || strValue == "!" || strValue == "?" ? true : bSentenceEnd;
                            break;
                        }
                    // Change to lowercase
                    case 2:
                        {
                            this.ChangeText(strValue.ToLower());
                            break;
                        }
                    // Change to UPPERCASE
                    case 3:
                        {
                            this.ChangeText(strValue.ToUpper());
                            break;
                        }
                    // Change to Capitalize Each Word Case
                    case 4:
                        {
                            // Any non-letter arms the capital, and the next letter takes it:
                            // "foo-bar baz" becomes "Foo-Bar Baz". A selection starting inside a
                            // word, such as "o bar", leaves "o" lower.
                            bCapitalizeNext = !Char.IsLetter(strValue, 0) ? true : bCapitalizeNext;
                            if ((bFirstWord || bFirstParagraph || bCapitalizeNext && Char.IsLetter(strValue, 0)))
                            {
                                this.ChangeText(strValue.ToUpper());
                                bCapitalizeNext = false;
                                if (Char.IsLetter(strValue, 0))
                                {
                                    bFirstWord = false;
                                    bFirstParagraph = false;
                                }
                            }
                            else
                            {
                                this.ChangeText(strValue.ToLower());
                            }
                            bFirstParagraph = strValue == System.Environment.NewLine ? true : bFirstParagraph;
                            break;
                        }
                    // Change to tOGGLE Case
                    case 5:
                        {
                            // Non-letters take the lowercase branch, but ChangeText ignores them,
                            // so only letters are changed.
                            if (Char.IsLower(strValue, 0))
                            {
                                this.ChangeText(strValue.ToUpper());
                            }
                            else
                            {
                                this.ChangeText(strValue.ToLower());
                            }
                            break;
                        }
                }
            }
            // Puts back the user's original selection, which the per-character selections had
            // moved.
            this._txTextControl.Select(iStart, iEnd - iStart);
        }

        /// <summary>
        /// Replaces the currently selected single character with strText while keeping the text
        /// length. Non-letters are ignored, so digits, spaces and punctuation are left as they are.
        /// </summary>
        private void ChangeText(string strText)
        {
            if (System.Char.IsLetter(strText, 0))
            {
                // The new letter is inserted just after the old one. With the old letter at 7, the
                // caret moves to 8, and after the insert it sits at 9. Selecting from 9 - 2 = 7
                // picks up the old letter, and deleting it leaves the new letter at 7.
                this._txTextControl.Selection.Start = this._txTextControl.Selection.Start + 1;
                this._txTextControl.Selection.Length = 0;
                this._txTextControl.Selection.Text = strText;
                this._txTextControl.Select(this._txTextControl.Selection.Start - 2, 1);
                this._txTextControl.Selection.Text = "";
            }
        }

        /// <summary>
        /// Sets each style button's Checked to whether it matches the given style, with all four
        /// handlers detached so that no underline is applied. The four styles differ, so at most
        /// one button ends up checked, and None leaves all four unchecked.
        /// </summary>
        private void CheckUnderlineToolButtons(FontUnderlineStyle fusCurrentFontUnderlineStyle)
        {
            this._stbUnderlineDouble.ToolClick -= new ToolClickEventHandler(this.underline_double_ToolClick);
            this._stbUnderlineDoubledWordsOnly.ToolClick -= new ToolClickEventHandler(this.underline_doubledWordsOnly_ToolClick);
            this._stbUnderlineSingle.ToolClick -= new ToolClickEventHandler(this.underline_single_ToolClick);
            this._stbUnderlineSingleWordsOnly.ToolClick -= new ToolClickEventHandler(this.underline_singleWordsOnly_ToolClick);
            this._stbUnderlineDouble.Checked = FontUnderlineStyle.Doubled == fusCurrentFontUnderlineStyle;
            this._stbUnderlineDoubledWordsOnly.Checked = FontUnderlineStyle.DoubledWordsOnly == fusCurrentFontUnderlineStyle;
            this._stbUnderlineSingle.Checked = FontUnderlineStyle.Single == fusCurrentFontUnderlineStyle;
            this._stbUnderlineSingleWordsOnly.Checked = FontUnderlineStyle.SingleWordsOnly == fusCurrentFontUnderlineStyle;
            this._stbUnderlineDouble.ToolClick += new ToolClickEventHandler(this.underline_double_ToolClick);
            this._stbUnderlineDoubledWordsOnly.ToolClick += new ToolClickEventHandler(this.underline_doubledWordsOnly_ToolClick);
            this._stbUnderlineSingle.ToolClick += new ToolClickEventHandler(this.underline_single_ToolClick);
            this._stbUnderlineSingleWordsOnly.ToolClick += new ToolClickEventHandler(this.underline_singleWordsOnly_ToolClick);
        }

        /// <summary>
        /// Refreshes every tool from the current selection. Each tool is set with its handler
        /// detached, so the refresh does not write back into the text. Any exception during the
        /// refresh is swallowed, leaving the remaining tools as they were.
        /// </summary>
        override public void EnableToolButtons()
        {            
            try
            {
                this._fltFontName.ToolValueChanged -= new ToolEventHandler(this.fontName_ToolValueChanged);
                // A selection mixing fonts shows an empty name, which fontName_ToolValueChanged
                // treats as "keep the current font".
                this._fltFontName.Value = this._txTextControl.Selection.IsCommonValueSelected(TXTextControl.Selection.Attribute.FontName) ? this._txTextControl.Selection.FontName : "";
                this._fltFontName.ToolValueChanged += new ToolEventHandler(this.fontName_ToolValueChanged);
                // Skipped once right after the user changes the size box, so the typed value is
                // not replaced.
                if (!this._bFontSizeChecked)
                {
                    this._cbtFontSize.ToolValueChanged -= new ToolEventHandler(this.fontSize_ToolValueChanged);
                    this._cbtFontSize.Text = this._txTextControl.Selection.IsCommonValueSelected(TXTextControl.Selection.Attribute.FontSize) ? (this._txTextControl.Selection.FontSize / 20.0).ToString() : String.Empty;
                    this._cbtFontSize.ToolValueChanged += new ToolEventHandler(this.fontSize_ToolValueChanged);
                }
                this._bFontSizeChecked = false;
                this._stbBold.ToolClick -= new ToolClickEventHandler(this.bold_ToolClick);
                this._stbBold.Checked = this._txTextControl.Selection.Bold;
                this._stbBold.ToolClick += new ToolClickEventHandler(this.bold_ToolClick);
                this._stbItalic.ToolClick -= new ToolClickEventHandler(this.italic_ToolClick);
                this._stbItalic.Checked = this._txTextControl.Selection.Italic;
                this._stbItalic.ToolClick += new ToolClickEventHandler(this.italic_ToolClick);
                this._pmtUnderline.ToolClick -= new ToolClickEventHandler(this.underline_ToolClick);
                // The main underline button shows as checked only when the whole selection shares
                // one underline style other than None.
                this._pmtUnderline.Checked = (this._txTextControl.Selection.IsCommonValueSelected(TXTextControl.Selection.Attribute.Underline) && this._txTextControl.Selection.Underline != FontUnderlineStyle.None);
                this._pmtUnderline.ToolClick += new ToolClickEventHandler(this.underline_ToolClick);
                this.CheckUnderlineToolButtons(this._txTextControl.Selection.Underline);
                this._stbStrikeThrough.ToolClick -= new ToolClickEventHandler(this.strikethrough_ToolClick);
                this._stbStrikeThrough.Checked = this._txTextControl.Selection.Strikeout;
                this._stbStrikeThrough.ToolClick += new ToolClickEventHandler(this.strikethrough_ToolClick);
                // An armed picker stays armed while text is selected or while the text length is
                // unchanged. Typing with nothing selected changes the length and disarms it.
                this._pcptTextHighlightColor.Checked = ((this._txTextControl.Selection.Length != 0 || this._iTextLength == this._txTextControl.Text.Length) && this._pcptTextHighlightColor.Checked);
                this._pcptTextHighlightColor.ToolValueChanged -= new ToolEventHandler(this.textHighlightColor_ToolValueChanged);
                // While disarmed, the picker shows the selection's current color. While armed, it
                // keeps the color waiting to be painted.
                this._pcptTextHighlightColor.SelectedColor = (!this._pcptTextHighlightColor.Checked ? this._txTextControl.Selection.TextBackColor : this._pcptTextHighlightColor.SelectedColor);
                this._pcptTextHighlightColor.ToolValueChanged += new ToolEventHandler(this.textHighlightColor_ToolValueChanged);
                this._pcptFontColor.Checked = ((this._txTextControl.Selection.Length != 0 || this._iTextLength == this._txTextControl.Text.Length) && this._pcptFontColor.Checked);
                this._pcptFontColor.ToolValueChanged -= new ToolEventHandler(this.fontColor_ToolValueChanged);
                this._pcptFontColor.SelectedColor = (!this._pcptFontColor.Checked ? this._txTextControl.Selection.ForeColor : this._pcptFontColor.SelectedColor);
                this._pcptFontColor.ToolValueChanged += new ToolEventHandler(this.fontColor_ToolValueChanged);
                // Records the new baseline for the next call's length comparison.
                this._iTextLength = this._txTextControl.Text.Length;
            }
            catch {}
        }

        /// <summary>
        /// Returns true when no letter comes before iStart within its paragraph. With TextChars
        /// counted from one, as in FirstLetterOfWord, the loop up to iStart covers the characters
        /// before the selection start. For example, "  hi" with the selection at the "h" returns
        /// true.
        /// </summary>
        private bool FirstLetterOfParagraph(int iStart)
        {
            for (int i = this._txTextControl.Paragraphs.GetItem(iStart + 1).Start; i <= iStart; i++)
            {
                if (Char.IsLetter(this._txTextControl.TextChars[i].Char))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Position 0 always counts as a word start. Elsewhere, the position starts a word when the
        /// character before it (TextChars[iStart], counted from one) is not a letter.
        /// </summary>
        private bool FirstLetterOfWord(int iStart)
        {
            return iStart == 0 || !Char.IsLetter(this._txTextControl.TextChars[iStart].Char);
        }

        /// <summary>
        /// Toggles the highlight on the dragged text. If the whole selection already has the
        /// picker's color, the background goes back to the control's TextBackColor; otherwise the
        /// picker's color is applied. The selection is then collapsed to the input position.
        /// Returns false and does nothing when the selection is empty.
        /// </summary>
        private bool SelectionTextBackColor()
        {            
            if (this._txTextControl.Selection.Length > 0)
            {
                // The position is read before the selection is collapsed, so the caret ends up
                // where the input position was.
                int iCurrentPosition = this._txTextControl.InputPosition.TextPosition;
                if (this._txTextControl.Selection.IsCommonValueSelected(TXTextControl.Selection.Attribute.TextBackColor) && this._txTextControl.Selection.TextBackColor.ToArgb() == this._pcptTextHighlightColor.SelectedColor.ToArgb())
                {
                    this._txTextControl.Selection.TextBackColor = this._txTextControl.TextBackColor;
                }
                else
                {
                    this._txTextControl.Selection.TextBackColor = this._pcptTextHighlightColor.SelectedColor;
                }
                this._txTextControl.Selection.Length = 0;
                this._txTextControl.Selection.Start = iCurrentPosition;
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Same toggle as SelectionTextBackColor, but for ForeColor: repainting text that already
        /// has the picked color resets it to the control's ForeColor.
        /// </summary>
        private bool SelectionFontColor()
        {            
            if (this._txTextControl.Selection.Length > 0)
            {
                int iCurrentPosition = this._txTextControl.InputPosition.TextPosition;
                if (this._txTextControl.Selection.IsCommonValueSelected(TXTextControl.Selection.Attribute.ForeColor) && this._txTextControl.Selection.ForeColor.ToArgb() == this._pcptFontColor.SelectedColor.ToArgb())
                {
                    this._txTextControl.Selection.ForeColor = this._txTextControl.ForeColor;
                }
                else
                {
                    this._txTextControl.Selection.ForeColor = this._pcptFontColor.SelectedColor;
                }
                this._txTextControl.Selection.Length = 0;
                this._txTextControl.Selection.Start = iCurrentPosition;
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}
