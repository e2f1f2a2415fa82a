/*
 * Draws page-level decorations and drawing objects onto the current PDF page: page borders,
 * picture watermarks, checkboxes (as static strokes or as fillable form fields) and autoshapes,
 * and also picks a font size for text watermarks. Page borders are either inset from the page
 * edges or placed around the text area; in the text case, four helpers compute each side's two
 * endpoints from the header, footer and page bounds and the document's surround-header/footer
 * flags, and DrawBorder strokes them. Shapes get a PdfPath from GetGraphicsPath, a solid fill and
 * then a stroke, with a separate two-line path for double-style straight lines. When AutoTag is
 * set, shapes and checkbox fields get structure tags.
 */
using System;
using System.Collections.Generic;
using Syncfusion.DocIO;
using Syncfusion.DocIO.DLS.Rendering;
using Syncfusion.DocIO.DLS;
using System.Drawing;
using Syncfusion.Pdf.Graphics;
using Syncfusion.Pdf.Grid;
using Syncfusion.Pdf;
using Syncfusion.DocIO.Layouting;
using Syncfusion.Pdf.Interactive;
using Syncfusion.Pdf.Barcode;
using Syncfusion.Layouting;
using System.Drawing.Drawing2D;


namespace Syncfusion.DocToPdfConverter.Rendering
{
    internal partial class PDFDrawingContext : DocumentLayouter
    {
        #region Internal Methods

        /// <summary>
        /// Draws only the sides whose BorderType is not None. A PageBorderOffsetFrom value other
        /// than the two handled cases draws nothing, because the switch has no default.
        /// </summary>
        internal void DrawPageBorder(WPageSetup pageSetup, RectangleF headerBounds, RectangleF footerBounds, RectangleF pageBounds)
        {
            switch (pageSetup.PageBorderOffsetFrom)
            {
                // If border start offset is page, then draw border from page edges to page edges.
                case PageBorderOffsetFrom.PageEdge:
                    // Here each side's Space is an absolute distance from the page edge. For
                    // example, a 612x792 page with every Space set to 24 draws the left line from
                    // (24,24) to (24,768).
                    float leftLineSpace = pageSetup.Borders.Left.Space;
                    float rightLineSpace = pageSetup.Borders.Right.Space;
                    float topLineSpace = pageSetup.Borders.Top.Space;
                    float bottomLineSpace = pageSetup.Borders.Bottom.Space;


                    if (pageSetup.Borders.Left.BorderType != BorderStyle.None)
                    {
                        DrawBorder(pageSetup.Borders.Left, new PointF(leftLineSpace, topLineSpace), new PointF(leftLineSpace, pageSetup.PageSize.Height - bottomLineSpace));
                    }
                    if (pageSetup.Borders.Right.BorderType != BorderStyle.None)
                    {
                        DrawBorder(pageSetup.Borders.Right, new PointF(pageSetup.PageSize.Width - rightLineSpace, topLineSpace), new PointF(pageSetup.PageSize.Width - rightLineSpace, pageSetup.PageSize.Height - bottomLineSpace));
                    }
                    if (pageSetup.Borders.Top.BorderType != BorderStyle.None)
                    {
                        DrawBorder(pageSetup.Borders.Top, new PointF(leftLineSpace, topLineSpace), new PointF(pageSetup.PageSize.Width - rightLineSpace, topLineSpace));
                    }
                    if (pageSetup.Borders.Bottom.BorderType != BorderStyle.None)
                    {
                        DrawBorder(pageSetup.Borders.Bottom, new PointF(leftLineSpace, pageSetup.PageSize.Height - bottomLineSpace), new PointF(pageSetup.PageSize.Width - rightLineSpace, pageSetup.PageSize.Height - bottomLineSpace));
                    }
                    break;
                // If border start offset is text, then draw border from text to text considering the page margins.
                case PageBorderOffsetFrom.Text:

                    // Each side that is drawn replaces this array with the pair its helper
                    // computes, so no endpoints carry over from one side to the next.
                    PointF[] borderPoints = new PointF[2];
                    if (pageSetup.Borders.Left.BorderType != BorderStyle.None)
                    {
                        borderPoints = GetLeftBorderPoints(pageSetup, headerBounds, footerBounds, pageBounds);
                        DrawBorder(pageSetup.Borders.Left, borderPoints[0], borderPoints[1]);
                    }
                    if (pageSetup.Borders.Right.BorderType != BorderStyle.None)
                    {
                        borderPoints = GetRightBorderPoints(pageSetup, headerBounds, footerBounds, pageBounds);
                        DrawBorder(pageSetup.Borders.Right, borderPoints[0], borderPoints[1]);
                    }
                    if (pageSetup.Borders.Top.BorderType != BorderStyle.None)
                    {
                        borderPoints = GetTopBorderPoints(pageSetup, headerBounds, footerBounds, pageBounds);
                        DrawBorder(pageSetup.Borders.Top, borderPoints[0], borderPoints[1]);
                    }
                    if (pageSetup.Borders.Bottom.BorderType != BorderStyle.None)
                    {
                        borderPoints = GetBottomBorderPoints(pageSetup, headerBounds, footerBounds, pageBounds);
                        DrawBorder(pageSetup.Borders.Bottom, borderPoints[0], borderPoints[1]);
                    }
                    break;
            }
        }

