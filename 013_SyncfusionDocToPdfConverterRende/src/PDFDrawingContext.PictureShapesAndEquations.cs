/*
 * Renders pictures, picture borders and layouted EQ-field equations onto the PDF page, and builds
 * PDF pens from a shape's drawing properties. DrawInlinePictureShape draws the image inset by its
 * border widths, then strokes each border side with one reused pen that GetPictureBorderPen gives
 * a dash style. CreatePen, GetDashAndLineStyle and GetDashStyle turn shape property values into
 * colour, dash, compound bands, join and cap. CropImageBounds and CropPosition turn percentage
 * crop offsets into drawing bounds and a source rectangle. The equation methods walk a tree of
 * layouted fields, drawing text and line children and recursing into nested groups by their switch
 * type.
 */
using System;
using Syncfusion.Pdf;
using Syncfusion.DocIO.DLS.Drawing;
using Syncfusion.DocIO.DLS;
using Syncfusion.Pdf.Graphics;
using System.Drawing;
using Syncfusion.DocIO.ReaderWriter;
using WPicture = Syncfusion.DocIO.DLS.WPicture;
using Syncfusion.DocIO.DLS.Rendering;
using PdfVerticalAlignment = Syncfusion.DocIO.DLS.SubSuperScript;
using Syncfusion.Layouting;
using Syncfusion.DocIO.ReaderWriter.Biff_Records;
using Syncfusion.OfficeChart;
using ListLevel = Syncfusion.DocIO.DLS.WListLevel;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using Syncfusion.DocIO.DLS.Entities;
using Syncfusion.DocIO.DLS.XML;
using Syncfusion.DocIO.ReaderWriter.DataStreamParser.Escher;
using Syncfusion.DocIO;
using Syncfusion.Drawing;

namespace Syncfusion.DocToPdfConverter.Rendering
{
    /// <summary>
    /// Class which contains the methods for DocumentLayouter.
    /// </summary>
    partial class PDFDrawingContext : DocumentLayouter
    {
        #region Methods

