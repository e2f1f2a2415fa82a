/*
 * Draws laid-out Word document content onto a PDF page and keeps the drawing state that rendering
 * needs between calls. Two graphics targets are held: a PdfGraphics that receives the output, and
 * a GDI+ Graphics with a lazily created bitmap-backed Graphics used for measuring text.
 * DrawParagraph records the current paragraph, then paints its background, fixes the last
 * justified line, and draws bar tabs, borders and list labels in that order. DrawTextBox paints a
 * text box's fill, background picture and outline, and tags it when AutoTag is on. Shapes queued
 * in OverLappedShapeWidgets are drawn later, in ascending key order, by
 * DrawOverLappedShapeWidgets, which then empties the queue and resets m_orderIndex.
 */
#region NameSpaces

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Text;
using System.IO;
using System.Collections;

using Syncfusion.DocIO;
using Syncfusion.DocIO.DLS;
using Syncfusion.DocToPdfConverter;
using Syncfusion.Layouting;
using Syncfusion.Pdf.Graphics;
using Syncfusion.Pdf;
using Syncfusion.Pdf.Tables;
using Syncfusion.DocIO.DLS.Rendering;
using Syncfusion.Pdf.Barcode;
using Syncfusion.Pdf.Interactive;
using FontFamily = System.Drawing.FontFamily;

#endregion

namespace Syncfusion.DocToPdfConverter.Rendering
{
    /// <summary>
    /// Represents a drawing context.
    /// </summary>
    internal partial class PDFDrawingContext : DocumentLayouter
    {
        #region Feilds

        private const float DEF_SCRIPT_FACTOR = 1.5f;

        private const float DEF_EMBOSS_ENGRAVE_FACTOR = 0.2f;

        private const float DEF_DINOFFC_TEXT_FACTOR = 0.2f;

        private const float DEF_DINOFFC_LISTTEXT_FACTOR = 0.1f;

        private const float DEF_FONT_SIZE = 12;

        private const float DEF_PICBULLET_MIN_FONT_SIZE = 4;

        private const float DEF_PICBULLET_SCALE_FACTOR = 10;

        private const char NONBREAK_HYPHEN = '\u001E';

        private const char SOFT_HYPHEN = '\u00AD';

        private const char SPACE = ' ';

        /// <summary>
        /// Value represents thin Thick and Thin borders
        /// </summary>
        private float[] ThinThickThinArray = new float[] { -0.75f, -0.75f, 1.0f, -0.75f, -0.75f };

        private bool m_enableComplexScript;
        /// <summary>
        /// Represents the pdf graphics.
        /// </summary>
        private PdfGraphics m_pdfgraphics;

        /// <summary>
        /// Image Quality
        /// </summary>
        private int m_imageQuality;

        /// <summary>
        /// Represents PreserveFormFields property.
        /// </summary>
        private bool m_preserveFormFields;

        /// <summary>
        /// Represents the pdf fonts.
        /// </summary>
        private static Dictionary<string, PdfFont> pdfFontCollection;
        /// <summary>
        /// Footnote and endnote counters both start at 1, not 0.
        /// </summary>
        internal int m_footnoteId = 1;
        internal int m_endnoteId = 1;
        /// <summary>
        /// Represents Private font collection.
        /// </summary>
        private PrivateFontCollection m_privateFontCollection;

        /// <summary>
        /// Represents Font Names.
        /// </summary>
        private Dictionary<string, string> m_fontName;

        /// <summary>
        /// Represents Font Name and corresponding PrivateFontStream.
        /// </summary>
        private Dictionary<string, Stream> m_privateFontStream;
        /// <summary>
        /// Hyperlinks which are to be exported.
        /// </summary>
        private List<Dictionary<string, RectangleF>> m_hyperLinks = new List<Dictionary<string, RectangleF>>();

        /// <summary>
        /// The graphics
        /// </summary>
        private Graphics m_graphics;

        /// <summary>
        /// The graphics bit map
        /// </summary>
        private Graphics m_graphicsBmp;
        