        /// <summary>
        /// The vertical line sits at the header's left X minus the left space, so headerBounds.X
        /// also serves as the left edge of the text column. The top comes from the header top only
        /// when the header is surrounded and has a non-zero height; otherwise it comes from
        /// pageBounds.Y. The bottom comes from the footer bottom when the footer is surrounded, or
        /// else from the start of the bottom margin. Every y value is pushed outward by the
        /// matching side's Space.
        /// </summary>
        private PointF[] GetLeftBorderPoints(WPageSetup pageSetup, RectangleF headerBounds, RectangleF footerBounds, RectangleF pageBounds)
        {
            float leftLineSpace = pageSetup.Borders.Left.Space;
            float rightLineSpace = pageSetup.Borders.Right.Space;
            float topLineSpace = pageSetup.Borders.Top.Space;
            float bottomLineSpace = pageSetup.Borders.Bottom.Space;
            // This is a y coordinate rather than a height. For example, with a page height of 792
            // and a bottom margin of 72 it is 720, so a bottom Space of 4 puts the line end at
            // 724.
            float bodyHeight = pageSetup.PageSize.Height - pageSetup.Margins.Bottom;
            PointF[] borderPoints = new PointF[2];
            if (pageSetup.Document.BordersSurroundHeader && pageSetup.Document.BordersSurroundFooter)
            {
                borderPoints[0] = new PointF(headerBounds.X - leftLineSpace, headerBounds.Height == 0 ? pageBounds.Y - topLineSpace : headerBounds.Y - topLineSpace);
                borderPoints[1] = new PointF(headerBounds.X - leftLineSpace, footerBounds.Bottom + bottomLineSpace);
            }
            else if (pageSetup.Document.BordersSurroundHeader)
            {
                borderPoints[0] = new PointF(headerBounds.X - leftLineSpace, headerBounds.Height == 0 ? pageBounds.Y - topLineSpace : headerBounds.Y - topLineSpace);
                borderPoints[1] = new PointF(headerBounds.X - leftLineSpace, bodyHeight + bottomLineSpace);
            }
            else if (pageSetup.Document.BordersSurroundFooter)
            {
                borderPoints[0] = new PointF(headerBounds.X - leftLineSpace, pageBounds.Y - topLineSpace);
                borderPoints[1] = new PointF(headerBounds.X - leftLineSpace, footerBounds.Bottom + bottomLineSpace);
            }
            else
            {
                borderPoints[0] = new PointF(headerBounds.X - leftLineSpace, pageBounds.Y - topLineSpace);
                borderPoints[1] = new PointF(headerBounds.X - leftLineSpace, bodyHeight + bottomLineSpace);
            }
            return borderPoints;
        }