        /// <summary>
        /// Draws the inline picture shape.
        /// </summary>
        /// <param name="picture">The picture.</param>
        /// <param name="bounds">The bounds.</param>
        /// <param name="size">The size.</param>
        /// <param name="image">The image.</param>
        private void DrawInlinePictureShape(WPicture picture, RectangleF bounds, SizeF size, Image image)
        {
            // The four border widths act as insets: the image is shifted right and down by the
            // left and top widths, and each side's line is drawn inside bounds at that width.
            float leftMargin = GetLineWidth(picture.PictureShape.PictureDescriptor.BorderLeft);
            float topMargin = GetLineWidth(picture.PictureShape.PictureDescriptor.BorderTop);
            float rightMargin = GetLineWidth(picture.PictureShape.PictureDescriptor.BorderRight);
            float bottomMargin = GetLineWidth(picture.PictureShape.PictureDescriptor.BorderBottom);

            //DrawPicture
            PdfImage img = GetPdfImage(image);
            //Tagging the picture element in structure tagging if the document contains tagged layout.
            if (AutoTag)
            {
                // When auto-tagging is on, the image gets a Figure structure element carrying the
                // picture's alternative text and title before it is drawn.
                PdfStructureElement imageTag = new PdfStructureElement(PdfTagType.Figure);
                imageTag.AlternateText = picture.AlternativeText;
                imageTag.Title = picture.Title;
                img.PdfTag = imageTag;
            }
            // The image keeps the passed size and only its origin moves by the left and top border
            // widths, so the borders are drawn around it within bounds.
            PDFGraphics.DrawImage(img, new RectangleF(bounds.X + leftMargin, bounds.Y + topMargin, size.Width, size.Height));
            // Side colours start from the picture descriptor's borders and may be replaced below
            // by shape position properties.
            Color bottomColor = picture.PictureShape.PictureDescriptor.BorderBottom.LineColorExt;
            Color leftColor = picture.PictureShape.PictureDescriptor.BorderLeft.LineColorExt;
            Color rightColor = picture.PictureShape.PictureDescriptor.BorderRight.LineColorExt;
            Color topColor = picture.PictureShape.PictureDescriptor.BorderTop.LineColorExt;

            // Each side's colour is overridden only when its property key is present, so a partial
            // set of keys changes only those sides.
            if (picture.PictureShape.ShapeContainer != null
                && picture.PictureShape.ShapeContainer.ShapePosition != null)
            {
                if ((picture.PictureShape.ShapeContainer.ShapePosition.Properties).ContainsKey(924))
                    leftColor = WordColor.ConvertRGBToColor(picture.PictureShape.ShapeContainer.ShapePosition.GetPropertyValue(924));
                if ((picture.PictureShape.ShapeContainer.ShapePosition.Properties).ContainsKey(926))
                    rightColor = WordColor.ConvertRGBToColor(picture.PictureShape.ShapeContainer.ShapePosition.GetPropertyValue(926));
                if ((picture.PictureShape.ShapeContainer.ShapePosition.Properties).ContainsKey(923))
                    topColor = WordColor.ConvertRGBToColor(picture.PictureShape.ShapeContainer.ShapePosition.GetPropertyValue(923));
                if ((picture.PictureShape.ShapeContainer.ShapePosition.Properties).ContainsKey(925))
                    bottomColor = WordColor.ConvertRGBToColor(picture.PictureShape.ShapeContainer.ShapePosition.GetPropertyValue(925));
            }
            // A colour that is empty or has ARGB 0 (fully transparent black) becomes black, so a
            // border with a width is never drawn invisible.
            if (leftColor.IsEmpty || leftColor.ToArgb() == 0)
                leftColor = Color.Black;
            if (rightColor.IsEmpty || rightColor.ToArgb() == 0)
                rightColor = Color.Black;
            if (bottomColor.IsEmpty || bottomColor.ToArgb() == 0)
                bottomColor = Color.Black;
            if (topColor.IsEmpty || topColor.ToArgb() == 0)
                topColor = Color.Black;

            // One pen is reused for all sides. Each side overwrites its colour, width and dash
            // style before drawing, and sides with zero width are skipped.
            PdfPen borderPen = new PdfPen(new PdfColor(Color.Black));

            if (leftMargin > 0)
            {
                borderPen.Color = leftColor;
                borderPen.Width = leftMargin;
                borderPen = GetPictureBorderPen(picture.PictureShape, picture.PictureShape.PictureDescriptor.BorderLeft, borderPen);
                // The line sits half its width inside the edge, so the stroke fills the border
                // band. For example, a left width of 4 puts the line at Left + 2, covering Left to
                // Left + 4.
                PDFGraphics.DrawLine(borderPen, new PointF(bounds.Left + leftMargin / 2, bounds.Top), new PointF(bounds.Left + leftMargin / 2, bounds.Bottom));
            }
            if (topMargin > 0)
            {
                borderPen.Color = topColor;
                borderPen.Width = topMargin;
                borderPen = GetPictureBorderPen(picture.PictureShape, picture.PictureShape.PictureDescriptor.BorderTop, borderPen);
                // Horizontal sides run the full width from Left to Right, so at the corners they
                // overlap the vertical sides drawn above and below them.
                PDFGraphics.DrawLine(borderPen, new PointF(bounds.Left, bounds.Top + topMargin / 2), new PointF(bounds.Right, bounds.Top + topMargin / 2));
            }
            if (rightMargin > 0)
            {
                borderPen.Color = rightColor;
                borderPen.Width = rightMargin;
                borderPen = GetPictureBorderPen(picture.PictureShape, picture.PictureShape.PictureDescriptor.BorderRight, borderPen);
                // Mirrors the left side: the line sits half the width in from the right edge.
                PDFGraphics.DrawLine(borderPen, new PointF(bounds.Right - rightMargin / 2, bounds.Top), new PointF(bounds.Right - rightMargin / 2, bounds.Bottom));
            }
            if (bottomMargin > 0)
            {
                borderPen.Color = bottomColor;
                borderPen.Width = bottomMargin;
                borderPen = GetPictureBorderPen(picture.PictureShape, picture.PictureShape.PictureDescriptor.BorderBottom, borderPen);
                // Mirrors the top side: the line sits half the width up from the bottom edge.
                PDFGraphics.DrawLine(borderPen, new PointF(bounds.Left, bounds.Bottom - bottomMargin / 2), new PointF(bounds.Right, bounds.Bottom - bottomMargin / 2));
            }
        }