        /// <summary>
        /// The paragraph currently being drawn; DrawParagraph sets it, and
        /// DrawOverLappedShapeWidgets sets it to each queued shape's owner paragraph before drawing
        /// that shape.
        /// </summary>
        internal WParagraph currParagraph;

        /// <summary>
        /// DrawParagraph resets this to null so no text range from a previous paragraph carries
        /// over.
        /// </summary>
        internal WTextRange currTextRange;

        internal Hyperlink currHyperlink;

        /// <summary>
        /// Bounds of the current paragraph's laid-out widget, copied by DrawParagraph.
        /// </summary>
        internal RectangleF CurrParagraphBounds = new RectangleF();
        /// <summary>
        /// Starts at 1 and is put back to 1 after the overlapped shapes have been drawn.
        /// </summary>
        internal int m_orderIndex = 1;

        /// <summary>
        /// Provide supports to track the begin and end of the Inline shapes.
        /// </summary>
        private List<LayoutedWidget> m_editableFormFieldinEMF = new List<LayoutedWidget>();

        /// <summary>
        /// Field associated with ReferenceFields
        /// </summary>
        private WField m_currentField;
        private string m_currentBkName;
        private ExportBookmarkType m_exportBookmarkType;

        /// <summary>
        /// Packed boolean flags: bit 0 (0x01) is IsListCharacter, bit 3 (0x08) is EmbedFonts, bit 4
        /// (0x10) is EmbedCompleteFonts.
        /// </summary>
        private byte m_bFlag;
        /// <summary>
        /// Second flag byte; bit 0 (0x01) holds AutoTag.
        /// </summary>
        private byte m_bFlag1;
        internal float m_pageMarginLeft;

        /// <summary>
        /// Shapes queued for later drawing, keyed by an int. DrawOverLappedShapeWidgets draws them
        /// in ascending key order and then clears the dictionary. Created on first access through
        /// OverLappedShapeWidgets.
        /// </summary>
        private Dictionary<int, LayoutedWidget> m_overLappedShapeWidgets;

        /// <summary>
        /// FontMetric helps us to provide support for non-standard fonts.
        /// </summary>
        private FontMetric m_fontmetric;

        private StringFormat m_stringformat;

        /// <summary>
        /// Contains List widget clipbound information.
        /// </summary>
        internal Stack<RectangleF> ClipBoundsContainer;

        /// <summary>
        /// TextRange corresponding to editable textform field.
        /// </summary>
        private WTextRange m_editableTextFormTextRange;

        /// <summary>
        /// Bounds of the editable textform field.
        /// </summary>
        private RectangleF m_editableTextFormBounds = new RectangleF();

        /// <summary>
        /// Text of the editable textform field.
        /// </summary>
        private string m_editableTextFormText = "";

        /// <summary>
        /// TextRange index in which the space is appended for Track changes.
        /// </summary>
        private int m_lastTextRangeIndex;

        /// <summary>
        /// Index of the last rendered paragraph.
        /// </summary>
        private int currParagraphIndex;

        /// <summary>
        /// When AutoTag is on, DrawTextBox pushes the outer inline-item list here and starts a
        /// fresh one, so items inside a text box are collected apart from those of the surrounding
        /// paragraph.
        /// </summary>
        private Stack<List<LayoutedWidget>> m_inlineItemsInPara = new Stack<List<LayoutedWidget>>();
        private List<LayoutedWidget> m_inlineItemsof508Compliance;

        #endregion

        #region Properties
        /// <summary>
        /// Gets the pdf fonts.
        /// </summary>
        /// <value></value>
        private Dictionary<string, PdfFont> PdfFontCollection
        {
            // Backed by a static field, so one font dictionary is shared by every instance in the
            // process; it is created on first access.
            get
            {
                if (pdfFontCollection == null)
                    pdfFontCollection = new Dictionary<string, PdfFont>();
                return pdfFontCollection;
            }

        }
        private bool IsListCharacter
        {
            // Bit 0 of m_bFlag. The setter clears only that bit with mask 0xfe and ORs in the new
            // value, so other flags survive: m_bFlag 0x18 set to true gives 0x19.
            get { return ((m_bFlag & (byte)0x01) != 0); }
            set { m_bFlag = (byte)((m_bFlag & 0xfe) | (value ? 1 : 0)); }
        }

