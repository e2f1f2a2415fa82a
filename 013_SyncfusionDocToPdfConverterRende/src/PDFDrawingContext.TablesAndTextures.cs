/*
 * Paints table and cell shading and outer table borders onto the PDF graphics while layouted
 * widgets are drawn. DrawTable fills the table background and draws its four outer borders only
 * when cell spacing is positive. In every case it then marks the first layouted row as first on
 * the page, and marks the last row and each of that row's children as last on the page.
 * DrawTableCell fills each cell inside its padded bounds, clipping when the bounds need it. Both
 * route textured fills through DrawTextureStyle, which blends fore and back colors for percent
 * styles (GetForeColor, GetColorValue) and hands the rest to FillTexture's solid or hatch brushes.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.Linq;
using Syncfusion.DocIO;
using Syncfusion.DocIO.DLS;
using Syncfusion.DocIO.DLS.Rendering;
using Syncfusion.Layouting;
using Syncfusion.Pdf.Graphics;
using Syncfusion.Pdf;

namespace Syncfusion.DocToPdfConverter.Rendering
{
    internal partial class PDFDrawingContext : DocumentLayouter
    {
        #region Methods

        /// <summary>
        /// Draws the table.
        /// </summary>
        /// <param name="table">The table.</param>
        /// <param name="ltWidget">The lt widget.</param>
        internal virtual void DrawTable(WTable table, LayoutedWidget ltWidget)
        {
            // Table-level background and outer borders are drawn here only when cell spacing is
            // positive; with zero spacing this whole block is skipped and only the page flags
            // below are set.
            if (table.TableFormat.CellSpacing > 0)
            {
                RectangleF bounds = ltWidget.Bounds;

                // Each side's settings become a CellBorder carrying type, color, rendering width
                // and line width; the border drawing below reads rendering widths from these
                // values.
                Borders borders = table.TableFormat.Borders;

                //Left border info
                Syncfusion.Layouting.CellLayoutInfo.CellBorder left = new Syncfusion.Layouting.CellLayoutInfo.CellBorder(borders.Left.BorderType, borders.Left.Color, borders.Left.GetLineWidthValue(), borders.Left.LineWidth);
                //Right border info
                Syncfusion.Layouting.CellLayoutInfo.CellBorder right = new Syncfusion.Layouting.CellLayoutInfo.CellBorder(borders.Right.BorderType, borders.Right.Color, borders.Right.GetLineWidthValue(), borders.Right.LineWidth);
                //Top border info
                Syncfusion.Layouting.CellLayoutInfo.CellBorder top = new Syncfusion.Layouting.CellLayoutInfo.CellBorder(borders.Top.BorderType, borders.Top.Color, borders.Top.GetLineWidthValue(), borders.Top.LineWidth);
                //Bottom border info
                Syncfusion.Layouting.CellLayoutInfo.CellBorder bottom = new Syncfusion.Layouting.CellLayoutInfo.CellBorder(borders.Bottom.BorderType, borders.Bottom.Color, borders.Bottom.GetLineWidthValue(), borders.Bottom.LineWidth);

                if (borders.Left.IsBorderDefined && left.RenderingLineWidth != 0)
                {
                    bounds.X += left.RenderingLineWidth / 2;
                    bounds.Width -= left.RenderingLineWidth / 2;
                }
                //Right border info
                if (borders.Right.IsBorderDefined && right.RenderingLineWidth != 0)
                    bounds.Width -= right.RenderingLineWidth / 2;

                //Top border info
                if (borders.Top.IsBorderDefined && top.RenderingLineWidth != 0)
                {
                    bounds.Y += top.RenderingLineWidth / 2;
                    bounds.Height -= top.RenderingLineWidth / 2;
                }

                // A texture takes precedence over a plain back color, and either fill covers the
                // full layouted table bounds.
                if (table.TableFormat.TextureStyle != TextureStyle.TextureNone)
                    DrawTextureStyle(table.TableFormat.TextureStyle, table.TableFormat.ForeColor, table.TableFormat.BackColor, ltWidget.Bounds);
                else if (!table.TableFormat.BackColor.IsEmpty)
                    this.PDFGraphics.DrawRectangle(new PdfSolidBrush(table.TableFormat.BackColor), ltWidget.Bounds);

                // Border positions are computed from the unadjusted layouted bounds.
                bounds = ltWidget.Bounds;

                //Left border
                if (table.TableFormat.Borders.Left.IsBorderDefined && left.BorderType != BorderStyle.Cleared && left.BorderType != BorderStyle.None)
                {
                    //Draws single line for outer row
                    //Get first row in the table
                    float leftX = bounds.Left + ((table.Rows[0] as IWidget).LayoutInfo as RowLayoutInfo).Paddings.Left;
                    // The left border is a vertical line spanning the table height, shifted right
                    // by the first row's left padding.
                    DrawBorder(left, new PointF(leftX, bounds.Top), new PointF(leftX, bounds.Bottom));
                }
                //Right border
                if (borders.Right.IsBorderDefined && right.BorderType != BorderStyle.Cleared && right.BorderType != BorderStyle.None)
                {
                    // The right border runs along the right edge for the full table height.
                    DrawBorder(right, new PointF(bounds.Right, bounds.Top), new PointF(bounds.Right, bounds.Bottom));
                }
                //Top border
                if (borders.Top.IsBorderDefined && top.BorderType != BorderStyle.Cleared && top.BorderType != BorderStyle.None)
                {
                    //Draws single line for outer row
                    float leftX = bounds.Left + ((table.Rows[0] as IWidget).LayoutInfo as RowLayoutInfo).Paddings.Left - left.RenderingLineWidth / 2;
                    // The horizontal line reaches half the side border widths past each vertical
                    // line so the corners meet. For example, left and right widths of 2 extend it
                    // by 1 on each side.
                    float rightX = bounds.Right + right.RenderingLineWidth / 2;
                    // Moving y down by half the top width keeps the stroke inside the table; a
                    // width of 2 puts y at Top + 1.
                    float y = bounds.Top + top.RenderingLineWidth / 2;
                    DrawBorder(top, new PointF(leftX, y), new PointF(rightX, y));
                }
                //Bottom border
                if (borders.Bottom.IsBorderDefined && bottom.BorderType != BorderStyle.Cleared && bottom.BorderType != BorderStyle.None)
                {
                    //Draws single line for outer row
                    float leftX = bounds.Left + ((table.Rows[0] as IWidget).LayoutInfo as RowLayoutInfo).Paddings.Left - left.RenderingLineWidth / 2;
                    float rightX = bounds.Right + right.RenderingLineWidth / 2;
                    // The bottom line is moved up by half its width so it stays inside the bottom
                    // edge.
                    float y = bounds.Bottom - bottom.RenderingLineWidth / 2;
                    DrawBorder(bottom, new PointF(leftX, y), new PointF(rightX, y));
                }
            }
            // These flags are set whether or not cell spacing is positive. The first child row's
            // layout info is flagged as first on the page; the last row widget is flagged as last.
            if ((ltWidget.ChildWidgets as List<LayoutedWidget>).Count > 0)
            {
                (ltWidget.ChildWidgets as List<LayoutedWidget>)[0].Widget.LayoutInfo.IsFirstItemInPage = true;
                (ltWidget.ChildWidgets as List<LayoutedWidget>)[(ltWidget.ChildWidgets as List<LayoutedWidget>).Count - 1].IsLastItemInPage = true;
                // Every child of the last row is also flagged as last on the page.
                for (int i = 0; i < ((ltWidget.ChildWidgets as List<LayoutedWidget>)[(ltWidget.ChildWidgets as List<LayoutedWidget>).Count - 1].ChildWidgets as List<LayoutedWidget>).Count; i++)
                {
                    ((ltWidget.ChildWidgets as List<LayoutedWidget>)[(ltWidget.ChildWidgets as List<LayoutedWidget>).Count - 1].ChildWidgets as List<LayoutedWidget>)[i].IsLastItemInPage = true;
                }
            }
            return;
        }
        /// <summary>
        /// Draws the table row.
        /// </summary>
        /// <param name="row">The row.</param>
        /// <param name="ltWidget">The lt widget.</param>
        internal virtual void DrawTableRow(WTableRow row, LayoutedWidget ltWidget)
        {

        }
        /// <summary>
        /// Draws the table cell.
        /// </summary>
        /// <param name="cell">The cell.</param>
        /// <param name="ltWidget">The lt widget.</param>
        internal virtual void DrawTableCell(WTableCell cell, LayoutedWidget ltWidget)
        {
            // For 508 compliance
            if (AutoTag)
            {
                // Saves the current inline-item list on the stack and starts an empty one, so the
                // items inside this cell are collected apart from the enclosing paragraph's items.
                m_inlineItemsInPara.Push(m_inlineItemsof508Compliance);
                m_inlineItemsof508Compliance = new List<LayoutedWidget>();
            }
            // End of 508 compliance
            CellLayoutInfo cellInfo = ltWidget.Widget.LayoutInfo as CellLayoutInfo;
            // Cells that continue a vertical merge are not filled, and neither are cells whose
            // owner widget is not a table row.
            if (!cellInfo.IsRowMergeContinue && ltWidget.Owner.Widget is WTableRow)
            {
                RectangleF bounds = ltWidget.Bounds;

                // The fill area is inset by each positive padding, so the shading sits inside the
                // cell padding.
                if (cellInfo.Paddings.Left > 0)
                {
                    bounds.X += cellInfo.Paddings.Left;
                    bounds.Width -= cellInfo.Paddings.Left;
                }
                if (cellInfo.Paddings.Right > 0)
                    bounds.Width -= cellInfo.Paddings.Right;

                if (cellInfo.Paddings.Top > 0)
                {
                    //Restricts the top padding of header row of Header section
                    bool isHeaderRow = ltWidget.Owner != null && ltWidget.Owner.Owner != null && (ltWidget.Owner.Owner.ChildWidgets as List<LayoutedWidget>).IndexOf(ltWidget.Owner) == 0;
                    // A row is treated as a header row when it is the first child of its owner.
                    // Such a row uses the plain TopPadding, and any other row uses
                    // UpdatedTopPadding.
                    bounds.Y += isHeaderRow ? cellInfo.TopPadding : cellInfo.UpdatedTopPadding;
                    bounds.Height -= isHeaderRow ? cellInfo.TopPadding : cellInfo.UpdatedTopPadding;
                }
                bool isNeedToClip = false;
                // Clipping is considered only when there is a texture or a back color to paint.
                if (!(cell.TextureStyle == TextureStyle.TextureNone && cell.CellFormat.BackColor.IsEmpty))
                {
                    if (IsNeedToClip(bounds))
                    {
                        isNeedToClip = true;
                        //Charts and images in header and footer need to be clipped.
                        RectangleF currentClipBounds = this.ClipBoundsContainer.Peek();
                        WTable table;
                        // Outside Word 2013 compatibility mode, a table inside a text box narrows
                        // the clip region through TextboxClipBounds.
                        if (cell.Document.Settings.CompatibilityMode != CompatibilityMode.Word2013 && IsTableInTextBox(cell))
                        {
                            table = cell.OwnerRow.OwnerTable;
                            currentClipBounds = TextboxClipBounds(table, currentClipBounds);
                        }
                        SetClip(currentClipBounds);
                    }
                }
                if (cell.TextureStyle != TextureStyle.TextureNone)
                    DrawTextureStyle(cell.CellFormat.TextureStyle, cell.CellFormat.ForeColor, cell.CellFormat.BackColor, bounds);
                else if (!cell.CellFormat.BackColor.IsEmpty)
                    this.PDFGraphics.DrawRectangle(GetPDFBrush(cell.CellFormat.BackColor), bounds);
                // The clip is reset only when this method set it, so the clip state stays
                // balanced.
                if (isNeedToClip)
                    ResetClip();
            }
        }

        //Text box have a back ground picture or not while checking clip bounds.
        internal bool IsTexBoxHaveBackgroundPicture(WTextBox textbox)
        {
            // True only when the text box fill has a picture assigned.
            if (textbox.TextBoxFormat.FillEfects.Picture != null)
                return true;
            else
                return false;
        }

        internal void DrawTextureStyle(TextureStyle textureStyle, Color foreColor, Color backColor, RectangleF bounds)
        {
            // An empty back color is treated as white, so the blending and the hatch brushes
            // always get a concrete background.
            if (backColor.IsEmpty)
                backColor = Color.White;
            // The percentage is read from the enum name: "Texture" and "Percent" are removed and
            // "Pt" becomes a decimal point. For example, a name such as Texture12Pt5Percent yields
            // "12.5", which is parsed culture-invariantly.
            if (textureStyle.ToString().Contains("Percent"))
            {
                string percentMsg = textureStyle.ToString().Replace("Texture", "").Replace("Percent", "").Replace("Pt", ".");
                float percent = float.Parse(percentMsg, System.Globalization.CultureInfo.InvariantCulture);
                //Gets a color that is fully saturated with the specified percent between fore color and back color.
                Color textureColor = GetForeColor(foreColor, backColor, percent);

                // Percent styles are painted as one solid rectangle in the blended color rather
                // than as a hatch pattern.
                this.PDFGraphics.DrawRectangle(GetPDFBrush(textureColor), bounds);
            }
            // FillTexture is called for every style. Percent styles and TextureNone match none of
            // its cases, so for them it draws nothing more.
            FillTexture(textureStyle, foreColor, backColor, bounds);
        }
        private Color GetForeColor(Color foreColor, Color backColor, float percent)
        {
            int ColorREffect = 0;
            int ColorGEffect = 0;
            int ColorBEffect = 0;

            ColorREffect = GetColorValue(foreColor.R, backColor.R, percent, foreColor.IsEmpty, backColor.IsEmpty);
            ColorGEffect = GetColorValue(foreColor.G, backColor.G, percent, foreColor.IsEmpty, backColor.IsEmpty);
            ColorBEffect = GetColorValue(foreColor.B, backColor.B, percent, foreColor.IsEmpty, backColor.IsEmpty);

            // The blended color is built from the three computed channels only, so the result is
            // fully opaque.
            foreColor = Color.FromArgb(ColorREffect, ColorGEffect, ColorBEffect);
            return foreColor;
        }
        private int GetColorValue(int foreColorValue, int backColorValue, float percent, bool isForeColorEmpty, bool isBackColorEmpty)
        {
            int ColorValue = 0;
            // At 100 percent the fore channel is returned unchanged, whichever colors are empty.
            if (percent == 100)
            {
                ColorValue = foreColorValue;
            }
            else
            {
                //If Fore color is empty and Back color is empty, ForeColor value is calculated based on the percentage.
                if (isForeColorEmpty && isBackColorEmpty)
                {
                    // With both colors empty the result is a gray that darkens as the percent
                    // rises. For example, 25 percent gives round(255 × 0.75) = 191.
                    ColorValue = (int)Math.Round(255 * (1 - (percent / 100)));
                }
                else if (isForeColorEmpty)
                {
                    // With only the fore color empty, the back channel is scaled down by the
                    // percent.
                    ColorValue = (int)Math.Round(backColorValue * (1 - (percent / 100)));
                }
                else if (isBackColorEmpty)
                {
                    // With only the back color empty, the fore channel is scaled by the percent.
                    // Calls coming through DrawTextureStyle never reach this branch, because an
                    // empty back color was already replaced by white.
                    ColorValue = (int)Math.Round(foreColorValue * (percent / 100));
                }
                else
                {
                    // This interpolates linearly from back to fore, rounding each term separately.
                    // For example, back 255, fore 0 and 25 percent give 255 + 0 − round(63.75) =
                    // 255 − 64 = 191.
                    ColorValue = backColorValue + (int)Math.Round(foreColorValue * (percent / 100)) - (int)Math.Round(backColorValue * (percent / 100));
                }
            }
            return ColorValue;
        }
        private void FillTexture(TextureStyle textureStyle, Color foreColor, Color backColor, RectangleF bounds)
        {
            // An empty fore color is replaced by black or white. For the solid style the choice
            // tests the fore color itself. For every other style it gives black on a not-very-dark
            // back color and white otherwise, so the hatch contrasts with its background.
            if (foreColor.IsEmpty)
            {
                if (textureStyle == TextureStyle.TextureSolid)
                {
                    foreColor = WordColor.IsNotVeryDarkColor(foreColor) ? Color.White : Color.Black;
                }
                else
                {
                    foreColor = WordColor.IsNotVeryDarkColor(backColor) ? Color.Black : Color.White;
                }
            }
            // Dark and light texture variants map to the dark and light hatch styles. Both
            // diagonal-cross textures share PdfHatchStyle.DiagonalCross, and the dark horizontal
            // texture uses plain Horizontal. Styles not listed draw nothing.
            switch (textureStyle)
            {
                case TextureStyle.TextureSolid:
                    // A solid texture fills the bounds entirely with the fore color and ignores
                    // the back color.
                    this.PDFGraphics.DrawRectangle(GetPDFBrush(foreColor), bounds);
                    break;
                case TextureStyle.TextureCross:
                    this.PDFGraphics.DrawRectangle(new PdfHatchBrush(PdfHatchStyle.Cross, foreColor, backColor), bounds);
                    break;
                case TextureStyle.TextureDarkDiagonalCross:
                    this.PDFGraphics.DrawRectangle(new PdfHatchBrush(PdfHatchStyle.DiagonalCross, foreColor, backColor), bounds);
                    break;
                case TextureStyle.TextureDarkDiagonalDown:
                    this.PDFGraphics.DrawRectangle(new PdfHatchBrush(PdfHatchStyle.DarkDownwardDiagonal, foreColor, backColor), bounds);
                    break;
                case TextureStyle.TextureDarkDiagonalUp:
                    this.PDFGraphics.DrawRectangle(new PdfHatchBrush(PdfHatchStyle.DarkUpwardDiagonal, foreColor, backColor), bounds);
                    break;
                case TextureStyle.TextureDarkHorizontal:
                    this.PDFGraphics.DrawRectangle(new PdfHatchBrush(PdfHatchStyle.Horizontal, foreColor, backColor), bounds);
                    break;
                case TextureStyle.TextureDarkVertical:
                    this.PDFGraphics.DrawRectangle(new PdfHatchBrush(PdfHatchStyle.DarkVertical, foreColor, backColor), bounds);
                    break;
                case TextureStyle.TextureDiagonalCross:
                    this.PDFGraphics.DrawRectangle(new PdfHatchBrush(PdfHatchStyle.DiagonalCross, foreColor, backColor), bounds);
                    break;
                case TextureStyle.TextureDiagonalDown:
                    this.PDFGraphics.DrawRectangle(new PdfHatchBrush(PdfHatchStyle.LightDownwardDiagonal, foreColor, backColor), bounds);
                    break;
                case TextureStyle.TextureDiagonalUp:
                    this.PDFGraphics.DrawRectangle(new PdfHatchBrush(PdfHatchStyle.LightUpwardDiagonal, foreColor, backColor), bounds);
                    break;
                case TextureStyle.TextureHorizontal:
                    this.PDFGraphics.DrawRectangle(new PdfHatchBrush(PdfHatchStyle.LightHorizontal, foreColor, backColor), bounds);
                    break;
                case TextureStyle.TextureVertical:
                    this.PDFGraphics.DrawRectangle(new PdfHatchBrush(PdfHatchStyle.LightVertical, foreColor, backColor), bounds);
                    break;
            }
        }
        #endregion
    }
}