        /// <summary>
        /// Creates the pen.
        /// </summary>
        /// <param name="inlineShapeObject">The inline shape object.</param>
        /// <returns>Pdf pen</returns>
        private PdfPen CreatePen(InlineShapeObject inlineShapeObject)
        {
            // The colour comes from the shape options, or black when the key is absent. Dash style
            // and compound bands, then line join and cap, are read from the shape container's
            // property values.
            Color penColor = GetColorBorder(inlineShapeObject);
            PdfPen pen = new PdfPen(new PdfColor(penColor));
            // GetDashAndLineStyle changes this same pen object, so its return value is not needed
            // here.
            GetDashAndLineStyle(inlineShapeObject, pen);
            // The raw property value is cast through int to the PDF enum, then normalized so only
            // Bevel, Miter or Round can come out.
            pen.LineJoin = GetLineJoin((PdfLineJoin)(int)inlineShapeObject.ShapeContainer.GetPropertyValue(470));
            pen.LineCap = GetLineCap((PdfLineCap)(int)inlineShapeObject.ShapeContainer.GetPropertyValue(471));
            return pen;
        }

        /// <summary>
        /// Gets the color border.
        /// </summary>
        /// <param name="inlineShapeObject">The inline shape object.</param>
        /// <returns>Pdf color value</returns>
        private Color GetColorBorder(InlineShapeObject inlineShapeObject)
        {
            // Only a present key gives a colour; a missing key falls back to black.
            if ((inlineShapeObject.ShapeContainer.ShapeOptions.Properties).ContainsKey(448))
                return WordColor.ConvertRGBToColor(inlineShapeObject.ShapeContainer.ShapeOptions.GetPropertyValue(448));
            return Color.Black;
        }

        /// <summary>
        /// Gets the line cap.
        /// </summary>
        /// <param name="lineCap">The line cap.</param>
        /// <returns>Line cap value</returns>
        private PdfLineCap GetLineCap(PdfLineCap lineCap)
        {
            // Only Square and Round pass through; any other value, including one outside the enum,
            // becomes Flat.
            switch (lineCap)
            {
                case PdfLineCap.Square:
                    return PdfLineCap.Square;
                case PdfLineCap.Round:
                    return PdfLineCap.Round;
                default:
                    return PdfLineCap.Flat;
            }
        }

        /// <summary>
        /// Gets the line join.
        /// </summary>
        /// <param name="lineJoin">The line join.</param>
        /// <returns>Line join value</returns>
        private PdfLineJoin GetLineJoin(PdfLineJoin lineJoin)
        {
            // Bevel and Miter pass through; Round and every other value become Round.
            switch (lineJoin)
            {
                case PdfLineJoin.Bevel:
                    return PdfLineJoin.Bevel;
                case PdfLineJoin.Miter:
                    return PdfLineJoin.Miter;
                case PdfLineJoin.Round:
                default:
                    return PdfLineJoin.Round;
            }
        }

        /// <summary>
        /// Gets the picture border pen.
        /// </summary>
        /// <param name="inlineShape">The inline shape.</param>
        /// <param name="borderCode">The border code.</param>
        /// <param name="pen">The pen.</param>
        /// <returns>Pdf pen</returns>
        PdfPen GetPictureBorderPen(InlineShapeObject inlineShape, BorderCode borderCode, PdfPen pen)
        {
            LineDashing lineDash = LineDashing.Solid;
            TextBoxLineStyle lineStyle = TextBoxLineStyle.Simple;
            // The border type is cast to a BorderStyle and mapped to a dash by the shape. The line
            // style it reports is not used here, so picture borders get a dash style but no
            // compound bands.
            lineDash = inlineShape.GetDashStyle((BorderStyle)(int)borderCode.BorderType, out lineStyle);
            return GetDashStyle(lineDash, pen);
        }

        /// <summary>
        /// Gets the dash and line style.
        /// </summary>
        /// <param name="inlineShape">The inline shape.</param>
        /// <param name="pen">The pen.</param>
        /// <returns>The Dash and line style value</returns>
        private PdfPen GetDashAndLineStyle(InlineShapeObject inlineShape, PdfPen pen)
        {
            LineDashing lineDash = LineDashing.Solid;
            TextBoxLineStyle lineStyle = TextBoxLineStyle.Simple;
            // Dash and line style are read from two shape container properties and cast to their
            // enums; the dash is applied first and the compound bands second.
            lineDash = (LineDashing)(int)inlineShape.ShapeContainer.GetPropertyValue(462);
            lineStyle = (TextBoxLineStyle)(int)inlineShape.ShapeContainer.GetPropertyValue(461);
            pen = GetDashStyle(lineDash, pen);
            switch (lineStyle)
            {
                case TextBoxLineStyle.Double:
                    // Compound values are read as start and end pairs across the pen width. Double
                    // draws bands 0 to 1/3 and 2/3 to 1, leaving a gap of equal width between
                    // them.
                    pen.CompoundArray = new float[] { 0f, 0.3333333f, 0.6666667f, 1f };
                    break;
                case TextBoxLineStyle.ThinThick:
                    // ThinThick draws a thin band from 0 to about 0.17 and a thick band from 0.3
                    // to 1.
                    pen.CompoundArray = new float[] { 0, 0.16666f, 0.3f, 1 };
                    break;
                case TextBoxLineStyle.ThickThin:
                    // ThickThin draws a thick band from 0 to 0.6 and a thin one from about 0.73 to
                    // 1.
                    pen.CompoundArray = new float[] { 0, 0.6f, 0.73333f, 1 };
                    break;
                case TextBoxLineStyle.Triple:
                    // Triple splits the width into sixths and draws the first, the middle pair and
                    // the last, separated by two gaps.
                    pen.CompoundArray = new float[] { 0f, 0.1666667f, 0.3333333f, 0.6666667f, 0.8333333f, 1f };
                    break;
            }
            // Other line styles, such as Simple, leave the pen's compound array unchanged.
            return pen;
        }