        /// <summary>
        /// Mirrors GetLeftBorderPoints with the same vertical rules. The x value is the header's X
        /// plus ClientWidth plus the right space; for example, 72 + 468 + 4 gives 544.
        /// </summary>
        private PointF[] GetRightBorderPoints(WPageSetup pageSetup, RectangleF headerBounds, RectangleF footerBounds, RectangleF pageBounds)
        {
            float leftLineSpace = pageSetup.Borders.Left.Space;
            float rightLineSpace = pageSetup.Borders.Right.Space;
            float topLineSpace = pageSetup.Borders.Top.Space;
            float bottomLineSpace = pageSetup.Borders.Bottom.Space;
            float bodyHeight = pageSetup.PageSize.Height - pageSetup.Margins.Bottom;
            PointF[] borderPoints = new PointF[2];
            if (pageSetup.Document.BordersSurroundHeader && pageSetup.Document.BordersSurroundFooter)
            {
                borderPoints[0] = new PointF((pageSetup.ClientWidth) + headerBounds.X + rightLineSpace, headerBounds.Height == 0 ? pageBounds.Y - topLineSpace : headerBounds.Y - topLineSpace);
                borderPoints[1] = new PointF((pageSetup.ClientWidth) + headerBounds.X + rightLineSpace, footerBounds.Bottom + bottomLineSpace);
            }
            else if (pageSetup.Document.BordersSurroundHeader)
            {
                borderPoints[0] = new PointF((pageSetup.ClientWidth) + headerBounds.X + rightLineSpace, headerBounds.Height == 0 ? pageBounds.Y - topLineSpace : headerBounds.Y - topLineSpace);
                borderPoints[1] = new PointF((pageSetup.ClientWidth) + headerBounds.X + rightLineSpace, bodyHeight + bottomLineSpace);
            }
            else if (pageSetup.Document.BordersSurroundFooter)
            {
                borderPoints[0] = new PointF((pageSetup.ClientWidth) + headerBounds.X + rightLineSpace, pageBounds.Y - topLineSpace);
                borderPoints[1] = new PointF((pageSetup.ClientWidth) + headerBounds.X + rightLineSpace, footerBounds.Bottom + bottomLineSpace);
            }
            else
            {
                borderPoints[0] = new PointF((pageSetup.ClientWidth) + headerBounds.X + rightLineSpace, pageBounds.Y - topLineSpace);
                borderPoints[1] = new PointF((pageSetup.ClientWidth) + headerBounds.X + rightLineSpace, bodyHeight + bottomLineSpace);
            }
            return borderPoints;
        }
        /// <summary>
        /// Spans the same x range as the left and right lines. The y value depends only on
        /// BordersSurroundFooter: the branches that match on that flag produce identical points,
        /// whatever the header flag is.
        /// </summary>
        private PointF[] GetBottomBorderPoints(WPageSetup pageSetup, RectangleF headerBounds, RectangleF footerBounds, RectangleF pageBounds)
        {
            float leftLineSpace = pageSetup.Borders.Left.Space;
            float rightLineSpace = pageSetup.Borders.Right.Space;
            float topLineSpace = pageSetup.Borders.Top.Space;
            float bottomLineSpace = pageSetup.Borders.Bottom.Space;
            float bodyHeight = pageSetup.PageSize.Height - pageSetup.Margins.Bottom;
            PointF[] borderPoints = new PointF[2];
            if (pageSetup.Document.BordersSurroundHeader && pageSetup.Document.BordersSurroundFooter)
            {
                borderPoints[0] = new PointF(headerBounds.X - leftLineSpace, footerBounds.Bottom + bottomLineSpace);
                borderPoints[1] = new PointF((pageSetup.ClientWidth) + headerBounds.X + rightLineSpace, footerBounds.Bottom + bottomLineSpace);
            }
            else if (pageSetup.Document.BordersSurroundHeader)
            {
                borderPoints[0] = new PointF(headerBounds.X - leftLineSpace, bodyHeight + bottomLineSpace);
                borderPoints[1] = new PointF((pageSetup.ClientWidth) + headerBounds.X + rightLineSpace, bodyHeight + bottomLineSpace);
            }
            else if (pageSetup.Document.BordersSurroundFooter)
            {
                borderPoints[0] = new PointF(headerBounds.X - leftLineSpace, footerBounds.Bottom + bottomLineSpace);
                borderPoints[1] = new PointF((pageSetup.ClientWidth) + headerBounds.X + rightLineSpace, footerBounds.Bottom + bottomLineSpace);
            }
            else
            {
                borderPoints[0] = new PointF(headerBounds.X - leftLineSpace, bodyHeight + bottomLineSpace);
                borderPoints[1] = new PointF((pageSetup.ClientWidth) + headerBounds.X + rightLineSpace, bodyHeight + bottomLineSpace);
            }
            return borderPoints;
        }

