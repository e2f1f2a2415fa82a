/*
 * Renders tab leaders, symbol characters and pictures of a laid-out document onto the PDF graphics
 * held by this drawing context. For a tab, UpdateTabLeader builds a fill string by repeating one
 * character until the widget width is reached; the caller then draws that string. DrawSymbol and
 * DrawPicture each set up a transform and a clip for one widget, draw through PDFGraphics, and
 * then undo the transform and clip so that the next widget starts from a clean state. The helpers
 * compute rotation matrices and rotated bounding boxes, apply a grayscale color matrix, and
 * convert System.Drawing images into PdfImage objects that carry the context's quality and
 * font-embedding settings.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Security.Cryptography;

namespace Syncfusion.DocToPdfConverter.Rendering
{
    using Syncfusion.DocIO.DLS;
    using Syncfusion.OfficeChart;
    using Syncfusion.DocIO.DLS.Rendering;
    using Syncfusion.Layouting;
    using System.IO;
    using Syncfusion.Pdf;
    using Syncfusion.Pdf.Graphics;
    using System.Drawing.Imaging;

    internal partial class PDFDrawingContext : DocumentLayouter
    {
        #region Tab leaders

        /// <summary>
        /// Builds the fill text for one tab character. The text is reset to empty first, so a tab
        /// with no listed leader and no underline or strikeout draws nothing. In a TOC paragraph
        /// that has a style, the shared StringFormt instance is used directly instead of the copy
        /// made above. The direction flags set in that branch therefore change StringFormt itself.
        /// </summary>
        private void UpdateTabLeader(WTextRange txtRange, LayoutedWidget ltWidget, ref string text)
        {
            // The layout info of a tab range is read as TabsLayoutInfo, which carries the leader
            // kind chosen during layout.
            TabsLayoutInfo tabInfo = txtRange.m_layoutInfo as TabsLayoutInfo;
            text = string.Empty;
            System.Drawing.StringFormat format = new System.Drawing.StringFormat(StringFormt);
            if (txtRange.CharacterFormat.Bidi)
            {
                format.FormatFlags |= StringFormatFlags.DirectionRightToLeft;
            }
            else
            {
                format.FormatFlags &= ~StringFormatFlags.DirectionRightToLeft;
            }
            if (IsTOC(txtRange) && (txtRange.GetOwnerParagraphValue().ParaStyle != null))
            {
                format = StringFormt;
                if (txtRange.GetOwnerParagraphValue().ParaStyle.CharacterFormat.Bidi)
                {
                    format.FormatFlags |= StringFormatFlags.DirectionRightToLeft;
                }
                else
                {
                    format.FormatFlags &= ~StringFormatFlags.DirectionRightToLeft;
                }

            }
            // An underlined or struck-out tab is first filled with spaces so that the line
            // decoration spans the tab. If the tab also has a leader, the switch below replaces
            // that text, because each leader fill starts again from an empty string.
            if (txtRange.CharacterFormat != null)
            {
                if (txtRange.CharacterFormat.Font.Underline || txtRange.CharacterFormat.Font.Strikeout)
                {
                    FillSpace(txtRange.m_layoutInfo.Font.GetFont(txtRange.Document), ltWidget, format, ref text);
                }
            }


            // Leader kinds not listed here leave the text as it was set above: either empty or
            // spaces.
            switch (tabInfo.CurrTabLeader)
            {
                case TabLeader.Dots:
                    FillDots(txtRange.m_layoutInfo.Font.GetFont(txtRange.Document), ltWidget, txtRange.CharacterFormat, format, ref text);
                    break;
                case TabLeader.Single:
                    FillSingle(txtRange.m_layoutInfo.Font.GetFont(txtRange.Document), ltWidget, txtRange.CharacterFormat, format, ref text);
                    break;
                case TabLeader.Hyphens:
                    FillHyphens(txtRange.m_layoutInfo.Font.GetFont(txtRange.Document), ltWidget, txtRange.CharacterFormat, format, ref text);
                    break;
            }
        }

        /// <summary>
        /// Counts how many whole dot widths fit in the widget. The running width starts at one dot
        /// and a dot is added while that width stays within the bounds. For example, with a dot 3
        /// wide and a widget 10 wide, the running width goes 3, 6, 9, so three dots are added; at
        /// 12 the loop stops. A widget narrower than one dot gets an empty string.
        /// </summary>
        private void FillDots(Font font, LayoutedWidget ltWidget, WCharacterFormat charFormat, System.Drawing.StringFormat format, ref string text)
        {
            text = string.Empty;
            float wCharacter = MeasureString(".", font, format, charFormat, true, false).Width;
            float remindWidth = wCharacter;
            while (remindWidth <= ltWidget.Bounds.Width)
            {
                text = text + ".";
                remindWidth = remindWidth + wCharacter;
            }
        }
        /// <summary>
        /// Same counting as FillDots, using the measured width of an underscore.
        /// </summary>
        private void FillSingle(Font font, LayoutedWidget ltWidget, WCharacterFormat charFormat, System.Drawing.StringFormat format, ref string text)
        {
            text = string.Empty;
            float wCharacter = MeasureString("_", font, format, charFormat, true, false).Width;
            float remindWidth = wCharacter;
            while (remindWidth <= ltWidget.Bounds.Width)
            {
                text = text + "_";
                remindWidth = remindWidth + wCharacter;
            }
        }
        /// <summary>
        /// Same counting as FillDots, using the measured width of a hyphen.
        /// </summary>
        private void FillHyphens(Font font, LayoutedWidget ltWidget, WCharacterFormat charFormat, System.Drawing.StringFormat format, ref string text)
        {
            text = string.Empty;
            float wCharacter = MeasureString("-", font, format, charFormat, true, false).Width;
            float remindWidth = wCharacter;
            while (remindWidth <= ltWidget.Bounds.Width)
            {
                text = text + "-";
                remindWidth = remindWidth + wCharacter;
            }
        }
        /// <summary>
        /// Measures the whole accumulated string on every pass, starting from empty (width 0), and
        /// adds a space while the measured width is still within the bounds. The result is the
        /// first run of spaces whose measured width exceeds the widget width. Unlike the leader
        /// fills, this uses the three-argument MeasureString overload.
        /// </summary>
        private void FillSpace(Font font, LayoutedWidget ltWidget, System.Drawing.StringFormat format, ref string text)
        {
            text = string.Empty;
            while (MeasureString(text, font, format).Width <= ltWidget.Bounds.Width)
            {
                text = text + " ";
            }
        }

        #endregion Tab leaders

        #region Symbols

        internal void DrawSymbol(WSymbol symbol, LayoutedWidget ltWidget)
        {
            // ConvertFromUtf32 turns the code point into a string, so codes above 0xFFFF become a
            // surrogate pair.
            string barcode = char.ConvertFromUtf32((int)symbol.CharacterCode);
            WCharacterFormat format = symbol.CharacterFormat;
            RectangleF bounds = ltWidget.Bounds;

            float width = ltWidget.Bounds.Width;

            RectangleF boundsT = new RectangleF(ltWidget.Bounds.X, ltWidget.Bounds.Y, width, ltWidget.Bounds.Height);

            float scale = format.Scaling;
            // Any scaling other than 100 percent triggers RotateAndScaleTransform below and the
            // matching ResetTransform at the end.
            bool isNeedToRotate = scale != 100 && (scale >= 1 || scale <= 600);

            // Zero-width widgets, and widgets that IsWidgetNeedToClipBasedOnXPosition rejects, are
            // skipped. That call may also narrow width through ref. The transform is reset before
            // returning so that later drawing is not affected.
            if (width == 0 || IsWidgetNeedToClipBasedOnXPosition(ltWidget, ref width, bounds))
            {
                ResetTransform();
                return;
            }

            // When clipping is needed, the drawing area becomes the clip on top of
            // ClipBoundsContainer. A zero-width clip means nothing is visible, so the method
            // returns.
            bool clipText = IsNeedToClip(boundsT);
            if (clipText)
            {
                boundsT = ClipBoundsContainer.Peek();
                if (boundsT.Width == 0)
                {
                    ResetTransform();
                    return;
                }
            }

            // The scale transform updates bounds and boundsT through ref, so the clip and draw
            // rectangles that follow are expressed in the scaled space.
            if (ltWidget.Bounds.Width > 0)
            {
                if (isNeedToRotate)
                    RotateAndScaleTransform(ref bounds, ref boundsT, scale, PointF.Empty, 0);
            }

            // The clip is set after the transform, so it is interpreted under the scaling.
            if (clipText)
                PDFGraphics.SetClip(boundsT, CombineMode.Replace);

            StringFormat strFormat = new StringFormat(StringFormt);

            if (format.Bidi)
                strFormat.FormatFlags |= StringFormatFlags.DirectionRightToLeft;
            else
                strFormat.FormatFlags &= ~StringFormatFlags.DirectionRightToLeft;

            Font localFont = symbol.m_layoutInfo.Font.GetFont(symbol.Document);
            // Sub- and superscript symbols get a font from the document's font settings at the
            // reduced size that GetSubSuperScriptFontSize returns; other symbols keep the layout
            // font.
            Font font = (format != null && format.SubSuperScript != SubSuperScript.None) ?
                format.Document.FontSettings.GetFont(localFont.Name, GetSubSuperScriptFontSize(localFont), localFont.Style) :
                localFont;
            // A private font registered under the symbol's font name replaces the system font,
            // keeping the same name, size and style.
            if (m_privateFontStream != null && m_privateFontStream.ContainsKey(symbol.FontName))
                font = GetPrivateFont(font.Name, font.Size, font.Style);

            float shiftPosition = 0;
            // For DIN Offc text outside list characters, in a paragraph where IsContainDinOffcFont
            // is true, the glyph is moved down by 20 percent of the height. For example, a height
            // of 15 gives a shift of 3. Only the direct DrawString path uses this shifted
            // rectangle; the character-spacing path draws at the unshifted bounds.
            if (!IsListCharacter && format.FontName == "DIN Offc" && this.currParagraph != null && currParagraph.IsContainDinOffcFont())
            {
                shiftPosition = bounds.Height * 0.2f;
            }
            RectangleF textRangeBounds = new RectangleF(bounds.X, bounds.Y + shiftPosition, bounds.Width, bounds.Height);
            ////Drawing string based on CharacterSpacing.
            if (format.CharacterSpacing != 0)
            {
                DrawStringBasedOnCharSpacing(font, GetBrush(GetTextColor(symbol.CharacterFormat)), bounds, barcode, strFormat, format);
            }
            else
            {
                PdfFont pdfFont = null;
                // The lookup key for an embedded styled font is the symbol font name, an
                // underscore and the style string. When the style string is empty, the key stays
                // empty and only the plain font name can match below.
                string fontStyle = GetEmbedFontStyle(format);
                if (!string.IsNullOrEmpty(fontStyle))
                    fontStyle = symbol.FontName + "_" + fontStyle;
                // If either the styled key or the plain font name is in the private font stream,
                // CreatePdfFont builds the font from it. Otherwise a PdfTrueTypeFont is made from
                // the system font, with embedding driven by EmbedFonts and EmbedCompleteFonts.
                if (m_privateFontStream != null
                    && (m_privateFontStream.ContainsKey(fontStyle) || m_privateFontStream.ContainsKey(symbol.FontName))
                )
                {
                    pdfFont = CreatePdfFont(fontStyle, symbol.FontName, font.Size, GetFontStyle(font.Style));
                }
                else
                    pdfFont = new PdfTrueTypeFont(font, EmbedFonts || EmbedCompleteFonts, false, EmbedCompleteFonts);

                // Complex-script shaping is turned on when the character format marks complex
                // script or when EnableComplexScript is set for the whole conversion.
                PdfStringFormat pdfStrFmt = PDFGraphics.ConvertFormat(strFormat, symbol.CharacterFormat.ComplexScript || EnableComplexScript);
                PdfBrush pdfBrs = new PdfSolidBrush(GetTextColor(symbol.CharacterFormat));
                PDFGraphics.DrawString(barcode, pdfFont, pdfBrs, textRangeBounds, pdfStrFmt, true);
            }

            // The clip and the scale transform are undone after drawing so that the next widget
            // starts without them.
            if (clipText)
                PDFGraphics.ResetClip();
            if (isNeedToRotate)
                ResetTransform();
        }

        #endregion Symbols

        #region Pictures

        /// <summary>
        /// Draws one picture widget in this order: decode the image, widen the bounds for a border,
        /// apply vertical-text transforms, compute the inline clip offset, clip, crop, rotate,
        /// apply grayscale, draw the image and border, add the hyperlink, then reset the transform.
        /// ResetClip at the end also runs when the picture is null.
        /// </summary>
        internal void DrawPicture(WPicture picture, LayoutedWidget ltwidget)
        {

            if (picture != null)
            {

                // An image that cannot be decoded ends the call before any transform or clip is
                // changed.
                Image image = picture.GetImage(picture.ImageBytes, false);
                if (image == null)
                    return;

                SizeF imgSize = MeasureImage(picture);
                RectangleF bounds = ltwidget.Bounds;
                if (float.IsNaN(bounds.X))
                    bounds.X = 0;

                // Starts from the identity transform so that the vertical-text and rotation
                // transforms below are not stacked on earlier ones.
                ResetTransform();

                // Floating non-shape pictures in front of or behind text grow their bounds by the
                // line width on every side. For example, bounds at (10,10) of size 100x50 with a
                // line width of 2 become (8,8) of size 104x54. The image itself is later drawn at
                // bounds plus the line width, which is back at (10,10).
                if (!picture.IsShape && (picture.TextWrappingStyle == TextWrappingStyle.InFrontOfText || picture.TextWrappingStyle == TextWrappingStyle.Behind))
                {
                    float lineWidth = GetLineWidth(picture);
                    if (lineWidth > 0)
                        bounds = new RectangleF(bounds.X - lineWidth, bounds.Y - lineWidth,
                            bounds.Width + lineWidth * 2, bounds.Height + lineWidth * 2);

                }

                // For vertical text, the canvas is translated and rotated according to the owner
                // of the paragraph: a table cell, a text box or a shape.
                if (ltwidget.Widget.LayoutInfo.IsVerticalText)
                {
                    WParagraph paragraph = (ltwidget.Widget as WPicture).GetOwnerParagraphValue();
                    object owner = paragraph.GetOwnerEntity();

                    if (paragraph.IsInCell)
                    {
                        WTableCell cell = paragraph.GetOwnerEntity() as WTableCell;

                        LayoutedWidget tc = GetOwnerCellLayoutedWidget(ltwidget);
                        if (tc != null)
                        {
                            // Uses the bounds of the cell widget's owner. Bottom-to-top text
                            // translates and then rotates by 90 degrees; any other direction uses
                            // the mirrored offsets and rotates by 270 degrees.
                            RectangleF rect = tc.Owner.Bounds;
                            if (cell.CellFormat.TextDirection == TextDirection.VerticalBottomToTop)
                            {
                                PDFGraphics.TranslateTransform(rect.X + rect.Y + rect.Width, rect.Y - rect.X);
                                PDFGraphics.RotateTransform(90);
                            }
                            else
                            {
                                PDFGraphics.TranslateTransform(rect.X - rect.Y, rect.X + rect.Y + rect.Height);
                                PDFGraphics.RotateTransform(270);
                            }
                        }
                    }
                    else if (owner is WTextBox)
                    {
                        WTextBox textbox = owner as WTextBox;
                        float left = textbox.TextLayoutingBounds.Left;
                        float top = textbox.TextLayoutingBounds.Top;
                        float margin = (float)textbox.TextBoxFormat.InternalMargin.Left;
                        // The shift combines the picture's vertical distance from the text-area
                        // top, its horizontal distance from the text-area left, and the left
                        // margin. For example, with top 100, bounds Y 120, bounds X 60, left 50
                        // and margin 7, the shift is -20 + 10 + 7 = -3.
                        float shift = (top - (bounds.Y) + (bounds.X - left)) + margin;


                        if (textbox.TextBoxFormat.TextDirection == TextDirection.VerticalBottomToTop)
                        {
                            // Bottom-to-top text boxes subtract the space given by the vertical
                            // alignment and content height from the X translation, then rotate by
                            // 90 degrees.
                            float contentHeight = GetLayoutedTextBoxContentHeight(ltwidget);
                            float space = GetWidthToShiftVerticalText(textbox.TextBoxFormat.TextVerticalAlignment, contentHeight, textbox.TextLayoutingBounds.Height);

                            PDFGraphics.TranslateTransform(textbox.TextLayoutingBounds.X + textbox.TextLayoutingBounds.Y + textbox.TextLayoutingBounds.Height - space, (textbox.TextLayoutingBounds.Y - textbox.TextLayoutingBounds.X));
                            PDFGraphics.RotateTransform(90);
                        }
                        else
                        {
                            PDFGraphics.TranslateTransform(bounds.Y - top, shift);
                        }
                    }
                    else if (owner is Shape)
                    {
                        Shape shape = owner as Shape;

                        float left = shape.TextLayoutingBounds.Left;
                        float top = shape.TextLayoutingBounds.Top;
                        float margin = (float)shape.TextFrame.InternalMargin.Left;
                        float shift = (top - (bounds.Y) + (bounds.X - left)) + margin;

                        if (shape.TextFrame.TextDirection == TextDirection.VerticalBottomToTop || shape.TextFrame.TextDirection == TextDirection.VerticalTopToBottom)
                        {
                            // Both vertical directions in a shape use the same translation and no
                            // rotation here. For example, left 50, cell height 200, bounds Y 80,
                            // width 40 and margin 7 give a dynamic shift of 123.
                            float cellHeight = GetCellHeightForVerticalText(picture);
                            float dynamicShift = (left + cellHeight) - bounds.Y - bounds.Width - margin;
                            PDFGraphics.TranslateTransform(dynamicShift, shift);
                        }
                        else
                        {
                            PDFGraphics.TranslateTransform(bounds.Y - top, shift);
                        }
                    }
                }
                /**
                 * Specifies that a paragraph mark is to be added to the paragraph containing the image before the specified shape is placed. 
                 * This ensures that the exact position of the shape can be maintained. since the clipping index is previous paragraph, need to move the shape little up
                 */
                float topPosition = 0;
                WParagraph ownerPara = picture.GetOwnerParagraphValue();
                // The offset applies only to inline pictures outside tables. It is twice
                // GetClipTopPosition, plus the descent of the paragraph mark's font when that
                // result is positive.
                if (picture.TextWrappingStyle == TextWrappingStyle.Inline && ownerPara != null && !ownerPara.IsInCell)
                {
                    topPosition = GetClipTopPosition(bounds, true) * 2;
                    if (topPosition > 0)
                        topPosition += (float)FontMetric.Descent(picture.GetOwnerParagraphValue().BreakCharacterFormat.Font);
                }

                // The width may be narrowed by IsWidgetNeedToClipBasedOnXPosition and is then
                // passed to GetClipBounds.
                float width = bounds.Width;

                if (width == 0 || IsWidgetNeedToClipBasedOnXPosition(ltwidget, ref width, bounds))
                {
                    ResetTransform();
                    return;
                }

                // Clipping is skipped for a picture whose paragraph is in a table cell inside a
                // text box, when the picture is inline or is laid out in the cell under Word 2013
                // compatibility.
                if (!(((picture.LayoutInCell && picture.Document.Settings.CompatibilityMode == CompatibilityMode.Word2013) || picture.TextWrappingStyle == TextWrappingStyle.Inline) && ownerPara.IsInCell && IsTableInTextBox(ownerPara.GetOwnerEntity())))
                {
                    RectangleF clipBounds = GetClipBounds(bounds, width, topPosition);
                    bool isClipped = false;

                    // When a clip is needed, a positive top offset adjusts the computed bounds
                    // through UpdateClipBounds; otherwise the container's top clip is used. With
                    // no clip needed but a positive offset, the computed bounds are still used as
                    // the clip.
                    if (IsNeedToClip(clipBounds))
                    {
                        if (topPosition > 0)
                            clipBounds = UpdateClipBounds(clipBounds, false);
                        else
                            clipBounds = ClipBoundsContainer.Peek();
                        SetClip(clipBounds);
                        isClipped = true;
                    }
                    else if (topPosition > 0)
                    {
                        SetClip(clipBounds);
                        isClipped = true;
                    }

                    // A zero-width effective clip means nothing is visible. The transform and clip
                    // are reset before returning so that later drawing is not affected.
                    if (isClipped)
                    {
                        RectangleF clip = PDFGraphics.ClipBounds;
                        if (clip.Width == 0)
                        {
                            PDFGraphics.ResetTransform();
                            ResetClip();
                            return;
                        }
                    }
                }
                // Crop the image
                if (picture.FillRectangle.LeftOffset != 0
                    || picture.FillRectangle.RightOffset != 0
                    || picture.FillRectangle.TopOffset != 0
                    || picture.FillRectangle.BottomOffset != 0)
                {
                    //Crop the image when it is bitmap image
                    if (image is Bitmap)
                    {
                        // The bitmap is cloned over the CropPosition rectangle, saved in its
                        // original raw format, and reloaded from a separate MemoryStream that is
                        // left open. Image.FromStream needs its stream for the lifetime of the
                        // image, while the clone and the first stream are disposed here.
                        RectangleF crop = CropPosition(picture);
                        using (Bitmap bm = (image as Bitmap).Clone(crop, image.PixelFormat))
                        {
                            using (MemoryStream stream = new MemoryStream())
                            {
                                bm.Save(stream, image.RawFormat);
                                stream.Position = 0;
                                image = Image.FromStream(new MemoryStream(stream.ToArray()));
                            }
                        }
                        // Negative offsets mean the image extends past its frame; CropImageBounds
                        // then adjusts the bounds and the size.
                        if (picture.FillRectangle.LeftOffset < 0 || picture.FillRectangle.RightOffset < 0 || picture.FillRectangle.TopOffset < 0 || picture.FillRectangle.BottomOffset < 0)
                            CropImageBounds(picture, ref bounds, ref imgSize);

                    }
                    //Draw the image in clipped area when the image is emf
                    else
                    {
                        // Non-bitmap images are not cut. Instead the drawing is clipped to the
                        // frame, and the image is enlarged and moved so that only the kept part
                        // shows.
                        PDFGraphics.SetClip(bounds, CombineMode.Replace);
                        //Detect the crop rectangle
                        TileRectangle tileRect = picture.FillRectangle;
                        // Worked example: height 100, top offset 10 and bottom offset 20 give a
                        // kept height of 70. The zoom is 10000 / 70, about 142.86, so the scaled
                        // height is about 142.86. The Y position then moves by (10 / 30) * (100 -
                        // 142.86), about -14.29, which is 10 percent of the scaled height.
                        float cropImgHeight = (imgSize.Height - (imgSize.Height * (tileRect.TopOffset + tileRect.BottomOffset) / 100));
                        float cropImgWidth = (imgSize.Width - (imgSize.Width * (tileRect.LeftOffset + tileRect.RightOffset) / 100));
                        //Calculate the zoom percentage to equalize the length of the triangle to original image length's
                        float zoomPercentageY = ((imgSize.Height * 100) / cropImgHeight);
                        float zoomPercentageX = ((imgSize.Width * 100) / (cropImgWidth));
                        float scaledWidth = (imgSize.Width * zoomPercentageX / 100);
                        float scaledHeight = (imgSize.Height * zoomPercentageY / 100);
                        //calculate the new X Position
                        float newX = bounds.X;
                        float newY = bounds.Y;
                        // With both side offsets, X moves by the left share of the growth. With
                        // only a left offset, X moves left by that percentage of the scaled width.
                        // With only a right offset, X stays where it is.
                        if (tileRect.LeftOffset != 0 && tileRect.RightOffset != 0)
                        {
                            float xper = tileRect.LeftOffset / (tileRect.LeftOffset + tileRect.RightOffset);
                            newX += ((float.IsNaN(xper) || float.IsInfinity(xper)) ? 0 : xper) * (imgSize.Width - scaledWidth);
                        }
                        else if (tileRect.LeftOffset != 0)
                            newX -= tileRect.LeftOffset * scaledWidth / 100;

                        if (tileRect.TopOffset != 0 && tileRect.BottomOffset != 0)
                        {
                            float yper = tileRect.TopOffset / (tileRect.TopOffset + tileRect.BottomOffset);
                            newY += (float.IsNaN(yper) || float.IsInfinity(yper) ? 0 : yper) * (imgSize.Height - scaledHeight);
                        }
                        else if (tileRect.TopOffset != 0)
                            newY -= tileRect.TopOffset * scaledHeight / 100;

                        // These guards keep the old values when the arithmetic fails. For example,
                        // top and bottom offsets that sum to 100 give a kept height of 0 and an
                        // infinite zoom, so the size stays unchanged.
                        if (!float.IsNaN(newX) && !float.IsInfinity(newX))
                            bounds.X = newX;
                        if (!float.IsNaN(newY) && !float.IsInfinity(newY))
                            bounds.Y = newY;
                        if (!float.IsNaN(scaledWidth) && !float.IsInfinity(scaledWidth))
                            imgSize.Width = scaledWidth;
                        if (!float.IsNaN(scaledHeight) && !float.IsInfinity(scaledHeight))
                            imgSize.Height = scaledHeight;
                    }
                }

                float picRotation = picture.Rotation;
                // Rotation is applied only to pictures that are not vertical text and are not in
                // front of or behind text. The new bounds have the picture's size and are placed
                // so that the rotated bounding box starts at the original position. For example, a
                // 100x50 picture rotated 90 degrees at (200,300) gets bounds (175,325); rotating
                // about their center (225,350) covers x 200 to 250 and y 300 to 400.
                if (picRotation != 0 && !ltwidget.Widget.LayoutInfo.IsVerticalText &&
                    picture.TextWrappingStyle != TextWrappingStyle.InFrontOfText &&
                    picture.TextWrappingStyle != TextWrappingStyle.Behind)
                {
                    //Bounding box coordinates for transformed image
                    RectangleF boundingBox = GetBoundingBoxCoordinates(new RectangleF(0, 0, picture.Width, picture.Height), picRotation);
                    //Calculate the actual location of the bounding box based on original image location.
                    bounds = new RectangleF(bounds.X - boundingBox.X, bounds.Y - boundingBox.Y, picture.Width, picture.Height);

                    PDFGraphics.Transform = GetTransformMatrix(bounds, picRotation);
                }

                //create color matrix for BlipTransparency, to obtain Grayscale image in PDF.
                ImageAttributes attributesGray = null;
                // Grayscale applies only to Bitmap images marked with GrayScale blip transparency.
                // CreateColorMatrix(0, 1, 0) means no brightness shift, unchanged contrast and
                // zero saturation.
                if (image is Bitmap && (picture.FillFormat.BlipFormat.BlipTransparency == BlipTransparency.GrayScale))
                {
                    System.Drawing.Imaging.ColorMatrix colorMatrixGray = CreateColorMatrix(0.0f, 1, 0.0f);
                    attributesGray = new ImageAttributes();
                    attributesGray.SetColorMatrix(colorMatrixGray, ColorMatrixFlag.Default, ColorAdjustType.Bitmap);
                }
                // Shapes go to DrawInlinePictureShape and skip the grayscale, tagging and border
                // steps below.
                if (picture.IsShape)
                    DrawInlinePictureShape(picture, bounds, imgSize, image);
                else
                {
                    float lineWidth = GetLineWidth(picture);
                    //Create bitmap objects for drawing image, to obtain Grayscale image in PDF.
                    if (attributesGray != null)
                        image = UpdateColoring(image, attributesGray);
                    PdfImage pdfImage = GetPdfImage(image);

                    // With AutoTag, the image carries a Figure structure element with the
                    // picture's alternative text and title for tagged PDF output.
                    if (AutoTag)
                    {
                        PdfStructureElement structElem = new PdfStructureElement(PdfTagType.Figure);
                        structElem.AlternateText = picture.AlternativeText;
                        structElem.Title = picture.Title;
                        pdfImage.PdfTag = structElem;
                    }
                    // The image is offset by the line width so that it sits inside the border. The
                    // border rectangle is inset by half the pen width, so the stroke's outer edge
                    // meets the widened bounds. For example, with a width of 104 and a line of 2,
                    // the stroke's centerline runs from X+1 over a width of 102.
                    PDFGraphics.DrawImage(pdfImage, new RectangleF(bounds.X + lineWidth, bounds.Y + lineWidth, imgSize.Width, imgSize.Height));
                    if (lineWidth > 0)
                    {
                        PdfPen pen = CreatePen(picture.PictureShape);
                        pen.Width = lineWidth;
                        PDFGraphics.DrawRectangle(pen, bounds.X + lineWidth / 2, bounds.Y + lineWidth / 2, bounds.Width - lineWidth, bounds.Height - lineWidth);
                    }
                }

                // Draw Hyperlink line
                if (currHyperlink != null)
                {
                    // For multi line pictures adding hyperlink.
                    AddHyperLink(currHyperlink, ltwidget.Bounds);
                    // The current hyperlink stays active across the pictures that follow until the
                    // field end mark of its field is reached.
                    if (picture.NextSibling is WFieldMark && (picture.NextSibling as WFieldMark).Type == FieldMarkType.FieldEnd)
                        currHyperlink = null;
                }
                ResetTransform();

            }
            // The clip is reset even when the picture is null.
            ResetClip();
        }

        /// <summary>
        /// Builds a 5x5 color matrix whose first three rows mix the channels using luminance
        /// weights. At saturation 0, every output channel gets the same weighted sum, which gives
        /// gray. Contrast scales the rows, the translate (1 - contrast) / 2 keeps the midpoint
        /// fixed, and brightness is added in the translation row. With (0, 1, 0), each of R, G and
        /// B becomes 0.3086R + 0.6094G + 0.082B, and alpha is unchanged.
        /// </summary>
        private ColorMatrix CreateColorMatrix(float brightnessValueAsParcentage, float contrastValueAsParcentage, float saturationValueAsParcentage)
        {
            //Adjust Brightness 
            float brightnessValue = brightnessValueAsParcentage;
            //Adjust Contrast 
            float contrastValue = contrastValueAsParcentage;
            //Adjust Color saturation 
            float colorSaturation = saturationValueAsParcentage;
            //Alter this value to adjust the defined saturation. The value > 0 <= 1.
            float saturationPercentage = colorSaturation;
            float saturationPercentageRed = 0.3086f;
            float saturationPercentageGreen = 0.6094f;
            float saturationPercentageBlue = 0.082f;
            float translate = (1.0f - contrastValue) / 2.0f;
            float deltaRedR = (1.0f - saturationPercentage) * saturationPercentageRed;
            float deltaGreenR = (1.0f - saturationPercentage) * saturationPercentageGreen;
            float deltaBlueR = (1.0f - saturationPercentage) * saturationPercentageBlue;
            float[][] grayscaleMatrix = {
			new float[] {contrastValue*(deltaRedR + saturationPercentage),contrastValue*deltaRedR,contrastValue*deltaRedR,0.0f,0.0f},
			new float[] {contrastValue*deltaGreenR,contrastValue*(deltaGreenR + saturationPercentage),contrastValue*deltaGreenR,0.0f,0.0f},
			new float[] {contrastValue*deltaBlueR,contrastValue*deltaBlueR,contrastValue*(deltaBlueR + saturationPercentage),0.0f,0.0f},
			new float[] {0.0f,0.0f,0.0f,1.0f,0.0f},
			new float[] {translate+brightnessValue,translate+brightnessValue,translate+brightnessValue,0.0f,1.0f},

			};
            return new System.Drawing.Imaging.ColorMatrix(grayscaleMatrix);
        }
        /// <summary>
        /// Redraws the image at the same pixel size onto a white-filled bitmap using the given
        /// attributes, so transparent areas become white. The source image is not disposed, and the
        /// returned bitmap belongs to the caller.
        /// </summary>
        private Bitmap UpdateColoring(Image original, ImageAttributes attributes)
        {
            Bitmap bmp = new Bitmap(original.Width, original.Height);
            Graphics gp = Graphics.FromImage(bmp);
            gp.FillRectangle(Brushes.White, 0, 0, original.Width, original.Height);
            gp.DrawImage(original, new Rectangle(0, 0, original.Width, original.Height), 0, 0, original.Width, original.Height, GraphicsUnit.Pixel, attributes);
            gp.Dispose();
            return bmp;
        }
        /// <summary>
        /// Input that is not a cell returns false. Otherwise the method climbs outward while the
        /// owner of the table is itself a cell, then checks whether the owner of the first
        /// container that is not a cell is a text box.
        /// </summary>
        private bool IsTableInTextBox(Entity entity)
        {
            if (!(entity is WTableCell))
                return false;
            while (entity is WTableCell)
                entity = (entity as WTableCell).OwnerRow.OwnerTable.Owner;
            return entity.Owner is WTextBox;
        }
        /// <summary>
        /// Method to get the bounding box coordinates for a given rectangle, having the specified rotation angle.
        /// Bounded rectangle is the one enclosing all the four corner points of a rotated rectangle.
        /// </summary>
        /// <param name="bounds">The dimension of the rectangle containing image</param>
        /// <param name="angle">The angle of rotation of the image</param>
        /// <returns>The bounded rectangle enclosing all four coordinate points of the rotated image</returns>
        public RectangleF GetBoundingBoxCoordinates(RectangleF bounds, float angle)
        {
            GraphicsPath path = new GraphicsPath();
            // The rectangle's coordinates are truncated to integers before the path is rotated
            // about the rectangle's center.
            path.AddRectangle(new Rectangle((int)bounds.X, (int)bounds.Y, (int)bounds.Size.Width, (int)bounds.Size.Height));
            path.Transform(GetTransformMatrix(bounds, angle));
            PointF[] point = path.PathPoints;
            RectangleF boundingBox = CalculateBoundingBox(point);
            path.Dispose();
            return boundingBox;
        }
        // Calculates and returns the Bounding Box size for a transformed rotated image
        private RectangleF CalculateBoundingBox(PointF[] imageCoordinates)
        {
            // Take minimum and maximum X-coordinate/Y-coordinate to form a bounding box
            float xBegin = imageCoordinates[0].X;
            // Only the first four path points are read; these are the corners of the single
            // rectangle added to the path.
            for (int i = 0; i < 4; i++)
            {
                if (imageCoordinates[i].X < xBegin)
                    xBegin = imageCoordinates[i].X;
            }
            // Starting the maximum from corner 3 instead of corner 0 gives the same result,
            // because every corner is compared.
            float xEnd = imageCoordinates[3].X;
            for (int i = 0; i < 4; i++)
            {
                if (imageCoordinates[i].X > xEnd)
                    xEnd = imageCoordinates[i].X;
            }
            float yBegin = imageCoordinates[0].Y;
            for (int i = 0; i < 4; i++)
            {
                if (imageCoordinates[i].Y < yBegin)
                    yBegin = imageCoordinates[i].Y;
            }
            float yEnd = imageCoordinates[3].Y;
            for (int i = 0; i < 4; i++)
            {
                if (imageCoordinates[i].Y > yEnd)
                    yEnd = imageCoordinates[i].Y;
            }
            return new RectangleF(xBegin, yBegin, xEnd - xBegin, yEnd - yBegin);
        }

        /// <summary>
        /// Rotates by the angle in degrees about the center of the bounds. For example, bounds
        /// (0,0,100,50) rotate about (50,25).
        /// </summary>
        internal Matrix GetTransformMatrix(RectangleF bounds, float angle)
        {
            Matrix matrix = new Matrix();
            PointF points = new PointF(bounds.X + bounds.Width / 2, bounds.Y + bounds.Height / 2);
            matrix.RotateAt((float)angle, points, MatrixOrder.Append);
            return matrix;
        }
        private Matrix GetMatrixValuesFromSkia(Matrix matrix)
        {
            Matrix actualMatrix = new Matrix();
            actualMatrix.Elements[0] = matrix.Elements[0];
            actualMatrix.Elements[1] = matrix.Elements[3];
            actualMatrix.Elements[2] = matrix.Elements[1];
            actualMatrix.Elements[3] = matrix.Elements[4];
            actualMatrix.Elements[4] = matrix.Elements[2];
            actualMatrix.Elements[5] = matrix.Elements[5];
            return actualMatrix;
        }
        /// <summary>
        /// Converts the image to PDF image.
        /// </summary>
        /// <param name="image">The image.</param>
        /// <returns></returns>
        private PdfImage GetPdfImage(Image image)
        {
            // Bitmaps receive the context's ImageQuality and metafiles receive EmbedCompleteFonts;
            // any other PdfImage type is returned unchanged.
            PdfImage pdfImage = PdfImage.FromImage(image);
            if (pdfImage is PdfBitmap)
                (pdfImage as PdfBitmap).Quality = ImageQuality;
            else if (pdfImage is PdfMetafile)
            {
                PdfMetafile metafile = pdfImage as PdfMetafile;
                metafile.IsEmbedCompleteFonts = EmbedCompleteFonts;
            }

            return pdfImage;
        }
        /// <summary>
        /// Same settings as the Image overload, for an image read from a stream.
        /// </summary>
        private PdfImage GetPdfImage(MemoryStream stream)
        {
            PdfImage pdfImage = PdfImage.FromStream(stream);
            if (pdfImage is PdfBitmap)
                (pdfImage as PdfBitmap).Quality = ImageQuality;
            else if (pdfImage is PdfMetafile)
            {
                PdfMetafile metafile = pdfImage as PdfMetafile;
                metafile.IsEmbedCompleteFonts = EmbedCompleteFonts;
            }

            return pdfImage;
        }

        #endregion Pictures
    }
}