        /// <summary>
        /// Gets the dash style.
        /// </summary>
        /// <param name="lineDashing">The line dashing.</param>
        /// <param name="pen">The pen.</param>
        /// <returns>Dash style value</returns>
        private PdfPen GetDashStyle(LineDashing lineDashing, PdfPen pen)
        {
            // The pen is set to Custom first, so the branches that assign only a DashPattern stay
            // custom. A value not listed also stays Custom with whatever pattern the pen already
            // had.
            pen.DashStyle = PdfDashStyle.Custom;
            switch (lineDashing)
            {
                case LineDashing.Solid:
                    // Solid, Dot, DashGEL and DashDotGEL map to the PDF library's built-in styles.
                    pen.DashStyle = PdfDashStyle.Solid;
                    break;
                case LineDashing.Dot:
                    pen.DashStyle = PdfDashStyle.Dot;
                    break;
                case LineDashing.DashGEL:
                    pen.DashStyle = PdfDashStyle.Dash;
                    break;
                case LineDashing.DashDotGEL:
                    pen.DashStyle = PdfDashStyle.DashDot;
                    break;
                case LineDashing.Dash:
                    // Plain Dash uses a long dash with a short gap (3, 0.5), unlike DashGEL, which
                    // uses the built-in dash.
                    pen.DashPattern = new float[] { 3f, .5f };
                    break;
                case LineDashing.LongDashDotDotGEL:
                    pen.DashPattern = new float[] { 8, 2, 1, 2, 1, 2 };
                    break;
                case LineDashing.LongDashGEL:
                    pen.DashPattern = new float[] { 8f, 2f };
                    break;
                case LineDashing.LongDashDotGEL:
                    pen.DashPattern = new float[] { 8f, 2f, 1, 2 };
                    break;
            }
            return pen;
        }

        /// <summary>
        /// Crops the image bounds.
        /// </summary>
        /// <param name="picture">The picture.</param>
        /// <param name="bounds">The bounds.</param>
        /// <param name="size">The size.</param>
        private void CropImageBounds(WPicture picture, ref RectangleF bounds, ref SizeF size)
        {
            // The crop offsets are percentages of the picture size; this method handles only
            // negative offsets, which extend the picture beyond its image.
            TileRectangle cropping = picture.FillRectangle;
            //Get the actual area of the picture
            float actualHeight = size.Height - (size.Height * (cropping.TopOffset + cropping.BottomOffset) / 100);
            float actualWidth = size.Width - (size.Width * (cropping.LeftOffset + cropping.RightOffset) / 100);
            //Calculate the percentage for the actual area to the original area
            float heightPercent = size.Height * 100 / actualHeight;
            // The ratio of original to extended area. Continuing the example, widthPercent = 100 *
            // 100 / 120 ≈ 83.33.
            float widthPercent = size.Width * 100 / actualWidth;

            // newWidth and newHeight are used only when both offsets on an axis are negative. For
            // the example, newWidth ≈ 83.33.
            float newWidth = widthPercent * size.Width / 100;
            float newHeight = heightPercent * size.Height / 100;

            //Crop the image.
            if (cropping.LeftOffset < 0 && cropping.RightOffset < 0)
            {
                //Zoom in both side images based on left and right percentage of the image.
                bounds.X += cropping.LeftOffset / (cropping.LeftOffset + cropping.RightOffset) * (size.Width - newWidth);
                // In the example, X moves by (-10 / -20) * (100 - 83.33) ≈ 8.33, so the shrunken
                // image is placed by the share each side contributes.
                size.Width = newWidth;
            }
            else if (cropping.LeftOffset < 0)
            {
                // With only the left offset negative, the image moves right and narrows by that
                // share. For example, -10 on a width of 100 gives X += 10 and Width = 90.
                bounds.X -= cropping.LeftOffset * size.Width / 100;
                size.Width = size.Width + (cropping.LeftOffset * size.Width / 100);
            }
            else if (cropping.RightOffset < 0)
            {
                // With only the right offset negative, the width narrows and X is unchanged.
                size.Width = size.Width + (cropping.RightOffset * size.Width / 100);
            }
            // The vertical axis follows the same rules, using the top and bottom offsets and the
            // height.
            if (cropping.TopOffset < 0 && cropping.BottomOffset < 0)
            {
                //Zoom in both top and bottom images based on top and bottom percentage of the image.
                bounds.Y += cropping.TopOffset / (cropping.TopOffset + cropping.BottomOffset) * (size.Height - newHeight);
                size.Height = newHeight;
            }
            else if (cropping.TopOffset < 0)
            {
                bounds.Y -= cropping.TopOffset * size.Height / 100;
                size.Height = size.Height + (cropping.TopOffset * size.Height / 100);
            }
            else if (cropping.BottomOffset < 0)
                size.Height = size.Height + (cropping.BottomOffset * size.Height / 100);
        }