        /// <summary>
        /// Provide supports to track the begin and end of the Inline shapes.
        /// </summary>
        internal List<LayoutedWidget> EditableFormFieldinEMF
        {
            get { return m_editableFormFieldinEMF; }
            set { m_editableFormFieldinEMF = value; }
        }

        /// <summary>
        /// Gets or sets m_currentField.
        /// </summary>
        internal WField CurrentRefField
        {
            get { return m_currentField; }
            set { m_currentField = value; }
        }

        /// <summary>
        /// Rendered Top Level widgets of the Inline forms.
        /// </summary>
        internal List<LayoutedWidget> InlineItemsof508Compliance
        {
            // Created on first read, so callers never see null unless null was assigned through
            // the setter.
            get
            {
                if (m_inlineItemsof508Compliance == null)
                    m_inlineItemsof508Compliance = new List<LayoutedWidget>();
                return m_inlineItemsof508Compliance;
            }
            set { m_inlineItemsof508Compliance = value; }
        }
        /// <summary>
        /// Gets or sets m_currentBkName.
        /// </summary>
        internal string CurrentBookmarkName
        {
            get { return m_currentBkName; }
            set { m_currentBkName = value; }
        }
        /// <summary>
        /// Gets or sets m_exportBookmarkType.
        /// </summary>
        internal ExportBookmarkType ExportBookmarks
        {
            get { return m_exportBookmarkType; }
            set { m_exportBookmarkType = value; }
        }



        /// <summary>
        /// Gets or sets a value indicating whether to enable complex script..  
        /// </summary>
        internal bool EnableComplexScript
        {
            set
            {
                this.m_enableComplexScript = value;
            }
            get
            {
                return this.m_enableComplexScript;
            }
        }

        /// <summary>
        /// Gets or sets  pdf graphics.  
        /// </summary>
        internal PdfGraphics PDFGraphics
        {
            set
            {
                if (this.m_pdfgraphics != value)
                {
                    this.m_pdfgraphics = value;
                }
            }
            get
            {
                return this.m_pdfgraphics;
            }

        }

        /// <summary>
        /// PDF Image Quality
        /// </summary>
        internal int ImageQuality
        {
            set
            {
                this.m_imageQuality = value;
            }
            get
            {
                return this.m_imageQuality;
            }
        }

        internal bool PreserveFormFields
        {
            get { return m_preserveFormFields; }
            set { m_preserveFormFields = value; }
        }

        /// <summary>
        /// Gets or sets private font collection.  
        /// </summary>
        internal PrivateFontCollection PrivateFonts
        {
            get
            {
                return this.m_privateFontCollection;
            }
            set
            {
                // A null value is ignored, so once a collection has been assigned this property
                // cannot be cleared to null.
                if (value != null)
                    this.m_privateFontCollection = value;
            }
        }

        /// <summary>
        /// Gets or sets private font names.  
        /// </summary>
        internal Dictionary<string, string> FontNames
        {
            get
            {
                return this.m_fontName;
            }
            set
            {
                this.m_fontName = value;
            }
        }

        /// <summary>
        /// Gets or sets private font streams.  
        /// </summary>
        internal Dictionary<string, Stream> FontStreams
        {
            get
            {
                return this.m_privateFontStream;
            }
            set
            {
                // As with PrivateFonts, null is ignored and the previous streams are kept.
                if (value != null)
                    this.m_privateFontStream = value;
            }
        }

        /// <summary>
        /// Gets or sets graphics.  
        /// </summary>
        public Graphics Graphics
        {
            set
            {
                if (this.m_graphics != value)
                {
                    this.m_graphics = value;
                }

            }
            get
            {
                return this.m_graphics;
            }
        }

