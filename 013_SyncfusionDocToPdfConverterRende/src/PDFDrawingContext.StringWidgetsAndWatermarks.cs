namespace Syncfusion.DocToPdfConverter.Rendering
{
    #region NameSpaces
    using Syncfusion.DocIO;
    using Syncfusion.DocIO.DLS;
    using Syncfusion.Layouting;
    using System;
    using Syncfusion.DocIO.DLS.Rendering;
    using System.IO;
    using Syncfusion.Pdf.Graphics;
    using System.Drawing;
    using System.Drawing.Text;
    using Color = System.Drawing.Color;
    using Rectangle = System.Drawing.Rectangle;
    using Image = System.Drawing.Image;
    using ImageFormat = System.Drawing.Imaging.ImageFormat;
    #endregion

    /// <summary>
    /// Specifies the PDF drawing context.
    /// </summary> 
    internal partial class PDFDrawingContext : DocumentLayouter
    {
        #region Drawing
        /// <summary>
        /// Draws table cell.
        /// </summary>
        /// <param name="cell">The cell.</param>
        /// <param name="ltWidget">The widget.</param>
        private void Draw(WTableCell cell, LayoutedWidget ltWidget)
        {
            // A revision bar is drawn only for a cell with a formatting change, and only when
            // revision bars are shown.
            if (cell.CellFormat.IsFormattingChange && cell.Document.RevisionOptions.ShowRevisionBars)
            {
                // The bar's x position comes from the left margin of the owning section, so the
                // bar sits in that section's margin. The cast assumes the owner is a WSection.
                WSection section = cell.GetOwnerSection(cell) as WSection;
                float revisionMarkPosition = section.PageSetup.Margins.Left;
                //Divides the current left margin by 2, because we have place the vertical line in the middle of left margin region.
                PointF revisionBarLargeLineStart = new PointF(revisionMarkPosition / 2, ltWidget.Bounds.Y);
                // The bar spans the whole laid-out height of the cell. Example: a cell at Y 100
                // with height 20, under a 72 pt left margin, gives a line from (36,100) to
                // (36,120).
                PointF revisionBarLargeLineEnd = new PointF(revisionMarkPosition / 2, ltWidget.Bounds.Y + ltWidget.Bounds.Height);
                this.DrawRevisionMark(revisionBarLargeLineStart, revisionBarLargeLineEnd, cell.Document.RevisionOptions.RevisionMarkColor, cell.Document.RevisionOptions.RevisionMarkWidth);
            }
            // The cell is drawn after its revision bar.
            DrawTableCell(cell, ltWidget);
        }

        /// <summary>
        /// Draws table row.
        /// </summary>
        /// <param name="row">The row.</param>
        /// <param name="ltWidget">The widget.</param>
        private void Draw(WTableRow row, LayoutedWidget ltWidget)
        {            
            // Inserted rows and rows with changed formatting always qualify for a bar. Deleted
            // rows qualify only when deleted text is shown.
            if (row.IsInsertRevision || row.RowFormat.IsChangedFormat || (row.IsDeleteRevision && row.Document.RevisionOptions.ShowDeletedText))
            {
                if (row.Document.RevisionOptions.ShowRevisionBars)
                {
                    WSection section = row.GetOwnerSection(row) as WSection;
                    float revisionMarkPosition = section.PageSetup.Margins.Left;
                    //Divides the current left margin by 2, because we have place the vertical line in the middle of left margin region.
                    PointF revisionBarLargeLineStart = new PointF(revisionMarkPosition / 2, ltWidget.Bounds.Y);
                    // The bar spans the full height of the row, at half the section's left margin.
                    PointF revisionBarLargeLineEnd = new PointF(revisionMarkPosition / 2, ltWidget.Bounds.Y + ltWidget.Bounds.Height);
                    this.DrawRevisionMark(revisionBarLargeLineStart, revisionBarLargeLineEnd, row.Document.RevisionOptions.RevisionMarkColor, row.Document.RevisionOptions.RevisionMarkWidth);
                }
            }
            // The row is drawn whether or not a bar was drawn.
            DrawTableRow(row, ltWidget);
        }
        /// <summary>
        /// Draws the specified text box.
        /// </summary>
        /// <param name="textBox">The text box.</param>
        /// <param name="ltWidget">The widget.</param>
        internal void Draw(WTextBox textBox, LayoutedWidget ltWidget)
        {
            RectangleF bounds = ltWidget.Bounds;
            // The top and bottom internal margins are taken off before clipping, so the text is
            // clipped to the inner area of the box and not its outer frame.
            bounds.Y += textBox.TextBoxFormat.InternalMargin.Top;
            bounds.Height -= textBox.TextBoxFormat.InternalMargin.Top + textBox.TextBoxFormat.InternalMargin.Bottom;
            // Only the two horizontal directions keep their bounds; every other text direction is
            // laid out rotated, so the clip rectangle swaps its sides.
            if (textBox.TextBoxFormat.TextDirection != TextDirection.Horizontal && textBox.TextBoxFormat.TextDirection != TextDirection.HorizontalFarEast)
            {
                RectangleF newBounds = bounds;
                newBounds.Width += newBounds.Height;
                // Swaps Width and Height without a temporary: for vertical text the clip area is
                // turned on its side. Example: 100 by 40 gives Width 140, then Height 100, then
                // Width 40.
                newBounds.Height = newBounds.Width - newBounds.Height;
                newBounds.Width -= newBounds.Height;
                bounds = newBounds;
            }
            // The clip bounds are pushed before DrawTextBox, so the content of the text box is
            // drawn inside them.
            bounds = this.UpdateClipBounds(bounds, false);
            this.ClipBoundsContainer.Push(bounds);
            DrawTextBox(textBox, ltWidget);
        }

        /// <summary>
        /// Draws the text form field.
        /// </summary>
        /// <param name="textFormField">The textFormField.</param>
        /// <param name="ltWidget">The widget.</param>
        internal void Draw(WTextFormField textFormField, LayoutedWidget ltWidget)
        {
        }


        /// <summary>
        /// Draws the leaf empty widget.
        /// </summary>
        /// <param name="leafEmtyWidget">The leaf emty widget.</param>
        /// <param name="layoutedWidget">The layouted widget.</param>
        internal void Draw(LeafEmtyWidget leafEmtyWidget, LayoutedWidget layoutedWidget)
        {
            //No need to handle any drawing. Since this is a empty widget.
        }

        /// <summary>
        /// Draws the specified shape.
        /// </summary>
        /// <param name="shape">The shape.</param>
        /// <param name="ltWidget">The widget.</param>
        internal void Draw(Shape shape, LayoutedWidget ltWidget)
        {
            RectangleF bounds = UpdateClipBounds(ltWidget.Bounds, false);
            if (shape.LayoutInfo.IsVerticalText)
            {
                RectangleF newBounds = bounds;
                newBounds.Width += newBounds.Height;
                // Same in-place swap of width and height as for text boxes, done after
                // UpdateClipBounds so the adjusted bounds are the ones that get rotated.
                newBounds.Height = newBounds.Width - newBounds.Height;
                newBounds.Width -= newBounds.Height;
                bounds = newBounds;
            }
            ClipBoundsContainer.Push(bounds);
            DrawShape(shape, ltWidget);
        }

        /// <summary>
        /// Draws the specified split string widget.
        /// </summary>
        /// <param name="splitStringWidget">The split string widget.</param>
        /// <param name="layoutedWidget">The layouted widget.</param>
        internal void Draw(SplitStringWidget splitStringWidget, LayoutedWidget layoutedWidget)
        {
            // The real string widget is drawn with only the split-off part of its text, not its
            // full text.
            Draw(splitStringWidget.RealStringWidget, layoutedWidget, splitStringWidget.SplittedText);
            DrawImpl(layoutedWidget);
        }

        /// <summary>
        /// Draws the specified text range.
        /// </summary>
        /// <param name="textRange">The text range.</param>
        /// <param name="ltWidget">The widget.</param>
        internal void Draw(WTextRange textRange, LayoutedWidget ltWidget)
        {
            // A text tag set during layout overrides the range text, so the part of the text laid
            // out on this line is what gets drawn.
            string text = ltWidget.TextTag != null ? ltWidget.TextTag : textRange.Text;
            Draw(textRange, ltWidget, text);
        }

        /// <summary>
        /// Draws the specified string widget.
        /// </summary>
        /// <param name="stringWidget">The string widget.</param>
        /// <param name="ltWidget">The widget.</param>
        /// <param name="text">The text.</param>
        internal void Draw(IStringWidget stringWidget, LayoutedWidget ltWidget, string text)
        {
            if (PreserveFormFields)
            {
                // Takes the text range from the layouted widget first. For a split string the
                // widget itself is not a WTextRange, so the string widget passed in is used
                // instead.
                WTextRange trange = ltWidget.Widget is WTextRange ? ltWidget.Widget as WTextRange : stringWidget as WTextRange;
                if (trange is WTextRange && trange.PreviousSibling is WFieldMark)
                {
                    WFieldMark fieldMark = trange.PreviousSibling as WFieldMark;

                    if (fieldMark.ParentField is WTextFormField)
                    {
                        WTextFormField textFormField = fieldMark.ParentField as WTextFormField;

                        // The first text range after a field mark that is not the field end starts
                        // collecting an editable text form field. Its bounds, text and the index
                        // of its last text widget carry over across later calls until the
                        // collected text matches the field's text.
                        if (m_editableTextFormTextRange == null && fieldMark.Type != FieldMarkType.FieldEnd)
                        {
                            m_editableTextFormTextRange = trange;
                            m_editableTextFormBounds = ltWidget.Bounds;

                            // An unnamed field gets a fixed name, so the form field drawn later
                            // always has a non-empty name.
                            if (string.IsNullOrEmpty(textFormField.Name))
                                textFormField.Name = "Textformfield";

                            // Scans from the end of the owner's children to find the last text
                            // range or split string on this line. Stays unchanged if none is
                            // found.
                            for (int i = ltWidget.Owner.ChildWidgets.Count - 1; i >= 0; i--)
                            {
                                if (ltWidget.Owner.ChildWidgets[i].Widget is WTextRange || ltWidget.Owner.ChildWidgets[i].Widget is SplitStringWidget)
                                {
                                    m_lastTextRangeIndex = i;
                                    break;
                                }
                            }
                        }
                    }
                }

                if (m_editableTextFormTextRange != null)
                {
                    // Every later text widget of the same field widens the stored bounds, so the
                    // editable box covers the whole field text on the line. The first range
                    // already gives the starting width.
                    if (m_lastTextRangeIndex != 0 && m_editableTextFormTextRange != trange)
                        m_editableTextFormBounds.Width += ltWidget.Bounds.Width;

                    // Once the last text widget of the line is reached, the index is reset to 0,
                    // and later widgets no longer add width.
                    if (ltWidget.Widget == ltWidget.Owner.ChildWidgets[m_lastTextRangeIndex].Widget)
                        m_lastTextRangeIndex = 0;

                    if (ltWidget.Widget is SplitStringWidget)
                    {
                        // Text that starts left of the page margin is not added, so the collected
                        // text stays short of the field text for such widgets.
                        if (m_pageMarginLeft <= ltWidget.Bounds.X)
                        {
                            m_editableTextFormText = m_editableTextFormText + ((ltWidget.Widget as SplitStringWidget).SplittedText);
                        }
                    }

                    if (ltWidget.Widget is WTextRange)
                    {
                        if (m_pageMarginLeft <= ltWidget.Bounds.X)
                        {
                            m_editableTextFormText = m_editableTextFormText + ((ltWidget.Widget as WTextRange).Text);
                        }
                    }

                    string textFormFieldText = "";
                    textFormFieldText = ((m_editableTextFormTextRange.PreviousSibling as WFieldMark).ParentField as WTextFormField).Text;
                    // Spaces are taken out of both strings before comparing. Runs split at spaces
                    // or laid out with different spacing still match. Example: "ab c" and "a bc"
                    // both become "abc".
                    textFormFieldText = textFormFieldText.Replace(" ", string.Empty);
                    m_editableTextFormText = m_editableTextFormText.Replace(" ", string.Empty);

                    // Only when the collected text equals the field text is the editable field
                    // drawn. The state is then cleared so the next form field starts fresh. Until
                    // that happens, the text runs of the field are not drawn by this method.
                    if (m_editableTextFormText == textFormFieldText)
                    {
                        DrawEditableTextRange(stringWidget as WTextRange, ltWidget);

                        m_editableTextFormBounds.Width = 0f;
                        m_editableTextFormTextRange = null;
                        m_editableTextFormText = "";
                        return;
                    }
                }

                else
                {
                    // With form fields preserved but no field being collected, the text is drawn
                    // normally.
                    DrawTextRange(stringWidget as WTextRange, ltWidget, text);
                    this.DrawImpl(ltWidget);
                    return;
                }
            }
            else
            {
                DrawTextRange(stringWidget as WTextRange, ltWidget, text);
                this.DrawImpl(ltWidget);
            }
        }
        
        #endregion

        #region Implementation
        /// <summary>
        /// Draws the impl.
        /// </summary>
        /// <param name="ltWidget">The widget.</param>
        internal void DrawImpl(LayoutedWidget ltWidget)
        {
        }

        internal void DrawImpl(WFootnote footNote, LayoutedWidget ltWidget)
        {
            FootnoteLayoutInfo info = footNote.LayoutInfo as FootnoteLayoutInfo;
            DrawTextRange(info.TextRange, ltWidget, info.FootnoteID);
        }
        #endregion

        #region Helper Methods

        /// <summary>
        /// Gets the widgets owner.
        /// </summary>
        /// <param name="ltWidget">The layouted widget.</param>
        /// <returns></returns>
        private Entity GetOwnerLayoutedWidget(LayoutedWidget ltWidget)
        {
            // The owner is resolved to an Entity, directly or through the real container of a
            // split widget. It is null when there is no owner or the owner is neither.
            Entity entityOwner = ltWidget.Owner != null ? ltWidget.Owner.Widget is Entity ? ltWidget.Owner.Widget as Entity : ltWidget.Owner.Widget is SplitWidgetContainer ? (ltWidget.Owner.Widget as SplitWidgetContainer).RealWidgetContainer as Entity : null : null;
            return entityOwner;
        }

        /// <summary>
        /// Gets the paragraph widget.
        /// </summary>
        /// <param name="ltWidget">The ltWidget.</param>
        /// <returns></returns>
        private WParagraph GetParagraphWidget(LayoutedWidget ltWidget)
        {
            // A paragraph split across pages shows up as a SplitWidgetContainer, so the real
            // paragraph is taken from it. Anything else gives null.
            return ltWidget.Widget is WParagraph ? ltWidget.Widget as WParagraph : ltWidget.Widget is SplitWidgetContainer ? (ltWidget.Widget as SplitWidgetContainer).RealWidgetContainer as WParagraph : null;
        }
        /// <summary>
        /// Gets the cell widget.
        /// </summary>
        /// <param name="ltWidget">The ltWidget.</param>
        /// <returns></returns>
        private WTableCell GetCellWidget(LayoutedWidget ltWidget)
        {
            // Same unwrapping as for paragraphs, for a table cell split across pages.
            return ltWidget.Widget is WTableCell ? ltWidget.Widget as WTableCell : ltWidget.Widget is SplitWidgetContainer ? (ltWidget.Widget as SplitWidgetContainer).RealWidgetContainer as WTableCell : null;
        }

        /// <summary>
        /// Checks whether the shape widget is an overlap shape widget.
        /// </summary>
        /// <param name="ltWidget">The ltWidget.</param>
        /// <returns></returns>
        private bool IsOverLappedShapeWidget(LayoutedWidget ltWidget)
        {
            // Floating pictures count as overlapping, except those inline or behind text. Also
            // excluded are tight or through pictures below text outside Word 2013 mode, which are
            // drawn after shading instead.
            if (ltWidget.Widget is WPicture
                && (ltWidget.Widget as WPicture).TextWrappingStyle != TextWrappingStyle.Inline
                && (ltWidget.Widget as WPicture).TextWrappingStyle != TextWrappingStyle.Behind
                && !((ltWidget.Widget as WPicture).Document.Settings.CompatibilityMode != CompatibilityMode.Word2013 && (ltWidget.Widget as WPicture).IsBelowText //If Behind text the picture has to draw after shading.
                && ((ltWidget.Widget as WPicture).TextWrappingStyle == TextWrappingStyle.Tight
                || (ltWidget.Widget as WPicture).TextWrappingStyle == TextWrappingStyle.Through)))
            {
                return true;
            }
            // The same rule is applied to charts, using their wrap format.
            if (ltWidget.Widget is WChart
                && (ltWidget.Widget as WChart).WrapFormat.TextWrappingStyle != TextWrappingStyle.Inline
                && (ltWidget.Widget as WChart).WrapFormat.TextWrappingStyle != TextWrappingStyle.Behind
                && !((ltWidget.Widget as WChart).Document.Settings.CompatibilityMode != CompatibilityMode.Word2013
                && (ltWidget.Widget as WChart).IsBelowText //If Behind text the chart has to draw after shading.
                && ((ltWidget.Widget as WChart).WrapFormat.TextWrappingStyle == TextWrappingStyle.Tight
                || (ltWidget.Widget as WChart).WrapFormat.TextWrappingStyle == TextWrappingStyle.Through)))
            {
                return true;
            }
            // The same rule is applied to shapes.
            if (ltWidget.Widget is Shape && (ltWidget.Widget as Shape).WrapFormat.TextWrappingStyle != TextWrappingStyle.Inline && (ltWidget.Widget as Shape).WrapFormat.TextWrappingStyle != TextWrappingStyle.Behind
                && !((ltWidget.Widget as Shape).Document.Settings.CompatibilityMode != CompatibilityMode.Word2013 && (ltWidget.Widget as Shape).IsBelowText //If Behind text the shape has to draw after shading.
                && ((ltWidget.Widget as Shape).WrapFormat.TextWrappingStyle == TextWrappingStyle.Tight
                || (ltWidget.Widget as Shape).WrapFormat.TextWrappingStyle == TextWrappingStyle.Through)))
            {
                return true;
            }
            // The same rule is applied to text boxes, using the text box format's wrap style and
            // below-text flag.
            if (ltWidget.Widget is WTextBox && (ltWidget.Widget as WTextBox).TextBoxFormat.TextWrappingStyle != TextWrappingStyle.Inline && (ltWidget.Widget as WTextBox).TextBoxFormat.TextWrappingStyle != TextWrappingStyle.Behind
                && !((ltWidget.Widget as WTextBox).Document.Settings.CompatibilityMode != CompatibilityMode.Word2013 && (ltWidget.Widget as WTextBox).TextBoxFormat.IsBelowText //If Behind text the text box has to draw after shading.
                && ((ltWidget.Widget as WTextBox).TextBoxFormat.TextWrappingStyle == TextWrappingStyle.Tight
                || (ltWidget.Widget as WTextBox).TextBoxFormat.TextWrappingStyle == TextWrappingStyle.Through)))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Update water mark position from pItem, pageSetup and bounds.
        /// </summary>
        /// <param name="pItem">The paragraph item.</param>
        /// <param name="pageSetup">The page setup.</param>
        /// <param name="bounds">The watermark bounds</param>
        /// <returns>RectangleF struct to hold updated position.</returns>
        private RectangleF UpdateWaterMarkPosition(ParagraphItem pItem, WPageSetup pageSetup, RectangleF bounds)
        {
            float width = 0;
            float height = 0;
            TextWrappingStyle textWrappingStyle = TextWrappingStyle.Behind;
            // Any item that is not a WPicture is treated as a TextWatermark. Another type gives
            // null and then fails on access.
            if (pItem is WPicture)
            {
                WPicture picture = pItem as WPicture;
                width = picture.Width;
                height = picture.Height;
                textWrappingStyle = picture.TextWrappingStyle;
            }
            else
            {
                TextWatermark textWatermark = pItem as TextWatermark;
                width = textWatermark.Width;
                height = textWatermark.Height;
                textWrappingStyle = textWatermark.TextWrappingStyle;
            }
            // Inline items keep the incoming position, and only the size is replaced.
            if (textWrappingStyle != TextWrappingStyle.Inline)
            {
                // if vertical relative positioning means assign the vertical position property which is assigned by user, otherwise we need to calculate it
                float vertpos = 0, horzpos = 0;
                VerticalOrigin vOrigin = VerticalOrigin.Margin;
                HorizontalOrigin hOrigin = HorizontalOrigin.Margin;
                ShapeVerticalAlignment vAlign = ShapeVerticalAlignment.None;
                ShapeHorizontalAlignment hAlign = ShapeHorizontalAlignment.None;
                if (pItem is WPicture)
                {
                    WPicture picture = pItem as WPicture;
                    vertpos = picture.VerticalPosition;
                    horzpos = picture.HorizontalPosition;
                    vOrigin = picture.VerticalOrigin;
                    hOrigin = picture.HorizontalOrigin;
                    vAlign = picture.VerticalAlignment;
                    hAlign = picture.HorizontalAlignment;
                }
                else
                {
                    TextWatermark textWatermark = pItem as TextWatermark;
                    vertpos = textWatermark.VerticalPosition;
                    horzpos = textWatermark.HorizontalPosition;
                    vOrigin = textWatermark.VerticalOrigin;
                    hOrigin = textWatermark.HorizontalOrigin;
                    vAlign = textWatermark.VerticalAlignment;
                    hAlign = textWatermark.HorizontalAlignment;
                }
                // When no origin case below overrides it, the position is the offset from the
                // bounds' corner.
                float top = bounds.Top + vertpos;
                float left = bounds.Left + horzpos;
                switch (vOrigin)
                {
                    case VerticalOrigin.Page:
                    case VerticalOrigin.TopMargin:
                        // Page and top-margin origins are measured from the page top, so the
                        // bounds are ignored. An alignment other than none replaces the offset.
                        // Example: page height 792 with watermark height 200, centered, gives top
                        // 296.
                        top = vertpos;
                        switch (vAlign)
                        {
                            case ShapeVerticalAlignment.Top:
                                top = 0;
                                break;
                            case ShapeVerticalAlignment.Center:
                                top = (pageSetup.PageSize.Height - height) / 2;
                                break;
                            case ShapeVerticalAlignment.Bottom:
                                top = pageSetup.PageSize.Height - height;
                                break;
                            default:
                                break;
                        }
                        break;
                    case VerticalOrigin.Margin:
                        switch (vAlign)
                        {
                            case ShapeVerticalAlignment.Top:
                                top = bounds.Y;
                                break;
                            case ShapeVerticalAlignment.Center:
                                // A watermark no taller than the page is centered in the margin
                                // bounds. A taller one is centered on the page and shifted by half
                                // the difference between the top and bottom margins.
                                if (height <= pageSetup.PageSize.Height)
                                    top = bounds.Y + (bounds.Height - height) / 2;
                                else
                                {
                                    top = (pageSetup.PageSize.Height - height) / 2;
                                    top += (pageSetup.Margins.Top - pageSetup.Margins.Bottom) / 2;
                                }
                                break;
                            case ShapeVerticalAlignment.Bottom:
                                top = bounds.Y + bounds.Height - height;
                                break;
                            default:
                                break;
                        }
                        break;
                    default:
                        break;
                }
                switch (hOrigin)
                {
                    case HorizontalOrigin.Page:
                        // With a page origin, the horizontal offset is measured from the page's
                        // left edge. Example: page width 612 with width 300, centered, gives left
                        // 156.
                        left = horzpos;
                        switch (hAlign)
                        {
                            case ShapeHorizontalAlignment.Center:
                                left = (pageSetup.PageSize.Width - width) / 2;
                                break;
                            case ShapeHorizontalAlignment.Left:
                                left = 0;
                                break;
                            case ShapeHorizontalAlignment.Right:
                                left = pageSetup.PageSize.Width - width;
                                break;
                        }
                        break;
                    case HorizontalOrigin.Margin:
                    case HorizontalOrigin.Column:
                        // Margin and column origins align within the given bounds. With no
                        // alignment, the offset from the bounds keeps its value.
                        switch (hAlign)
                        {
                            case ShapeHorizontalAlignment.None:
                                break;
                            case ShapeHorizontalAlignment.Center:
                                left = bounds.X + (bounds.Width - width) / 2;
                                break;
                            case ShapeHorizontalAlignment.Left:
                                left = bounds.Left;
                                break;
                            case ShapeHorizontalAlignment.Right:
                                left = bounds.Left + bounds.Width - width;
                                break;
                        }
                        break;
                    case HorizontalOrigin.Character:
                    default:
                        break;
                }
                switch (textWrappingStyle)
                {
                    case TextWrappingStyle.Square:
                    case TextWrappingStyle.Tight:
                    case TextWrappingStyle.Through:
                        // Wrapped items anchored to a paragraph are held on the page at the
                        // top-left edge, except in Word 2013 mode.
                        if (vOrigin == VerticalOrigin.Paragraph && pItem.Document.Settings.CompatibilityMode != CompatibilityMode.Word2013)
                        {
                            if (left < 0)
                                left = 0;
                            if (top < 0)
                                top = 0;
                        }
                        break;
                    default:
                        break;
                }
                bounds.X = left;
                bounds.Y = top;
            }

            // The size always comes from the item, even for inline items.
            bounds.Height = height;
            bounds.Width = width;
            return bounds;
        }

        /// <summary>
        /// Draw text water mark.
        /// </summary>
        /// <param name="textWatermark">The text watermark.</param>
        /// <param name="bounds">The watermark bounds</param>
        /// <param name="pageSetup">The page setup.</param>
        private void DrawTextWatermark(TextWatermark textWatermark, RectangleF bounds, WPageSetup pageSetup)
        {
            // A size of 1 is replaced by a computed font size.
            Font font = textWatermark.Document.FontSettings.GetFont(textWatermark.FontName, textWatermark.Size == 1 ? (float)GetFontSize(textWatermark) : textWatermark.Size, FontStyle.Regular);
            //To avoid Spacing issue, we have replaced the NonBreakingSpace character with Whitespace character for text in WordArt textbox with BoldStyle.
            if (font.Name == "Arial Narrow" && font.Style == FontStyle.Bold)
                textWatermark.Text = textWatermark.Text.Replace(ControlChar.NonBreakingSpaceChar, ControlChar.SpaceChar);
            //Watermark doesn't have bounds.And the watermark width and height values varies while converting 2003 to 2007.We need to set default width if width is '-1'.
            if (textWatermark.Width == -1 || textWatermark.Height == -1)
                textWatermark.SetDefaultSize();
            //Update position for the watermark from pItem, sectioncontext and bounds.
            bounds = UpdateWaterMarkPosition(textWatermark, pageSetup, bounds);
            // The bounds are rebuilt from the watermark's own size after positioning. Integer
            // layout bounds are needed by the image draw call, and the cast truncates fractions.
            bounds = new RectangleF(bounds.X, bounds.Y, textWatermark.Width, textWatermark.Height);
            Rectangle layoutBounds = new Rectangle((int)bounds.X, (int)bounds.Y, (int)textWatermark.Width, (int)textWatermark.Height);
            Bitmap bitMapImg = ConvertAsImage(textWatermark, font);

            //To make opacity transparency for the text
            System.Drawing.Imaging.ColorMatrix colormatrix = new System.Drawing.Imaging.ColorMatrix();
            if (textWatermark.Semitransparent)
            {
                // Matrix33 scales the alpha channel, so a semitransparent watermark is drawn at
                // half its opacity.
                colormatrix.Matrix33 = 0.5f;
            }
            //Create ImageAttributes for drawing Image
            System.Drawing.Imaging.ImageAttributes imgAttributes = new System.Drawing.Imaging.ImageAttributes();
            //Set ColorMatrix to ImageAttribute
            imgAttributes.SetColorMatrix(colormatrix, System.Drawing.Imaging.ColorMatrixFlag.Default, System.Drawing.Imaging.ColorAdjustType.Bitmap);
            // A transform is set only for rotated watermarks, and it is reset after drawing so
            // later content is not rotated.
            if (textWatermark.Rotation != 0)
            {
                GetBoundingBoxCoordinates(new RectangleF(0, 0, bounds.Width, bounds.Height), textWatermark.Rotation);
                bounds = new RectangleF(bounds.X, bounds.Y, bounds.Width, bounds.Height);
                //Calculate Transformation matrix for watermark using clipbounds and rotation.
                PDFGraphics.Transform = GetTransformMatrix(bounds, textWatermark.Rotation);
                layoutBounds = new Rectangle((int)bounds.X, (int)bounds.Y, (int)bounds.Width, (int)bounds.Height);
            }
            // The bitmap goes to the PDF as a PNG stream. The stream is disposed after GetPdfImage
            // reads it.
            MemoryStream stream = new MemoryStream();
            bitMapImg.Save(stream, ImageFormat.Png);
            PdfImage waterMarkImg = GetPdfImage(stream);
            stream.Dispose();
            PDFGraphics.DrawImage(waterMarkImg, layoutBounds);
            if(textWatermark.Rotation !=0)
                ResetTransform();
            bitMapImg.Dispose();

        }

        /// <summary>
        /// Converts the watermark text as a bitmap with the specified font.
        /// </summary>
        /// <param name="textWatermark">The text watermark</param>
        /// <param name="font">The input text's font</param>
        /// <returns>The corresponding text bitmap</returns>
        private Bitmap ConvertAsImage(TextWatermark textWatermark, Font font)
        {
            //Get the bitmap image size based on input string
            Bitmap bitMapImg = new Bitmap(1, 1);
            // The text is measured on a 1x1 bitmap only to size the real bitmap. MeasureString is
            // called twice, once for width and once for height.
            Graphics drawing = Graphics.FromImage(bitMapImg);
            int textWidth = (int)drawing.MeasureString(textWatermark.Text, font).Width;
            int textHeight = (int)drawing.MeasureString(textWatermark.Text, font).Height;
            //Create the new image with specified width and hight
            bitMapImg = new Bitmap(textWidth, textHeight);
            drawing = System.Drawing.Graphics.FromImage(bitMapImg);
            //Setting the rendering hint for high qulity text rendering.
            drawing.TextRenderingHint = TextRenderingHint.AntiAlias;
            drawing.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
            drawing.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
            Color color = textWatermark.Color;

            // Make the brightness of the Grayscale/colored watermark
            // with factor 0.5f
            color = ChangeColorBrightness(color, 0.5f);
            //Draws the input text at 0,0 position of the bitmap
            drawing.DrawString(textWatermark.Text, font, new SolidBrush(color), 0, 0);
            drawing.Dispose();
            return bitMapImg;
        }

        /// <summary>
        /// This function sets a new brightness to a defined color
        /// 
        /// correctionFactor can be from -1 to 1
        /// - Values below 0 indicates making a pixel darker by removing light.
        /// - Values above 0 indicates making a pixel lighter by adding light.
        /// </summary>
        /// <param name="color"> The color which need to be brightened </param>
        /// <param name="correctionFactor"> value for brightness </param>
        /// <returns>Color with new brightness value</returns>
        private Color ChangeColorBrightness(Color color, float correctionFactor)
        {
            float red = (float)color.R;
            float green = (float)color.G;
            float blue = (float)color.B;

            if (correctionFactor < 0)
            {
                // A negative factor scales each channel toward 0. Example: -0.25 multiplies by
                // 0.75, so 200 becomes 150.
                correctionFactor = 1 + correctionFactor;
                red *= correctionFactor;
                green *= correctionFactor;
                blue *= correctionFactor;
            }
            else
            {
                // A positive factor moves each channel toward 255 by that fraction. Example: 0.5
                // turns 100 into 177.5, which is truncated to 177.
                red = (255 - red) * correctionFactor + red;
                green = (255 - green) * correctionFactor + green;
                blue = (255 - blue) * correctionFactor + blue;
            }

            // Alpha is kept unchanged. Factors outside -1 to 1 can push channels out of 0 to 255,
            // and FromArgb throws for those.
            return Color.FromArgb(color.A, (int)red, (int)green, (int)blue);
        }
        #endregion
    }
}