        /// <summary>
        /// Crops the position.
        /// </summary>
        /// <param name="picture">The picture.</param>
        /// <returns>Rectangle float structure.</returns>
        private RectangleF CropPosition(WPicture picture)
        {
            // Builds a source rectangle in the decoded image's pixel units from the positive crop
            // percentages; negative or zero offsets add nothing on their side.
            RectangleF rect = new RectangleF();
            float right = 0, bottom = 0;
            TileRectangle cropping = picture.FillRectangle;
            // For example, an image 200 wide with a left offset of 10 and a right offset of 20
            // gives X = 20 and right = 40.
            if (cropping.LeftOffset > 0)
                rect.X = cropping.LeftOffset * picture.GetImage(picture.ImageBytes, false).Width / 100;
            if (cropping.TopOffset > 0)
                rect.Y = cropping.TopOffset * picture.GetImage(picture.ImageBytes, false).Height / 100;
            if (cropping.RightOffset > 0)
                right = cropping.RightOffset * picture.GetImage(picture.ImageBytes,false).Width / 100;
            if (cropping.BottomOffset > 0)
                bottom = cropping.BottomOffset * picture.GetImage(picture.ImageBytes, false).Height / 100;
            // Width and height are what remains after both sides are cut; for the example, 200 -
            // (20 + 40) = 140.
            rect.Width = picture.GetImage(picture.ImageBytes, false).Width - (rect.X + right);
            rect.Height = picture.GetImage(picture.ImageBytes, false).Height - (rect.Y + bottom);
            return rect;
        }