        /// <summary>
        /// Gets graphics for Bitmap , which is used to measure string  
        /// </summary>
        internal Graphics GraphicsBmp
        {
            get
            {
                // Created once, on first use. A 1x1 bitmap is enough because this Graphics only
                // measures text and never draws visible output; PageUnit is set to points so
                // measurements come back in points.
                if (m_graphicsBmp == null)
                {
                    Bitmap bmp = new Bitmap(1, 1);
                    m_graphicsBmp = Graphics.FromImage(bmp);
                    bmp.SetResolution(120, 120);
                    m_graphicsBmp.PageUnit = GraphicsUnit.Point;
                }
                return m_graphicsBmp;

            }
        }

        /// <summary>
        /// Hyperlink list for pdf document.
        /// (key - hyperlink string, value - rectangle for drawing)
        /// </summary>
        internal List<Dictionary<string, RectangleF>> Hyperlinks
        {
            get { return m_hyperLinks; }
        }

        /// <summary>
        /// Exposes the static bookmark-hyperlink list, so it is shared across all instances rather
        /// than held per context.
        /// </summary>
        internal static List<Dictionary<string, BookmarkHyperlink>> BookmarkHyperlinksList
        {
            get { return BookmarkHyperlinks; }
        }

        /// <summary>
        /// Static and created on first access; bookmark positions from every instance end up in the
        /// same list.
        /// </summary>
        internal static List<BookmarkPosition> Bookmarks
        {
            get
            {
                if (m_bookmarks == null)
                    m_bookmarks = new List<BookmarkPosition>();
                return m_bookmarks;
            }
        }

        /// <summary>
        /// LayoutedWidget that intersects with any other layouted widget while drawing
        /// </summary>
        internal Dictionary<int, LayoutedWidget> OverLappedShapeWidgets
        {
            get
            {
                if (m_overLappedShapeWidgets == null)
                    m_overLappedShapeWidgets = new Dictionary<int, LayoutedWidget>();
                return m_overLappedShapeWidgets;
            }
        }

        /// <summary>
        /// Gets the FontMetric.
        /// </summary>
        /// <remarks>A FontMetric provides supports to use Non standard fonts in PDF.</remarks>
        public FontMetric FontMetric
        {
            get
            {
                if (m_fontmetric == null)
                    this.m_fontmetric = new FontMetric();

                return m_fontmetric;
            }
        }

        /// <summary>
        /// Provide suppor to layout the Text.
        /// </summary>
        public StringFormat StringFormt
        {
            // Built once, starting from GenericTypographic. Removing LineLimit lets a partly
            // visible last line still be laid out, MeasureTrailingSpaces includes trailing spaces
            // in measured widths, NoClip keeps overhanging glyphs from being clipped, and trimming
            // happens at word boundaries.
            get
            {
                // Generic typographic didn't pair with Text box. So that, we add Genric default.
                if (m_stringformat == null)
                {
                    this.m_stringformat = new StringFormat(StringFormat.GenericTypographic);
                    m_stringformat.FormatFlags &= ~StringFormatFlags.LineLimit;
                    m_stringformat.FormatFlags |= StringFormatFlags.MeasureTrailingSpaces;
                    m_stringformat.FormatFlags |= StringFormatFlags.NoClip;
                    m_stringformat.Trimming = StringTrimming.Word;
                }

                return m_stringformat;
            }
        }

        internal bool EmbedFonts
        {
            // Bit 3 of m_bFlag. Mask 0xF7 clears only that bit before the new value is shifted in:
            // m_bFlag 0x01 set to true gives 0x09.
            get { return ((m_bFlag & (byte)0x08) >> 3) != 0; }
            set { m_bFlag = (byte)((m_bFlag & 0xF7) | ((value ? 1 : 0) << 3)); }
        }
        internal bool EmbedCompleteFonts
        {
            // Bit 4 of m_bFlag, mask 0xEF: m_bFlag 0x09 set to true gives 0x19.
            get { return ((m_bFlag & (byte)0x10) >> 4) != 0; }
            set { m_bFlag = (byte)((m_bFlag & 0xEF) | ((value ? 1 : 0) << 4)); }
        }
        internal bool AutoTag
        {
            // Bit 0 of m_bFlag1. When it is set, DrawTextBox collects inline items per text box
            // and draws tagged structure elements.
            get { return ((m_bFlag1 & (byte)0x01) != 0); }
            set { m_bFlag1 = (byte)((m_bFlag1 & 0xFE) | (value ? 1 : 0)); }
        }
        #endregion