        /// <summary>
        /// Spans from the left line's x to the right line's x. The y value depends only on
        /// BordersSurroundHeader, and a zero-height header falls back to pageBounds.Y as it does
        /// for the vertical sides.
        /// </summary>
        private PointF[] GetTopBorderPoints(WPageSetup pageSetup, RectangleF headerBounds, RectangleF footerBounds, RectangleF pageBounds)
        {
            float leftLineSpace = pageSetup.Borders.Left.Space;
            float rightLineSpace = pageSetup.Borders.Right.Space;
            float topLineSpace = pageSetup.Borders.Top.Space;
            float bottomLineSpace = pageSetup.Borders.Bottom.Space;
            float bodyHeight = pageSetup.PageSize.Height;
            float real_bodyHeight = pageSetup.Margins.Bottom;
            PointF[] borderPoints = new PointF[2];
            borderPoints[0] = new PointF(headerBounds.X - leftLineSpace, pageBounds.Y - topLineSpace);
            if (pageSetup.Document.BordersSurroundHeader)
            {
                borderPoints[0] = new PointF(headerBounds.X - leftLineSpace, headerBounds.Height == 0 ? pageBounds.Y - topLineSpace : headerBounds.Y - topLineSpace);
                borderPoints[1] = new PointF((pageSetup.ClientWidth) + headerBounds.X + rightLineSpace, headerBounds.Height == 0 ? pageBounds.Y - topLineSpace : headerBounds.Y - topLineSpace);
            }
            else
            {
                borderPoints[0] = new PointF(headerBounds.X - leftLineSpace, pageBounds.Y - topLineSpace);
                borderPoints[1] = new PointF((pageSetup.ClientWidth) + headerBounds.X + rightLineSpace, pageBounds.Y - topLineSpace);
            }
            return borderPoints;
        }

        /// <summary>
        /// Searches upward from 8 points in whole-point steps for the largest size whose GDI+
        /// measured width still fits within the watermark's Width. The loop stops at the first size
        /// that does not fit. For example, with a width of 200, a measured 198 at 40 points and 203
        /// at 41 points, it returns 40. If even 8 points is too wide, it returns 8.
        /// </summary>
        float GetFontSize(TextWatermark textWatermark)
        {
            float actualFontSize = 8;
            float watermarkTextWidth = 0;
            watermarkTextWidth = textWatermark.Width;
            Bitmap bitmap = new Bitmap(1, 1);
            var watermarkTextSizeWidth = 0;

            float currentEmSize = 8;
            // The 1x1 bitmap exists only to give a Graphics object for MeasureString; nothing is
            // drawn on it.
            Graphics graph = Graphics.FromImage(bitmap);

            while (watermarkTextSizeWidth <= watermarkTextWidth)
            {
                Font currentFont = textWatermark.Document.FontSettings.GetFont(textWatermark.FontName, currentEmSize, FontStyle.Regular);

                // For a bold Arial Narrow font, this overwrites the watermark's own Text, turning
                // non-breaking spaces into ordinary spaces. The change persists after this method
                // returns, so later measuring and drawing see the replaced text.
                if(currentFont.Name == "Arial Narrow" && currentFont.Style == FontStyle.Bold)
                {
                    textWatermark.Text = textWatermark.Text.Replace(ControlChar.NonBreakingSpaceChar,ControlChar.SpaceChar);
                }
                // The cast truncates the measured width, so a width of 199.9 compares as 199
                // against the target.
                watermarkTextSizeWidth = (int)graph.MeasureString(textWatermark.Text, currentFont).Width;
                if (watermarkTextSizeWidth <= watermarkTextWidth)
                {
                    actualFontSize = currentEmSize;

                    currentEmSize = currentEmSize + 1;
                }
            }

            return actualFontSize;
        }
        /// <summary>
        /// Repositions the bounds through UpdateWaterMarkPosition first. With washout on, each
        /// pixel of a bitmap copy is brightened by ChangeColorBrightness with a factor of 0.8 and
        /// that copy is drawn. Without washout the original picture is drawn, and the bitmap copy
        /// goes unused.
        /// </summary>
        private void DrawImageWatermark(PictureWatermark pictureWatermark, RectangleF bounds, WPageSetup pageSetup)
        {

            Bitmap bitmap = new Bitmap(pictureWatermark.Picture);
            bounds = UpdateWaterMarkPosition(pictureWatermark.WordPicture, pageSetup, bounds);
            if (pictureWatermark.Washout)
            {
                for (int x = 0; x < bitmap.Width; x++)
                {
                    for (int y = 0; y < bitmap.Height; y++)
                    {
                        Color pixel = bitmap.GetPixel(x, y);
                        pixel = ChangeColorBrightness(pixel, 0.8f);
                        bitmap.SetPixel(x, y, pixel);
                    }
                }
                PdfImage washedPic = GetPdfImage(bitmap);
                // The integer casts truncate the bounds; for example, an X of 72.9 is drawn at 72.
                PDFGraphics.DrawImage(washedPic, new Rectangle((int)bounds.X, (int)bounds.Y, (int)bounds.Width, (int)bounds.Height));
                return;
            }
            PdfImage img = GetPdfImage(pictureWatermark.Picture);
            PDFGraphics.DrawImage(img, new Rectangle((int)bounds.X, (int)bounds.Y, (int)bounds.Width, (int)bounds.Height));
        }
        #endregion