        /// <summary>
        /// Draws the equation field.
        /// </summary>
        /// <param name="ltEQField">The lt EQ field.</param>
        /// <param name="charFormat">The char format.</param>
        internal void DrawEquationField(LayoutedEQFields ltEQField, WCharacterFormat charFormat)
        {
            // Draws every child of one equation field in list order, so later children paint over
            // earlier ones.
            Color textColor = GetTextColor(charFormat);
            GetBrush(textColor);
            StringFormat format = new StringFormat(this.StringFormt);
            // The right-to-left flag is cleared on a copy of the shared format, so equation parts
            // are laid out left to right without changing the shared format.
            format.FormatFlags &= ~StringFormatFlags.DirectionRightToLeft;
            for (int i = 0; i < ltEQField.ChildEQFileds.Count; i++)
            {
                // Text children are drawn with their own font, or the run's font when they have
                // none.
                if (ltEQField.ChildEQFileds[i] is TextEQField)
                {
                    TextEQField textEQField = ltEQField.ChildEQFileds[i] as TextEQField;
                    Font font = textEQField.Font != null ? textEQField.Font : charFormat.Font;
                    float yoffset = 0;
                    // For the DIN Offc font, outside list characters and only when the current
                    // paragraph contains that font, the text drops by 20% of its box height. For
                    // example, a height of 10 moves it down 2.
                    if (!IsListCharacter && charFormat.FontName == "DIN Offc" && currParagraph != null && currParagraph.IsContainDinOffcFont())
                    {
                        yoffset = textEQField.Bounds.Height * 0.2f;
                    }
                    System.Drawing.RectangleF drawBounds = new RectangleF(textEQField.Bounds.X, textEQField.Bounds.Y + yoffset, textEQField.Bounds.Width, textEQField.Bounds.Height);
                    PdfFont pdfFont = null;
                    // A non-empty embed style suffix gives a key of the form FontName_suffix for
                    // looking up private font streams.
                    string fontName = this.GetEmbedFontStyle(charFormat);
                    if (!string.IsNullOrEmpty(fontName))
                    {
                        fontName = charFormat.FontName + "_" + fontName;
                    }
                    // A private font stream is used when either the suffixed key or the plain font
                    // name is present. Otherwise a TrueType font is built from the Font, embedded
                    // when either embed flag is set and embedded in full only when
                    // EmbedCompleteFonts is set.
                    if (this.m_privateFontStream != null)
                    {
                        if (this.m_privateFontStream.ContainsKey(fontName) || this.m_privateFontStream.ContainsKey(charFormat.FontName))
                        {
                            // The private font is chosen by the character format's font name,
                            // while size and style come from the child's font.
                            pdfFont = this.CreatePdfFont(fontName, charFormat.FontName, font.Size, this.GetFontStyle(font.Style));
                        }
                        else
                        {
                            pdfFont = new PdfTrueTypeFont(font, this.EmbedFonts || this.EmbedCompleteFonts, false, this.EmbedCompleteFonts);
                        }
                    }
                    else
                    {
                        pdfFont = new PdfTrueTypeFont(font, this.EmbedFonts || this.EmbedCompleteFonts, false, this.EmbedCompleteFonts);
                    }
                    // Complex script shaping is on when the run or the whole context asks for it.
                    PdfStringFormat pdfFormat = this.PDFGraphics.ConvertFormat(format, charFormat.ComplexScript || EnableComplexScript);
                    PdfBrush textBrush = new PdfSolidBrush(textColor);
                    this.PDFGraphics.DrawString(textEQField.Text, pdfFont, textBrush, drawBounds, pdfFormat, true);
                }
                else if (ltEQField.ChildEQFileds[i] is LineEQField)
                {
                    LineEQField lineEQfield = ltEQField.ChildEQFileds[i] as LineEQField;
                    // Line children, such as fraction bars, are drawn as thin black lines of width
                    // 0.5 whatever the text colour.
                    PdfPen pen = new PdfPen(new PdfColor(Color.Black), 0.5f);
                    PDFGraphics.DrawLine(pen, lineEQfield.Point1, lineEQfield.Point2);
                }
                else if (ltEQField.ChildEQFileds[i] != null)
                {
                    // Other non-null children are dispatched by switch type: radicals and arrays
                    // have their own renderers, and any other group recurses through this method.
                    if (ltEQField.ChildEQFileds[i].SwitchType == LayoutedEQFields.EQSwitchType.RadicalSwitch)
                    {
                        DrawRadicalSwitch(ltEQField.ChildEQFileds[i], charFormat);
                    }
                    else if (ltEQField.ChildEQFileds[i].SwitchType == LayoutedEQFields.EQSwitchType.ArraySwitch)
                    {
                        this.DrawArraySwitch(ltEQField.ChildEQFileds[i], charFormat, ltEQField.ChildEQFileds[i].Alignment);
                    }
                    else
                    {
                        DrawEquationField(ltEQField.ChildEQFileds[i], charFormat);
                    }
                }
            }
        }