        #region Constructor

        /// <summary>
        /// Default constructor
        /// </summary>
        internal PDFDrawingContext()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PDFDrawingContext"/> class.  
        /// </summary>
        /// <param name="pdfgraphics">Pdf graphics instance</param>   
        internal PDFDrawingContext(PdfGraphics pdfgraphics, Graphics graphics, GraphicsUnit pageUnit)
        {
            // Only pdfgraphics is checked for null. Both targets are then given the same page
            // unit, so measured sizes and drawn coordinates use the same units.
            if (pdfgraphics == null)
                throw new ArgumentException("Graphics");

            this.m_pdfgraphics = pdfgraphics;
            this.m_pdfgraphics.PageUnit = pageUnit;
            this.m_graphics = graphics;
            m_graphics.PageUnit = pageUnit;
        }

        #endregion



        #region overrides

        /// <summary>
        /// Keys are copied into a list and sorted so shapes draw in ascending key order, for
        /// example keys {5, 2, 9} draw as 2, 5, 9. Each shape's owner paragraph becomes
        /// currParagraph before it is drawn. Layout info is reset afterwards only when
        /// isHaveToInitLayoutInfo is true. The queue is emptied and m_orderIndex returns to 1 once
        /// all shapes are drawn.
        /// </summary>
        internal void DrawOverLappedShapeWidgets(bool isHaveToInitLayoutInfo)
        {
            List<int> keys = new List<int>(OverLappedShapeWidgets.Keys);
            //sorting the keys inorder to ensure that the inner drawings are drawn in the order of the document. 
            keys.Sort();
            foreach (int key in keys)
            {
                currParagraph = GetOwnerParagraph(OverLappedShapeWidgets[key]);
                Draw(OverLappedShapeWidgets[key], isHaveToInitLayoutInfo);
                GetBaseEntity(OverLappedShapeWidgets[key].Widget as Entity);
                if (isHaveToInitLayoutInfo)
                    OverLappedShapeWidgets[key].InitLayoutInfoAll();
            }
            OverLappedShapeWidgets.Clear();
            this.m_orderIndex = 1;
        }