        #region Checkbox Form Methods

        /// <summary>
        /// Adds an interactive checkbox field to the document's form at the widget's layout bounds.
        /// An empty name is replaced with a fixed default and written back to the checkbox, so
        /// every unnamed checkbox gets the same field name. Visibility follows Enabled, the tooltip
        /// comes from StatusBarHelp, and the fore and back colors come from the character format's
        /// text and highlight colors.
        /// </summary>
        internal void DrawEditableCheckbox(WCheckBox checkbox, LayoutedWidget ltWidget)
        {
            if (string.IsNullOrEmpty(checkbox.Name))
                checkbox.Name = "checkboxformfield";
            PdfCheckBoxField pdfcheckboxField = new PdfCheckBoxField(PDFGraphics.Page, checkbox.Name);
            pdfcheckboxField.Bounds = ltWidget.Bounds;
            pdfcheckboxField.Checked = checkbox.Checked;
            pdfcheckboxField.ToolTip = checkbox.StatusBarHelp;
            pdfcheckboxField.Visible = checkbox.Enabled;
            pdfcheckboxField.ForeColor = checkbox.CharacterFormat.TextColor;
            pdfcheckboxField.BackColor = checkbox.CharacterFormat.HighlightColor;
            pdfcheckboxField.BorderColor = new PdfColor(System.Drawing.Color.White);
            if (AutoTag)
                pdfcheckboxField.PdfTag = new PdfStructureElement(PdfTagType.Form);
            (this.PDFGraphics.Page as PdfPage).Document.Form.Fields.Add(pdfcheckboxField);
        }
        /// <summary>
        /// Draws the checkbox.
        /// </summary>
        /// <param name="checkbox">The checkbox.</param>
        /// <param name="ltWidget">The layouted widget.</param>
        internal void DrawCheckBox(WCheckBox checkbox, LayoutedWidget ltWidget)
        {
            // Draws a static box inset by the pen width on every side, so the 0.7 stroke stays
            // inside the layout bounds. For example, 10x10 bounds give an 8.6x8.6 square offset by
            // 0.7. A checked box adds both diagonals, forming an X.
            PdfPen pen = new PdfPen(new PdfColor(GetTextColor(checkbox.CharacterFormat)));
            pen.Width = 0.7f;
            RectangleF bounds = ltWidget.Bounds;

            RectangleF rect = new RectangleF(bounds.X + pen.Width, ltWidget.Bounds.Y + pen.Width
                                , ltWidget.Bounds.Width - pen.Width * 2, ltWidget.Bounds.Height - pen.Width * 2);

            PDFGraphics.DrawRectangle(pen, rect.X, rect.Y, rect.Width, rect.Height);
            if (checkbox.Checked)
            {
                PointF point = new PointF(rect.X, rect.Y);
                PointF point2 = new PointF(rect.Right, rect.Bottom);
                PDFGraphics.DrawLine(pen, point, point2);

                point = new PointF(rect.Right, rect.Top);
                point2 = new PointF(rect.Left, rect.Bottom);
                PDFGraphics.DrawLine(pen, point, point2);
            }
        }

        #endregion

        #region Shape Methods