        /// <summary>
        /// Draws the array switch.
        /// </summary>
        /// <param name="ltEQField">The lt EQ field.</param>
        /// <param name="charFormat">The char format.</param>
        /// <param name="arraySwitchAlignment">The array switch alignment.</param>
        private void DrawArraySwitch(LayoutedEQFields ltEQField, WCharacterFormat charFormat, StringAlignment arraySwitchAlignment)
        {
            // Draws an array switch's children the same way as DrawEquationField, but aligns text
            // within each child's bounds using the switch's alignment.
            Color textColor = GetTextColor(charFormat);
            GetBrush(textColor);
            StringFormat format = new StringFormat(this.StringFormt);
            // The alignment is applied to a copy of the shared format, so it affects only this
            // array's text.
            format.Alignment = arraySwitchAlignment;
            format.FormatFlags &= ~StringFormatFlags.DirectionRightToLeft;
            for (int i = 0; i < ltEQField.ChildEQFileds.Count; i++)
            {
                if (ltEQField.ChildEQFileds[i] is TextEQField)
                {
                    TextEQField textEQField = ltEQField.ChildEQFileds[i] as TextEQField;
                    Font font = textEQField.Font != null ? textEQField.Font : charFormat.Font;
                    //Contains DINOffc Font
                    float yoffset = 0;
                    // Same DIN Offc downward shift as in DrawEquationField.
                    if (!IsListCharacter && charFormat.FontName == "DIN Offc" && currParagraph != null && currParagraph.IsContainDinOffcFont())
                    {
                        yoffset = textEQField.Bounds.Height * 0.2f;
                    }
                    System.Drawing.RectangleF drawBounds = new RectangleF(textEQField.Bounds.X, textEQField.Bounds.Y + yoffset, textEQField.Bounds.Width, textEQField.Bounds.Height);
                    PdfFont pdfFont = null;
                    string fontName = this.GetEmbedFontStyle(charFormat);
                    if (!string.IsNullOrEmpty(fontName))
                    {
                        fontName = charFormat.FontName + "_" + fontName;
                    }
                    // Font choice follows the same private stream or TrueType rule as in
                    // DrawEquationField.
                    if (this.m_privateFontStream != null)
                    {
                        if (this.m_privateFontStream.ContainsKey(fontName) || this.m_privateFontStream.ContainsKey(charFormat.FontName))
                        {
                            pdfFont = this.CreatePdfFont(fontName, charFormat.FontName, font.Size, this.GetFontStyle(font.Style));
                        }
                        else
                        {
                            pdfFont = new PdfTrueTypeFont(font, this.EmbedFonts || this.EmbedCompleteFonts, false, this.EmbedCompleteFonts);
                        }
                    }
                    else
                    {
                        pdfFont = new PdfTrueTypeFont(font, this.EmbedFonts || this.EmbedCompleteFonts, false, this.EmbedCompleteFonts);
                    }
                    PdfStringFormat pdfFormat = this.PDFGraphics.ConvertFormat(format, charFormat.ComplexScript || EnableComplexScript);
                    PdfBrush textBrush = new PdfSolidBrush(textColor);
                    this.PDFGraphics.DrawString(textEQField.Text, pdfFont, textBrush, drawBounds, pdfFormat, true);
                }
                else if (ltEQField.ChildEQFileds[i] is LineEQField)
                {
                    LineEQField lineEQfield = ltEQField.ChildEQFileds[i] as LineEQField;
                    // Array rules and bars use the same 0.5 black pen as other equation lines.
                    PdfPen pen = new PdfPen(new PdfColor(Color.Black), 0.5f);
                    PDFGraphics.DrawLine(pen, lineEQfield.Point1, lineEQfield.Point2);
                }
                else if (ltEQField.ChildEQFileds[i] != null)
                {
                    // Nested groups are drawn through this method again with the same alignment,
                    // whatever their own switch type.
                    DrawArraySwitch(ltEQField.ChildEQFileds[i], charFormat, arraySwitchAlignment);
                }
            }
        }

        /// <summary>
        /// Gets the font style.
        /// </summary>
        /// <param name="style">The style.</param>
        /// <returns>Pdf font style enumeration value.</returns>
        private PdfFontStyle GetFontStyle(FontStyle style)
        {
            // Builds the PDF style by combining flags: Bold is assigned to the Regular start, and
            // each later style is OR-ed in. For example, Bold | Italic maps to PdfFontStyle.Bold |
            // Italic.
            PdfFontStyle fontStyle = PdfFontStyle.Regular;

            //Check whether the font contains bold style.
            if ((style & FontStyle.Bold) == FontStyle.Bold)
            {
                fontStyle = PdfFontStyle.Bold;
            }
            //Check whether the font contans italic style.
            if ((style & FontStyle.Italic) == FontStyle.Italic)
            {
                fontStyle |= PdfFontStyle.Italic;
            }
            //Check whether the font contains underline style.
            if ((style & FontStyle.Underline) == FontStyle.Underline)
            {
                fontStyle |= PdfFontStyle.Underline;
            }
            //Check whether the font contains strikeout style.
            if ((style & FontStyle.Strikeout) == FontStyle.Strikeout)
            {
                fontStyle |= PdfFontStyle.Strikeout;
            }
            return fontStyle;
        }