        /// <summary>
        /// Returns true only when the next sibling is a WParagraph with a non-empty back color and
        /// at least one of its top, bottom, left or right border colors differs from the given
        /// paragraph's. A null or non-paragraph sibling, or a sibling without a back color, gives
        /// false.
        /// </summary>
        internal bool IsColorMismatched(IEntity nextsibling, WParagraph paragraph)
        {
            if (nextsibling != null && nextsibling is WParagraph)
            {
                Color nextParaColor = ((nextsibling as WParagraph).ParagraphFormat.BackColor);
                if (nextParaColor != Color.Empty)
                {
                    if (!((nextsibling as WParagraph).ParagraphFormat.Borders.Top.Color.Equals(paragraph.ParagraphFormat.Borders.Top.Color) &&
                        (nextsibling as WParagraph).ParagraphFormat.Borders.Bottom.Color.Equals(paragraph.ParagraphFormat.Borders.Bottom.Color)
                        && (nextsibling as WParagraph).ParagraphFormat.Borders.Left.Color.Equals(paragraph.ParagraphFormat.Borders.Left.Color)
                        && (nextsibling as WParagraph).ParagraphFormat.Borders.Right.Color.Equals(paragraph.ParagraphFormat.Borders.Right.Color)))
                        return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Drawing paragraph
        /// </summary>
        /// <param name="paragraph">paragraph widget</param>
        /// <param name="ltWidget">LayoutedWidget class</param>
        internal void DrawParagraph(WParagraph paragraph, LayoutedWidget ltWidget)
        {
            paragraph.GetStyle();
            WListFormat lstFormat = paragraph.GetListFormatValue();

            // The current paragraph state is recorded before the section-end check, so it is
            // updated even when nothing is drawn.
            currParagraph = paragraph;
            currTextRange = null;
            CurrParagraphBounds = ltWidget.Bounds;
            LayoutedWidget listwidgets = null;
            /*
             * sectionendmark paragraph should never be rendered in the output.
             */
           
            if ((this.currParagraph.m_layoutInfo as ParagraphLayoutInfo).IsSectionEndMark ==true)
                return;

            // True when the paragraph mark itself is hidden; it is passed to the background-bounds
            // and border helpers.
            bool hiddenmark = false;
            if (paragraph.BreakCharacterFormat.Hidden)
                hiddenmark = true;

            //Draws the paragraph background
            WParagraphFormat frmt = paragraph.ParagraphFormat;
            bool isparaformatbackcolorempty = frmt.BackColor.IsEmpty;
            // A background is drawn only when the paragraph has a texture or a back color. It is
            // skipped altogether when the paragraph's lines intersect floating items.
            if (frmt.TextureStyle != TextureStyle.TextureNone || !isparaformatbackcolorempty)
            {
                if (!this.IsLinesInteresectWithFloatingItems(ltWidget, true))
                {
                    RectangleF bounds = GetBoundsToDrawParagraphBackGroundColor(paragraph, ltWidget, hiddenmark, false);

                    IEntity nextsibling = paragraph.NextSibling;

                    // Inside a table cell whose row is not of exact height, after-spacing is
                    // trimmed from the background in these cases: no next sibling, a next sibling
                    // that is not a paragraph, a next paragraph with its own back color, or a
                    // widget that is not the last item on the page.
                    if (paragraph.IsInCell && !(((paragraph.GetOwnerEntity() as WTableCell).OwnerRow as IWidget).LayoutInfo as RowLayoutInfo).IsExactlyRowHeight)
                    {
                        if (nextsibling == null || !(nextsibling is WParagraph) || (!(nextsibling as WParagraph).ParagraphFormat.BackColor.IsEmpty
                        || !ltWidget.IsLastItemInPage))
                        {

                            bounds.Height -= frmt.AfterSpacing;
                        }
                    }
                    // This second trim can apply on top of the one above; with AfterSpacing 6, a
                    // 40pt-high background becomes 28pt.
                    if (this.IsColorMismatched(nextsibling, paragraph))
                    {
                        bounds.Height -= frmt.AfterSpacing;
                    }

                    // A texture takes precedence over a plain back color; the solid fill is used
                    // only when there is no texture.
                    if (frmt.TextureStyle != TextureStyle.TextureNone)
                    {
                        DrawTextureStyle(frmt.TextureStyle, frmt.ForeColor, frmt.BackColor, bounds);
                    }
                    else if (!isparaformatbackcolorempty)
                    {
                        this.PDFGraphics.DrawRectangle(new PdfSolidBrush(new PdfColor(frmt.BackColor)), bounds);
                    }
                }
            }

            // Widgets tagged "Splitted" skip both the justification fix-up and the bar tab
            // drawing.
            if (ltWidget.TextTag != "Splitted")
            {
                /*
                 * Justifying the last line of each layouted widget if not the previous content keeps overlapping 
                 
                 * */
                if (ltWidget.ChildWidgets.Count > 0)
                {
                    // The last child is the paragraph's last line. If its first item is justified,
                    // every item on that line is marked as a last line, and the stretch added by
                    // justification is removed.
                    listwidgets = ltWidget.ChildWidgets[ltWidget.ChildWidgets.Count - 1];
                    if (listwidgets.ChildWidgets.Count > 0 && listwidgets.ChildWidgets[0].HorizontalAlign == Layouting.HAlignment.Justify)
                    {
                        for (int j = 0; j < listwidgets.ChildWidgets.Count; j++)
                        {
                            listwidgets.ChildWidgets[j].IsLastLine = true;
                        }
                        // The first item's width loses Spaces * WordSpace. For example, width 50
                        // with 2 spaces of WordSpace 3 becomes 44.
                        listwidgets.ChildWidgets[0].Bounds = new RectangleF(listwidgets.ChildWidgets[0].Bounds.X, listwidgets.ChildWidgets[0].Bounds.Y, listwidgets.ChildWidgets[0].Bounds.Width - System.Convert.ToSingle(listwidgets.ChildWidgets[0].Spaces * listwidgets.ChildWidgets[0].WordSpace), listwidgets.ChildWidgets[0].Bounds.Height);
                        for (int i = 1; i < listwidgets.ChildWidgets.Count; i++)
                        {
                            LayoutedWidget prevwidget = listwidgets.ChildWidgets[i - 1];
                            LayoutedWidget currentwidget = listwidgets.ChildWidgets[i];
                            float width = currentwidget.Bounds.Width - (currentwidget.SubWidth != 0 ? System.Convert.ToSingle(currentwidget.Spaces * currentwidget.WordSpace) : 0);
                            if (!(currentwidget.Widget is WPicture) && !(currentwidget.Widget is Shape))
                            {
                                width = currentwidget.Bounds.Width - (currentwidget.SubWidth != 0 ? System.Convert.ToSingle(currentwidget.Spaces * currentwidget.WordSpace) : 0);
                                if (currentwidget.PrevTabJustification != Layouting.TabJustification.Center && currentwidget.PrevTabJustification != Layouting.TabJustification.Right)
                                {
                                    // Each later text item is moved to start at the previous
                                    // item's right edge, so the line closes up after the widths
                                    // shrink. With X 10 and width 44 before it, the next item
                                    // starts at 54. Pictures, shapes, and items after a centre or
                                    // right tab keep their positions.
                                    currentwidget.Bounds = new RectangleF(prevwidget.Bounds.X + prevwidget.Bounds.Width, currentwidget.Bounds.Y, width, currentwidget.Bounds.Height);
                                }
                            }
                        }
                    }

                    // Bar tabs are drawn only when the paragraph widget has child widgets.
                    this.DrawBarTabStop(paragraph, ltWidget);
                }
            }

            // Draws Paragraph borders
            if (!frmt.Borders.NoBorder && lstFormat != null && (lstFormat.ListType == ListType.NoList))
            {
                DrawParagraphBorders(paragraph, frmt, ltWidget, hiddenmark);
            }
            else
            {
                DrawParagraphBorders(paragraph, frmt, ltWidget, hiddenmark);
            }


            // List numbers or bullets are drawn unless IsParagraphContainingListHasBreak reports a
            // break for this widget.
            if (!IsParagraphContainingListHasBreak(ltWidget))
                //draws list of numbers,list of bullets if current paragraph is first paragraph for that item
                DrawList(paragraph, ltWidget, lstFormat);
        }
        internal void DrawTextBox(WTextBox textBox, LayoutedWidget ltWidget)
        {
            // Saves the enclosing paragraph's inline-item list so items inside the text box
            // collect in a new list.
            if (AutoTag)
            {
                m_inlineItemsInPara.Push(this.m_inlineItemsof508Compliance);
                m_inlineItemsof508Compliance = new List<LayoutedWidget>();
            }
            
            Color textboxColor = new Color();
            textboxColor = new Color();
            WTextBoxFormat format = textBox.TextBoxFormat;
            textboxColor = format.FillColor;
            Borders borders = new Borders();
            // With an automatic fill, only text boxes in front of text keep their fill color; all
            // others are painted transparent.
            if (format.FillEfects.Type == BackgroundType.Automatic)
            {
                if (format.TextWrappingStyle == TextWrappingStyle.InFrontOfText)
                {
                    textboxColor = format.FillColor;
                }
                else
                {
                    textboxColor = Color.Transparent;
                }
            }
            // For a gradient fill, Color2 becomes the background and a diagonal texture is drawn
            // over the bounds in the text theme color. Any other fill type paints a solid
            // rectangle.
            if (format.FillEfects.Type == BackgroundType.Gradient)
            {
                textboxColor = format.FillEfects.Gradient.Color2;
                this.DrawTextureStyle(TextureStyle.TextureDiagonal25, format.TextThemeColor, textboxColor, ltWidget.Bounds);
            }
            else
            {
                this.PDFGraphics.DrawRectangle(new PdfSolidBrush(new PdfColor(textboxColor)), ltWidget.Bounds);
            }
            // A background picture is drawn after the fill, so it covers it.
            if (this.IsTexBoxHaveBackgroundPicture(textBox))
            {
                PdfImage backgroundpic = this.GetPdfImage(format.FillEfects.Picture);
                this.PDFGraphics.DrawImage(backgroundpic, ltWidget.Bounds);
            }
            borders.Color = format.LineColor;
            borders.BorderType = textBox.GetBordersStyle(format.LineStyle);

            // An outline is drawn only when the format has a line. For Double lines the width is
            // divided by 3 and for Triple lines by 5, so a 3pt double border gives 1pt.
            if (!format.NoLine)
            {
                float linewidth = format.LineWidth;
                if (format.LineStyle == TextBoxLineStyle.Double)
                { linewidth = linewidth / 3; }
                else if (format.LineStyle == TextBoxLineStyle.Triple)
                {
                    linewidth = linewidth / 5;
                }
                borders.LineWidth = linewidth;
                borders.Color = format.LineColor;
                // The pen comes from the left border of the Borders object set up above with the
                // line color, style and width.
                PdfPen linePen = this.GetPen(borders.Left, false);
                PdfStructureElement tag = null;
                // With AutoTag on, the outline is drawn as a PdfRectangle tagged as a Division
                // carrying the shape's alternative text and title, and the method returns straight
                // after.
                if (this.AutoTag)
                {
                    tag = new PdfStructureElement(PdfTagType.Division);
                    tag.AlternateText = textBox.Shape != null ? textBox.Shape.AlternativeText : null;
                    tag.Title = textBox.Shape != null ? textBox.Shape.Title : null;
                    PdfRectangle rect = new PdfRectangle(ltWidget.Bounds);
                    rect.Pen = linePen;
                    rect.PdfTag = tag;
                    rect.Draw(this.PDFGraphics);
                    return;
                }
                else
                {
                    PDFGraphics.DrawRectangle(linePen, ltWidget.Bounds.X, ltWidget.Bounds.Y, ltWidget.Bounds.Width, ltWidget.Bounds.Height);
                }
                
            }
        }

        /// <summary>
        /// Draw barTabStop to the document
        /// </summary>
        private void DrawBarTabStop(WParagraph paragraph, LayoutedWidget ltWidget)
        {
            // Each Bar tab gives a black vertical line at the tab position offset by the widget's
            // left edge. It runs from the widget's top to its bottom plus the paragraph's
            // after-spacing; a tab at 72 in a widget at X 36 draws at x 108.
            TabCollection tabCollection = paragraph.ParagraphFormat.Tabs;
            for (int i = 0; i < tabCollection.Count; i++)
            {
                if (tabCollection[i].Justification == DocIO.DLS.TabJustification.Bar)
                {
                    PointF p1 = new PointF(tabCollection[i].Position + ltWidget.Bounds.X, ltWidget.Bounds.Y);
                    PointF p2 = new PointF(tabCollection[i].Position + ltWidget.Bounds.X, ltWidget.Bounds.Bottom + paragraph.ParagraphFormat.AfterSpacing);
                    PdfPen pen = new PdfPen(new PdfColor(Color.Black));
                    PDFGraphics.DrawLine(pen, p1, p2);
                }
            }
        }
        #endregion
    }
}