        /// <summary>
        /// Resets the transform before and after drawing so the shape's geometry does not affect
        /// other content. The fill is drawn before the stroke so the outline stays visible on top
        /// of it.
        /// </summary>
        internal void DrawShape(Shape shape, LayoutedWidget ltWidget)
        {
            if (AutoTag)//TaggedPDF
            {
                // Saves the paragraph's current inline-item list on a stack and starts a new list
                // for widgets gathered while this shape is drawn.
                m_inlineItemsInPara.Push(m_inlineItemsof508Compliance);
                m_inlineItemsof508Compliance = new List<LayoutedWidget>();
            }
            RectangleF bounds = ltWidget.Bounds;
            ResetTransform();
            // Stroke color priority is LineFormat.Color, then ForeColor, then black.
            Color strokeColor = (shape.LineFormat.Color.IsEmpty) ? ((shape.LineFormat.ForeColor.IsEmpty) ? System.Drawing.Color.Black : shape.LineFormat.ForeColor) : shape.LineFormat.Color;
            PdfPen pdfpen = new PdfPen(new PdfColor(strokeColor));
            PdfStructureElement shapeTag = null;
            if (AutoTag)
            {
                shapeTag = new PdfStructureElement(PdfTagType.Figure);
                shapeTag.AlternateText = shape.AlternativeText;
                shapeTag.Title = shape.Title;
            }
            pdfpen.Width = shape.LineFormat.Weight;
            // GetGraphicsPath takes the pen by ref, so the pen used below may be a different
            // object from the one built here.
            PdfPath pdfpath = GetGraphicsPath(shape, bounds, ref pdfpen);
            pdfpath.PdfTag = shapeTag;
            // Handles a shape that produced no path and has exactly one non-positive dimension
            // (the XOR rules out the case where both are zero). That dimension is set to
            // DEF_DINOFFC_LISTTEXT_FACTOR and a rectangle is added, so the shape still gets a path
            // to draw. Horizontal rules are excluded.
            if (!(shape.IsHorizontalRule) && pdfpath.PointCount == 0 && ((bounds.Width <= 0) ^ (bounds.Height <= 0)))
            {
                if (bounds.Width <= 0)
                    bounds.Width = DEF_DINOFFC_LISTTEXT_FACTOR;
                else if (bounds.Height <= 0)
                    bounds.Height = DEF_DINOFFC_LISTTEXT_FACTOR;

                pdfpath.AddRectangle(bounds);
            }
            if (pdfpath.PointCount > 0)
            {

                //Drawing the fill
                if (shape.FillFormat.Fill && IsShapeNeedToBeFill(shape.AutoShapeType))
                {
                    // Fill color priority is FillFormat.Color, then ForeColor, then Empty. An
                    // Empty result skips the fill entirely.
                    Color fillColor = (shape.FillFormat.Color.IsEmpty) ? ((shape.FillFormat.ForeColor.IsEmpty) ? System.Drawing.Color.Empty : shape.FillFormat.ForeColor) : shape.FillFormat.Color;
                    //Considered only solidfill (R)
                    if (shape.FillFormat.FillType == FillType.FillGradient && shape.FillFormat.GradientFill != null && shape.FillFormat.GradientFill.GradientStops.Count > 0)
                    {
                        GradientStop stop = shape.FillFormat.GradientFill.GradientStops[shape.FillFormat.GradientFill.GradientStops.Count - 1];
                        fillColor = stop.Color;
                    }
                    if (fillColor != System.Drawing.Color.Empty)
                    {
                        PdfBrush brush = new PdfSolidBrush(new PdfColor(fillColor));
                        if (AutoTag)
                        {
                            // With tagging on, the brush is also attached to the path itself
                            // before the path is drawn.
                            pdfpath.Brush = brush;
                            PDFGraphics.DrawPath(brush, pdfpath);
                        }
                        else
                            PDFGraphics.DrawPath(brush, pdfpath);
                    }
                }
                //Drawing the line 
                if (shape.LineFormat.Line)
                {
                    //Handling DoubleLine
                    if (shape.LineFormat.Style == LineStyle.DoubleLine && ((shape.AutoShapeType == AutoShapeType.Line) || (shape.AutoShapeType == AutoShapeType.StraightConnector))
                        && !shape.FlipHorizantal && !shape.FlipVertical && !IsArrowPreserved(shape))
                    {
                        DrawLineShapeBasedOnLineType(shape, bounds, pdfpen);
                    }
                    else
                        PDFGraphics.DrawPath(pdfpen, pdfpath);
                }
            }
            else if (AutoTag)
            {
                // With tagging on and an empty path, the pen is attached and the empty path is
                // still drawn, so the path carrying shapeTag is still handed to the PDF graphics.
                pdfpath.Pen = pdfpen;
                PDFGraphics.DrawPath(pdfpen, pdfpath);
            }
            ResetTransform();
        }