        /// <summary>
        /// Draws the radical switch.
        /// </summary>
        /// <param name="ltEQField">The lt EQ field.</param>
        /// <param name="charFormat">The char format.</param>
        private void DrawRadicalSwitch(LayoutedEQFields ltEQField, WCharacterFormat charFormat)
        {
            // Draws a radical by stroking each run of line children as one path, then drawing the
            // text or group child that follows it.
            Color textColor = GetTextColor(charFormat);
            GetBrush(textColor);
            StringFormat format = new StringFormat(this.StringFormt);
            format.FormatFlags &= ~StringFormatFlags.DirectionRightToLeft;
            // The radical sign is gathered in a GDI+ path and drawn through PDFGraphics, with a 0.7
            // pen and round joins, so its strokes meet without notches.
            PdfPen pdfPen = new PdfPen(new PdfColor(Color.Black), 0.7f);
            pdfPen.LineJoin = PdfLineJoin.Round;
            GraphicsPath path = new GraphicsPath();
            for (int i = 0; i < ltEQField.ChildEQFileds.Count; i++)
            {
                // Consecutive line children are added to one GraphicsPath, which joins them into a
                // single figure. The loop stops at the first child that is not a line, or at the
                // end of the list.
                while (i < ltEQField.ChildEQFileds.Count && ltEQField.ChildEQFileds[i] is LineEQField)
                {
                    LineEQField lineEQfield = ltEQField.ChildEQFileds[i] as LineEQField;
                    path.AddLine(lineEQfield.Point1, lineEQfield.Point2);
                    i++;
                }
                // The gathered path is converted to a PdfPath from its points and point types,
                // then reset so the next run of lines starts empty.
                if (path.PointCount > 0)
                {
                    this.PDFGraphics.DrawPath(pdfPen, new PdfPath(path.PathPoints, path.PathTypes));
                    path.Reset();
                }
                // After the inner loop, i may already equal Count, so the bound is checked again
                // before the child is read. The outer loop's increment then moves past the child
                // handled here.
                if (i < ltEQField.ChildEQFileds.Count && ltEQField.ChildEQFileds[i] is TextEQField)
                {
                    TextEQField textEQField = ltEQField.ChildEQFileds[i] as TextEQField;
                    Font font = textEQField.Font != null ? textEQField.Font : charFormat.Font;

                    float yoffset = 0;
                    // Same DIN Offc downward shift as in DrawEquationField.
                    if (!IsListCharacter && charFormat.FontName == "DIN Offc" && currParagraph != null && currParagraph.IsContainDinOffcFont())
                    {
                        yoffset = textEQField.Bounds.Height * 0.2f;
                    }
                    System.Drawing.RectangleF drawBounds = new RectangleF(textEQField.Bounds.X, textEQField.Bounds.Y + yoffset, textEQField.Bounds.Width, textEQField.Bounds.Height);
                    PdfFont pdfFont = null;
                    string fontName = this.GetEmbedFontStyle(charFormat);
                    if (!string.IsNullOrEmpty(fontName))
                    {
                        fontName = charFormat.FontName + "_" + fontName;
                    }
                    // Font choice follows the same private stream or TrueType rule as in
                    // DrawEquationField.
                    if (this.m_privateFontStream != null)
                    {
                        if (this.m_privateFontStream.ContainsKey(fontName) || this.m_privateFontStream.ContainsKey(charFormat.FontName))
                        {
                            pdfFont = this.CreatePdfFont(fontName, charFormat.FontName, font.Size, this.GetFontStyle(font.Style));
                        }
                        else
                        {
                            pdfFont = new PdfTrueTypeFont(font, this.EmbedFonts || this.EmbedCompleteFonts, false, this.EmbedCompleteFonts);
                        }
                    }
                    else
                    {
                        pdfFont = new PdfTrueTypeFont(font, this.EmbedFonts || this.EmbedCompleteFonts, false, this.EmbedCompleteFonts);
                    }
                    PdfStringFormat pdfFormat = this.PDFGraphics.ConvertFormat(format, charFormat.ComplexScript || EnableComplexScript);
                    PdfBrush textBrush = new PdfSolidBrush(textColor);
                    this.PDFGraphics.DrawString(textEQField.Text, pdfFont, textBrush, drawBounds, pdfFormat, true);
                }
                else if (i < ltEQField.ChildEQFileds.Count)
                {
                    // Any other child is handed to DrawEquationField, which draws that child's own
                    // children and dispatches nested radicals and arrays.
                    DrawEquationField(ltEQField.ChildEQFileds[i], charFormat);
                }
            }
        }
        #endregion
    }
}