        /// <summary>
        /// Divides the width of the caller's pen by three, then draws the line once at its original
        /// points and again shifted right by two new widths. For example, a weight of 3 gives two
        /// 1-point strokes with their centers 2 apart along x. The pen passed in is modified, not a
        /// copy. The method reads pt[0] and pt[1], so GetLinePointsBasedOnFlip must return at least
        /// two points.
        /// </summary>
        private void DrawLineShapeBasedOnLineType(Shape shape, RectangleF bounds, PdfPen pen)
        {
            //Changing the width for drawing the line
            pen.Width = pen.Width / 3;
            PdfPath Dpath = new PdfPath();
            PointF[] pt = GetLinePointsBasedOnFlip(shape, bounds);
            Dpath.AddLines(pt);
            PDFGraphics.DrawPath(pen, Dpath);
            PointF pt1 = pt[0];
            PointF pt2 = pt[1];
            //Moving the Points in X-axis based on width
            pt1.X += (pen.Width * 2);
            pt2.X += (pen.Width * 2);
            pt[0] = pt1;
            pt[1] = pt2;


            //Creating another Path
            PdfPath DoublePath = new PdfPath();
            DoublePath.AddLines(pt);
            PDFGraphics.DrawPath(pen, DoublePath);
        }
        /// <summary>
        /// Returns true when either end uses a triangle or open arrowhead; any other arrowhead
        /// style at both ends returns false. DrawShape uses the result to keep arrowed lines on the
        /// normal path stroke.
        /// </summary>
        private bool IsArrowPreserved(Shape shape)
        {
            ArrowheadStyle arrowEnd = shape.LineFormat.EndArrowheadStyle;
            if (arrowEnd == ArrowheadStyle.ArrowheadTriangle || arrowEnd == ArrowheadStyle.ArrowheadOpen)
                return true;

            ArrowheadStyle arrowBegin = shape.LineFormat.BeginArrowheadStyle;
            if (arrowBegin == ArrowheadStyle.ArrowheadTriangle || arrowBegin == ArrowheadStyle.ArrowheadOpen)
                return true;

            return false;
        }
        /// <summary>
        /// Line, ElbowConnector and StraightConnector are never filled; every other shape type is.
        /// </summary>
        private bool IsShapeNeedToBeFill(AutoShapeType shapeType)
        {
            switch (shapeType)
            {
                case AutoShapeType.Line:
                case AutoShapeType.ElbowConnector:
                case AutoShapeType.StraightConnector:
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Builds a System.Drawing matrix that mirrors about the bounds' center and then rotates
        /// about that center by ang degrees. The steps are appended, so the vertical flip applies
        /// first, then the horizontal flip, then the rotation.
        /// </summary>
        private Matrix GetTransformMatrix(RectangleF bounds, float ang, bool flipH, bool flipV)
        {
            Matrix m = new Matrix();
            Matrix mf_v = new Matrix(1, 0, 0, -1, 0, 0);
            Matrix mf_h = new Matrix(-1, 0, 0, 1, 0, 0);
            PointF centerpoint = new PointF(bounds.X + bounds.Width / 2, bounds.Y + bounds.Height / 2);
            if (flipV)
            {
                m.Multiply(mf_v, MatrixOrder.Append);
                // Scaling by -1 and then translating by twice the center reflects about the center
                // line. For example, with a center y of 125, y = 110 maps to -110 + 250 = 140, the
                // same 15 units on the other side.
                m.Translate(0, centerpoint.Y * 2, MatrixOrder.Append);
            }
            if (flipH)
            {
                m.Multiply(mf_h, MatrixOrder.Append);
                m.Translate(centerpoint.X * 2, 0, MatrixOrder.Append);
            }
            m.RotateAt(ang, centerpoint, MatrixOrder.Append);
            return m;
        }
        #endregion
    }
}
