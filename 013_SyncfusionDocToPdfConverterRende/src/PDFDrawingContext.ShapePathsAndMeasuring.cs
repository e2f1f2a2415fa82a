/*
 * Turns document auto shapes into PDF paths, and measures images, picture bullets and text runs
 * for layout. GetGraphicsPath builds a ShapePath from the shape's bounds and guide, then picks a
 * path builder by AutoShapeType. Most cases return a path for the caller to draw. The smiley face,
 * arc and horizontal scroll cases instead fill and stroke on PDFGraphics themselves and return an
 * empty path, and the bent connector case may change PDFGraphics.Transform. The MeasureString
 * overloads chain from three to five to six arguments; the six-argument form normalizes the text,
 * swaps fonts and measures, then adjusts for small caps, scaling, character spacing and the Arial
 * Unicode MS line height computed by GetExceededLineHeightForArialUnicodeMSFont.
 */
using System;
using System.Drawing;
using System.Text;
using Syncfusion.DocIO;
using Syncfusion.DocIO.DLS;
using Syncfusion.DocIO.DLS.Rendering;
using Syncfusion.Pdf;
using Syncfusion.Pdf.Graphics;
using Syncfusion.DocIO.Rendering;

namespace Syncfusion.DocToPdfConverter.Rendering
{
    internal partial class PDFDrawingContext : DocumentLayouter
    {
        /// <summary>
        /// Gets the graphics path.
        /// </summary>
        /// <param name="shape">The shape.</param>
        /// <param name="bounds">The bounds.</param>
        /// <param name="pen">The pen.</param>
        /// <returns></returns>
        private PdfPath GetGraphicsPath(Shape shape, RectangleF bounds, ref PdfPen pen)
        {
            // Built for every shape, even the cases that draw straight from bounds, because most
            // cases below only delegate to one of its builders, which work from these bounds and
            // the shape's guide.
            ShapePath shapePath = new ShapePath(bounds, shape.ShapeGuide);
           
            // Starts empty. The default case and the cases that break out of the switch return
            // this object, so callers get an empty path for the smiley face, arc and horizontal
            // scroll, which are drawn here directly.
            PdfPath graphicsPath = new PdfPath();          
            switch (shape.AutoShapeType)
            {

                // Rectangles and text boxes share one path that covers the bounds exactly, with no
                // guide values involved.
                case AutoShapeType.Rectangle:
                case AutoShapeType.TextBox:
                    {
                        graphicsPath.AddRectangle(bounds);
                        return graphicsPath;
                    }
                case AutoShapeType.RoundedRectangle:
                    {
                        return shapePath.GetRoundedRectanglePath();
                    }
                case AutoShapeType.Snip1Rectangle:
                    {
                        return shapePath.GetSnipSingleCornerRectanglePath();
                    }
                case AutoShapeType.Snip2SameRectangle:
                    {
                        return shapePath.GetSnipSameSideCornerRectanglePath();
                    }
                case AutoShapeType.Snip2DiagonalRectangle:
                    {
                        return shapePath.GetSnipDiagonalCornerRectanglePath();
                    }
                case AutoShapeType.SnipRoundRectangle:
                    {
                        return shapePath.GetSnipAndRoundSingleCornerRectanglePath();
                    }
                case AutoShapeType.Round1Rectangle:
                    {
                        return shapePath.GetRoundSingleCornerRectanglePath();
                    }
                case AutoShapeType.Round2SameRectangle:
                    {
                        return shapePath.GetRoundSameSideCornerRectanglePath();
                    }
                case AutoShapeType.Round2DiagonalRectangle:
                    {
                        return shapePath.GetRoundDiagonalCornerRectanglePath();
                    }
                // Plain and double-headed line arrows are built here from their endpoints, not
                // from a ShapePath builder.
                case AutoShapeType.Arrow:
                case AutoShapeType.DoubleArrow:
                    {
                        // The width change is made on the pen object the caller passed in, so it
                        // still holds after this method returns: a 0.25 wide pen becomes 1 for
                        // this and any later drawing with it.
                        if (pen.Width < 1)
                        {
                            pen.Width = 1;
                        }
                        bool isArrowDrawn = false;
                        // The endpoints already account for horizontal and vertical flips, so the
                        // path needs no extra transform.
                        PointF[] actualLines = GetLinePointsBasedOnFlip(shape, bounds);
                        // DrawArrowHead can add to graphicsPath and reports through isArrowDrawn
                        // whether it handled the line. Only when it did not are the flipped points
                        // added as a plain polyline, so the line is never added twice.
                        DrawArrowHead(shape, pen, bounds, ref isArrowDrawn, ref graphicsPath, actualLines);
                        if (!isArrowDrawn)
                            graphicsPath.AddLines(actualLines);
                        return graphicsPath;
                    }
                // Bent connectors get their flip from a graphics transform rather than from the
                // path points.
                case AutoShapeType.BentConnector:
                    {
                        graphicsPath = shapePath.GetBentConnectorPath();
                        // The transform is set on the shared PDFGraphics with rotation 0 and the
                        // two flip flags. This changes graphics state, not just the returned path,
                        // so it affects what is drawn afterward until Transform is set again.
                        if (shape.FlipVertical || shape.FlipHorizantal)                            
                            PDFGraphics.Transform = GetTransformMatrix(bounds, 0, shape.FlipHorizantal, shape.FlipVertical);
                        return graphicsPath;
                    }
                case AutoShapeType.CurvedConnector:
                    {
                        return shapePath.GetCurvedConnectorPath();
                    }
                case AutoShapeType.Circle:
                    {
                        graphicsPath.AddEllipse(bounds);
                        return graphicsPath;
                    }
                // The right angle sits at the bottom-left corner. For bounds (0, 0, 100, 50) the
                // points are (0, 50), (0, 0) and (100, 50), and CloseFigure adds the hypotenuse
                // edge back to the start.
                case AutoShapeType.RightTriangle:
                    {
                        PointF[] trianglePoints = new PointF[]{  
                                                                 new PointF(bounds.X,bounds.Bottom),
                                                                 new PointF(bounds.X,bounds.Y),
                                                                 new PointF(bounds.Right,bounds.Bottom)
                                                             };
                        graphicsPath.AddLines(trianglePoints);
                        graphicsPath.CloseFigure();
                        return graphicsPath;
                    }
                case AutoShapeType.IsoscelesTriangle:
                    {
                        return shapePath.GetTrianglePath();
                    }
                case AutoShapeType.Parallelogram:
                case AutoShapeType.FlowChartData:
                    {
                        return shapePath.GetParallelogramPath();
                    }
                case AutoShapeType.Trapezoid:
                    {
                        // A trapezoid flagged Is2007Shape uses the manual-operation flowchart
                        // outline; any other trapezoid uses the trapezoid builder.
                        if (shape.Is2007Shape)
                        {
                            return shapePath.GetFlowChartManualOperationPath();
                        }
                        return shapePath.GetTrapezoidPath();
                    }
                // Diamonds and decision boxes join the midpoints of the four edges in the order
                // left, top, right, bottom. For bounds (10, 20, 100, 60) that gives (10, 50), (60,
                // 20), (110, 50), (60, 80). The case breaks instead of returning, so the final
                // return hands back this filled-in path.
                case AutoShapeType.Diamond:
                case AutoShapeType.FlowChartDecision:
                    {
                        PointF[] trianglePoints = new PointF[] {
                                                                new PointF(bounds.X,bounds.Y+bounds.Height/2f),
                                                                new PointF(bounds.X+bounds.Width/2f,bounds.Y),
                                                                new PointF(bounds.Right,bounds.Y+bounds.Height/2f),
                                                                new PointF(bounds.X+bounds.Width/2f,bounds.Bottom)
                                                               };
                        graphicsPath.AddLines(trianglePoints);
                        graphicsPath.CloseFigure();
                        break;
                    }
                case AutoShapeType.RegularPentagon:
                    {
                        return shapePath.GetRegularPentagonPath();
                    }
                case AutoShapeType.Hexagon:
                    {
                        return shapePath.GetHexagonPath();
                    }
                case AutoShapeType.Heptagon:
                    {
                        return shapePath.GetHeptagonPath();
                    }
                case AutoShapeType.Octagon:
                    {
                        return shapePath.GetOctagonPath();
                    }
                case AutoShapeType.Decagon:
                    {
                        return shapePath.GetDecagonPath();
                    }
                case AutoShapeType.Dodecagon:
                    {
                        return shapePath.GetDodecagonPath();
                    }
                case AutoShapeType.Pie:
                    {
                        return shapePath.GetPiePath();
                    }
                case AutoShapeType.Chord:
                    {
                        return shapePath.GetChordPath();
                    }
                case AutoShapeType.Teardrop:
                    {
                        return shapePath.GetTearDropPath();
                    }
                case AutoShapeType.Frame:
                    {
                        return shapePath.GetFramePath();
                    }
                case AutoShapeType.HalfFrame:
                    {
                        return shapePath.GetHalfFramePath();
                    }
                case AutoShapeType.L_Shape:
                    {
                        return shapePath.GetL_ShapePath();
                    }
                case AutoShapeType.DiagonalStripe:
                    {
                        return shapePath.GetDiagonalStripePath();
                    }
                case AutoShapeType.Cross:
                    {
                        return shapePath.GetCrossPath();
                    }
                case AutoShapeType.Plaque:
                    {
                        return shapePath.GetPlaquePath();
                    }
                case AutoShapeType.Can:
                    {
                        return shapePath.GetCanPath();
                    }
                case AutoShapeType.Cube:
                    {
                        return shapePath.GetCubePath();
                    }
                case AutoShapeType.Bevel:
                    {
                        return shapePath.GetBevelPath();
                    }
                case AutoShapeType.Donut:
                    {
                        return shapePath.GetDonutPath();
                    }
                case AutoShapeType.NoSymbol:
                    {
                        return shapePath.GetNoSymbolPath();
                    }
                case AutoShapeType.Block:
                    {
                        return shapePath.GetBlockArcPath();
                    }
                case AutoShapeType.FoldedCorner:
                    {
                        return shapePath.GetFoldedCornerPath();
                    }
                // The smiley face comes back as several sub-paths, and each is filled and stroked
                // here in array order, so the returned path is empty.
                case AutoShapeType.SmileyFace:
                    {
                        PdfPath[] smilePaths = shapePath.GetSmileyFacePath();
                        int index = 0;
                        // The fill colour is FillFormat.Color, or ForeColor if that is empty, or
                        // Color.Empty if both are. A gradient fill with at least one stop
                        // overrides this with the last stop's colour.
                        Color smileyColor = shape.FillFormat.Color.IsEmpty ? (!shape.FillFormat.ForeColor.IsEmpty ? shape.FillFormat.ForeColor : Color.Empty) : shape.FillFormat.Color;
                        if (shape.FillFormat.FillType == Syncfusion.DocIO.DLS.FillType.FillGradient && shape.FillFormat.GradientFill != null
                            && shape.FillFormat.GradientFill.GradientStops.Count > 0)
                            smileyColor = shape.FillFormat.GradientFill.GradientStops[shape.FillFormat.GradientFill.GradientStops.Count - 1].Color;
                        foreach (PdfPath smilePath in smilePaths)
                        {
                            // Only at the third sub-path is the colour passed through
                            // ChangeColorBrightness with -0.2. Because the variable is reassigned,
                            // that adjusted colour also stays for every later sub-path.
                            if (index == 2)
                                smileyColor = ChangeColorBrightness(smileyColor, -0.2f);
                            index++;
                            // With no colour each sub-path is stroked only. The fill is drawn
                            // before the stroke so the outline stays on top of it.
                            if (smileyColor != Color.Empty)
                            {                                
                                PdfSolidBrush solidBrush = new PdfSolidBrush(smileyColor);
                                PDFGraphics.DrawPath(solidBrush, smilePath);
                            }
                            PDFGraphics.DrawPath(pen, smilePath);
                        }
                        break;
                    }
                case AutoShapeType.Heart:
                    {
                        return shapePath.GetHeartPath();
                    }
                case AutoShapeType.LightningBolt:
                    {
                        return shapePath.GetLightningBoltPath();
                    }
                case AutoShapeType.Sun:
                    {
                        return shapePath.GetSunPath();
                    }
                case AutoShapeType.Moon:
                    {
                        return shapePath.GetMoonPath();
                    }
                case AutoShapeType.Cloud:
                    {
                        return shapePath.GetCloudPath();
                    }
                // GetArcPath returns at least two paths. Index 1 is filled with the colour chosen
                // the same way as for the smiley face, and index 0 is stroked afterward. Nothing
                // is added to graphicsPath, so the caller gets an empty path.
                case AutoShapeType.Arc:
                    {
                        PdfPath[] arcPath = shapePath.GetArcPath();
                        Color arcSmileyColor = shape.FillFormat.Color.IsEmpty ? (!shape.FillFormat.ForeColor.IsEmpty ? shape.FillFormat.ForeColor : Color.Empty) : shape.FillFormat.Color;
                        if (shape.FillFormat.FillType == Syncfusion.DocIO.DLS.FillType.FillGradient && shape.FillFormat.GradientFill != null
                            && shape.FillFormat.GradientFill.GradientStops.Count > 0)
                            arcSmileyColor = shape.FillFormat.GradientFill.GradientStops[shape.FillFormat.GradientFill.GradientStops.Count - 1].Color;
                        if (arcSmileyColor != Color.Empty)
                        {
                            PdfSolidBrush solidBrush = new PdfSolidBrush(arcSmileyColor);
                            PDFGraphics.DrawPath(solidBrush, arcPath[1]);
                        }
                        PDFGraphics.DrawPath(pen, arcPath[0]);
                        break;
                    }
                case AutoShapeType.DoubleBracket:
                    {
                        return shapePath.GetDoubleBracketPath();
                    }
                case AutoShapeType.DoubleBrace:
                    {
                        return shapePath.GetDoubleBracePath();
                    }
                case AutoShapeType.LeftBracket:
                    {
                        return shapePath.GetLeftBracketPath();
                    }
                case AutoShapeType.RightBracket:
                    {
                        return shapePath.GetRightBracketPath();
                    }
                case AutoShapeType.LeftBrace:
                    {
                        return shapePath.GetLeftBracePath();
                    }
                case AutoShapeType.RightBrace:
                    {
                        return shapePath.GetRightBracePath();
                    }
                case AutoShapeType.RightArrow:
                    {
                        return shapePath.GetRightArrowPath();
                    }
                case AutoShapeType.LeftArrow:
                    {
                        return shapePath.GetLeftArrowPath();
                    }
                case AutoShapeType.UpArrow:
                    {
                        return shapePath.GetUpArrowPath();
                    }
                case AutoShapeType.DownArrow:
                    {
                        return shapePath.GetDownArrowPath();
                    }
                case AutoShapeType.LeftRightArrow:
                    {
                        return shapePath.GetLeftRightArrowPath();
                    }
                case AutoShapeType.UpDownArrow:
                    {
                        return shapePath.GetUpDownArrowPath();
                    }
                case AutoShapeType.QuadArrow:
                    {
                        return shapePath.GetQuadArrowPath();
                    }
                case AutoShapeType.BentArrow:
                    {
                        return shapePath.GetBentArrowPath();
                    }
                case AutoShapeType.LeftRightUpArrow:
                    {
                        return shapePath.GetLeftRightUpArrowPath();
                    }
                case AutoShapeType.UTurnArrow:
                    {
                        return shapePath.GetUTrunArrowPath();
                    }
                case AutoShapeType.LeftUpArrow:
                    {
                        return shapePath.GetLeftUpArrowPath();
                    }
                case AutoShapeType.BentUpArrow:
                    {
                        return shapePath.GetBentUpArrowPath();
                    }
                case AutoShapeType.CurvedRightArrow:
                    {
                        return shapePath.GetCurvedRightArrowPath();
                    }
                case AutoShapeType.CurvedLeftArrow:
                    {
                        return shapePath.GetCurvedLeftArrowPath();
                    }
                case AutoShapeType.CurvedDownArrow:
                    {
                        return shapePath.GetCurvedDownArrowPath();
                    }
                case AutoShapeType.CurvedUpArrow:
                    {
                        return shapePath.GetCurvedUpArrowPath();
                    }
                case AutoShapeType.StripedRight:
                    {
                        return shapePath.GetStripedRightArrowPath();
                    }
                case AutoShapeType.NotchedRight:
                    {
                        return shapePath.GetNotchedRightArrowPath();
                    }
                case AutoShapeType.Pentagon:
                    {
                        return shapePath.GetPentagonPath();
                    }
                case AutoShapeType.Chevron:
                    {
                        return shapePath.GetChevronPath();
                    }
                case AutoShapeType.RightArrowCallout:
                    {
                        return shapePath.GetRightArrowCalloutPath();
                    }
                case AutoShapeType.DownArrowCallout:
                    {
                        return shapePath.GetDownArrowCalloutPath();
                    }
                case AutoShapeType.LeftArrowCallout:
                    {
                        return shapePath.GetLeftArrowCalloutPath();
                    }
                case AutoShapeType.UpArrowCallout:
                    {
                        return shapePath.GetUpArrowCalloutPath();
                    }
                case AutoShapeType.LeftRightArrowCallout:
                    {
                        return shapePath.GetLeftRightArrowCalloutPath();
                    }
                case AutoShapeType.QuadArrowCallout:
                    {
                        return shapePath.GetQuadArrowCalloutPath();
                    }
                case AutoShapeType.CirularArrow:
                    {
                        return shapePath.GetCircularArrowPath();
                    }
                case AutoShapeType.MathPlus:
                    {
                        return shapePath.GetMathPlusPath();
                    }
                case AutoShapeType.MathMinus:
                    {
                        return shapePath.GetMathMinusPath();
                    }
                case AutoShapeType.MathMultiply:
                    {
                        return shapePath.GetMathMultiplyPath();
                    }
                case AutoShapeType.MathDivision:
                    {
                        return shapePath.GetMathDivisionPath();
                    }
                case AutoShapeType.MathEqual:
                    {
                        return shapePath.GetMathEqualPath();
                    }
                case AutoShapeType.MathNotEqual:
                    {
                        return shapePath.GetMathNotEqualPath();
                    }
                case AutoShapeType.FlowChartAlternateProcess:
                    {
                        return shapePath.GetFlowChartAlternateProcessPath();
                    }
                case AutoShapeType.FlowChartPredefinedProcess:
                    {
                        return shapePath.GetFlowChartPredefinedProcessPath();
                    }
                case AutoShapeType.FlowChartInternalStorage:
                    {
                        return shapePath.GetFlowChartInternalStoragePath();
                    }
                case AutoShapeType.FlowChartDocument:
                    {
                        return shapePath.GetFlowChartDocumentPath();
                    }
                case AutoShapeType.FlowChartMultiDocument:
                    {
                        return shapePath.GetFlowChartMultiDocumentPath();
                    }
                case AutoShapeType.FlowChartPreparation:
                    {
                        return shapePath.GetFlowChartPreparationPath();
                    }
                case AutoShapeType.FlowChartManualInput:
                    {
                        return shapePath.GetFlowChartManualInputPath();
                    }
                case AutoShapeType.FlowChartManualOperation:
                    {
                        return shapePath.GetFlowChartManualOperationPath();
                    }
                case AutoShapeType.FlowChartConnector:
                    {
                        return shapePath.GetFlowChartConnectorPath();
                    }
                case AutoShapeType.FlowChartOffPageConnector:
                    {
                        return shapePath.GetFlowChartOffPageConnectorPath();
                    }
                case AutoShapeType.FlowChartCard:
                    {
                        return shapePath.GetFlowChartCardPath();
                    }
                case AutoShapeType.FlowChartTerminator:
                    {
                        return shapePath.GetFlowChartTerminatorPath();
                    }
                case AutoShapeType.FlowChartPunchedTape:
                    {
                        return shapePath.GetFlowChartPunchedTapePath();
                    }
                case AutoShapeType.FlowChartSummingJunction:
                    {
                        return shapePath.GetFlowChartSummingJunctionPath();
                    }
                case AutoShapeType.FlowChartOr:
                    {
                        return shapePath.GetFlowChartOrPath();
                    }
                case AutoShapeType.FlowChartCollate:
                    {
                        return shapePath.GetFlowChartCollatePath();
                    }
                case AutoShapeType.FlowChartSort:
                    {
                        return shapePath.GetFlowChartSortPath();
                    }
                case AutoShapeType.FlowChartExtract:
                    {
                        return shapePath.GetFlowChartExtractPath();
                    }
                case AutoShapeType.FlowChartMerge:
                    {
                        return shapePath.GetFlowChartMergePath();
                    }
                case AutoShapeType.FlowChartOnlineStorage:
                    {
                        return shapePath.GetFlowChartOnlineStoragePath();
                    }
                case AutoShapeType.FlowChartDelay:
                    {
                        return shapePath.GetFlowChartDelayPath();
                    }
                case AutoShapeType.FlowChartSequentialAccessStorage:
                    {
                        return shapePath.GetFlowChartSequentialAccessStoragePath();
                    }
                case AutoShapeType.FlowChartMagneticDisk:
                    {
                        return shapePath.GetFlowChartMagneticDiskPath();
                    }
                case AutoShapeType.FlowChartDirectAccessStorage:
                    {
                        return shapePath.GetFlowChartDirectAccessStoragePath();
                    }
                case AutoShapeType.FlowChartDisplay:
                    {
                        return shapePath.GetFlowChartDisplayPath();
                    }
                // The numbered Callout_ values map to fixed outline builders: 1 rectangular, 2
                // rounded rectangular, 4 oval and 5 cloud.
                case AutoShapeType.Callout_1:
                    {
                        return shapePath.GetRectangularCalloutPath();
                    }
                case AutoShapeType.Callout_2:
                    {
                        return shapePath.GetRoundedRectangularCalloutPath();
                    }
                case AutoShapeType.Callout_4:
                    {
                        return shapePath.GetOvalCalloutPath();
                    }
                case AutoShapeType.Callout_5:
                    {
                        return shapePath.GetCloudCalloutPath();
                    }
                // Each pair of callout values here shares one line-callout builder, so both
                // members of a pair render identically.
                case AutoShapeType.Callout_10_line:
                case AutoShapeType.BorderCallout_1:
                    {
                        return shapePath.GetLineCallout1Path();
                    }
                case AutoShapeType.Callout_20_line:
                case AutoShapeType.BorderCallout_2:
                    {
                        return shapePath.GetLineCallout2Path();
                    }
                case AutoShapeType.Callout_30_line:
                case AutoShapeType.BorderCallout_3:
                    {
                        return shapePath.GetLineCallout3Path();
                    }
                case AutoShapeType.Callout_15_line:
                case AutoShapeType.Callout_1_accent_bar:
                    {
                        return shapePath.GetLineCallout1AccentBarPath();
                    }
                case AutoShapeType.Callout_25_line:
                case AutoShapeType.Callout_2_accent_bar:
                    {
                        return shapePath.GetLineCallout2AccentBarPath();
                    }
                case AutoShapeType.Callout_35_line:
                case AutoShapeType.Callout_3_accent_bar:
                    {
                        return shapePath.GetLineCallout3AccentBarPath();
                    }
                // These two no-border callout values are drawn with the two explosion outlines.
                case AutoShapeType.Callout_1_no_border:
                    {
                        return shapePath.GetExplosion1();
                    }
                case AutoShapeType.Callout_2_no_border:
                    {
                        return shapePath.GetExplosion2();
                    }
                case AutoShapeType.Star4:
                    {
                        return shapePath.GetStar4Point();
                    }
                case AutoShapeType.Star5:
                    {
                        return shapePath.GetStar5Point();
                    }
                case AutoShapeType.Star6:
                    {
                        return shapePath.GetStar6Point();
                    }
                case AutoShapeType.Star7:
                    {
                        return shapePath.GetStar7Point();
                    }
                case AutoShapeType.Star8:
                    {
                        return shapePath.GetStar8Point();
                    }
                case AutoShapeType.Star10:
                    {
                        return shapePath.GetStar10Point();
                    }
                case AutoShapeType.Star12:
                    {
                        return shapePath.GetStar12Point();
                    }
                case AutoShapeType.Star16:
                    {
                        return shapePath.GetStar16Point();
                    }
                case AutoShapeType.Star24:
                    {
                        return shapePath.GetStar24Point();
                    }
                case AutoShapeType.Star32:
                    {
                        return shapePath.GetStar32Point();
                    }
                case AutoShapeType.UpRibbon:
                    {
                        return shapePath.GetUpRibbon();
                    }
                case AutoShapeType.DownRibbon:
                    {
                        return shapePath.GetDownRibbon();
                    }
                case AutoShapeType.CurvedUpRibbon:
                    {
                        return shapePath.GetCurvedUpRibbon();
                    }
                case AutoShapeType.CurvedDownRibbon:
                    {
                        return shapePath.GetCurvedDownRibbon();
                    }
                case AutoShapeType.VerticalScroll:
                    {
                        return shapePath.GetVerticalScroll();
                    }
                // Every horizontal scroll sub-path gets the same fill colour, with no brightness
                // change, and is then stroked. The returned path is empty, as for the smiley face.
                case AutoShapeType.HorizontalScroll:
                    {
                        PdfPath[] horizontalScrolls = shapePath.GetHorizontalScroll();
                        Color fillColor = shape.FillFormat.Color.IsEmpty ? (!shape.FillFormat.ForeColor.IsEmpty ? shape.FillFormat.ForeColor : Color.Empty) : shape.FillFormat.Color;
                        if (shape.FillFormat.FillType == Syncfusion.DocIO.DLS.FillType.FillGradient && shape.FillFormat.GradientFill != null
                            && shape.FillFormat.GradientFill.GradientStops.Count > 0)
                            fillColor = shape.FillFormat.GradientFill.GradientStops[shape.FillFormat.GradientFill.GradientStops.Count - 1].Color;
                        foreach (PdfPath horizontalScroll in horizontalScrolls)
                        {
                            if (fillColor != Color.Empty)
                            {                                
                                PdfSolidBrush solidBrush = new PdfSolidBrush(fillColor);
                                PDFGraphics.DrawPath(solidBrush, horizontalScroll);
                            }
                            PDFGraphics.DrawPath(pen, horizontalScroll);
                        }
                        break;
                    }
                case AutoShapeType.Wave:
                    {
                        return shapePath.GetWave();
                    }
                case AutoShapeType.DoubleWave:
                    {
                        return shapePath.GetDoubleWave();
                    }
                // Shape types not listed return the empty path, so nothing is added to the drawing
                // for them.
                default:
                    break;
            }
            return graphicsPath;
         }

        /// <summary>
        /// Calculate size of the image, based on image size and its scaling
        /// </summary>
        /// <param name="image">The image.</param>
        /// <returns></returns>
        public SizeF MeasureImage(WPicture image)
        {
            // WidthScale and HeightScale are percentages of the stored size. A 200 x 100 picture
            // at 50 and 150 measures 100 x 150.
            float width = image.Size.Width * image.WidthScale / 100;
            float height = image.Size.Height * image.HeightScale / 100;
            return new SizeF(width, height);
        }

        /// <summary>
        /// Measures the size of the picture bullet.
        /// </summary>
        /// <param name="picture">The picture.</param>
        /// <param name="font">The font.</param>
        /// <returns></returns>
        public SizeF MeasurePictureBulletSize(WPicture picture, Font font)
        {
            // Only the picture's scaled aspect ratio is kept. The final size comes from the font
            // size, and the picture's absolute size does not matter.
            SizeF iSize = MeasureImage(picture);
            // Fonts below 4 points are treated as 4, which puts a floor on how small a bullet can
            // get.
            float fontSize = font.Size <= 4 ? 4 : font.Size;
            // Both ratios are rounded to whole numbers, with halves rounding away from zero. A 3:2
            // picture gives 1.5, which becomes 2, and 0.667, which becomes 1, so its bullet is 2:1
            // rather than 3:2.
            float factorWidth = (float)Math.Round(iSize.Width / iSize.Height, MidpointRounding.AwayFromZero);
            float factorHeight = (float)Math.Round(iSize.Height / iSize.Width, MidpointRounding.AwayFromZero);
            // The smaller ratio rounds to 0 for any picture more than twice as long on one side,
            // so it is raised to 1. A 30 x 10 picture therefore gets factors 3 and 1.
            factorWidth = factorWidth <= 0 ? 1 : factorWidth;
            factorHeight = factorHeight <= 0 ? 1 : factorHeight;
            // Each factor is multiplied by DEF_PICBULLET_SCALE_FACTOR, plus one unit per point the
            // font size is above DEF_FONT_SIZE, or minus one per point it is below.
            iSize.Width = fontSize == DEF_FONT_SIZE ? factorWidth * DEF_PICBULLET_SCALE_FACTOR : factorWidth * (fontSize - DEF_FONT_SIZE + DEF_PICBULLET_SCALE_FACTOR);
            iSize.Height = fontSize == DEF_FONT_SIZE ? factorHeight * DEF_PICBULLET_SCALE_FACTOR : factorHeight * (fontSize - DEF_FONT_SIZE + DEF_PICBULLET_SCALE_FACTOR);
            return iSize;
        }

        /// <summary>
        /// Calculates the string's size from the specified parameters.
        /// </summary>
        /// <param name="text">The text.</param>
        /// <param name="font">The font.</param>
        /// <param name="format">The format.</param>
        /// <returns></returns>
        public SizeF MeasureString(string text, Font font, StringFormat format)
        {
            // Measures with no character format and not for a tab list, so spacing, scaling,
            // capitals and script adjustments are all skipped.
            return MeasureString(text, font, format, null, false);
        }

        /// <summary>
        /// Calculates the string's size from the specified parameters.
        /// </summary>
        /// <param name="text">The text.</param>
        /// <param name="font">The font.</param>
        /// <param name="format">The format.</param>
        /// <param name="charFormat">The CharacterFormat.</param>
        /// <returns></returns>
        public SizeF MeasureString(string text, Font font, StringFormat format, WCharacterFormat charFormat, bool isMeasureFromTabList)
        {
            // Passes false for isMeasureFromSmallCapString, so character scaling is applied when
            // the format asks for it.
            return MeasureString(text, font, format, charFormat, isMeasureFromTabList, false);
        }

        /// <summary>
        /// Measures one text run with the character format's effects applied in a fixed order:
        /// hyphen normalization, a font swap, truncation and capitals, then the measurement itself,
        /// then small caps, scaling, character spacing and the Arial Unicode MS height. The
        /// small-caps helper calls back with isMeasureFromSmallCapString set so scaling is left to
        /// the outer call.
        /// </summary>
        public SizeF MeasureString(string text, Font font, StringFormat format, WCharacterFormat charFormat, bool isMeasureFromTabList, bool isMeasureFromSmallCapString)
        {
            // Spacing and scaling stay 0 without a character format. Scaling is applied only when
            // a format exists, so the 0 never shrinks a width.
            float charSpacing = 0;
            float scaling = 0;
            if (charFormat != null)
            {
                charSpacing = charFormat.CharacterSpacing;
                scaling = charFormat.Scaling;
            }
            // Returning here keeps the later text[0] lookup safe. None of the replacements,
            // truncation or uppercasing below makes a non-empty string empty.
            if (text == null || text.Length == 0)
                return SizeF.Empty;

            // U+001E and the soft hyphen U+00AD are measured as ordinary hyphens, so they take the
            // width of a visible hyphen.
            text = text.Replace("\u001E", "-");
            text = text.Replace("\u00AD", "-");
            // A missing format is replaced by a new StringFormat copied from the shared
            // StringFormt, so nothing done with it here touches the shared instance.
            if (format == null)
                format = new StringFormat(StringFormt);

            // The name is taken before the font may be replaced, and every later check by name
            // uses this original name.
            string fontName = font.Name;
            // When the run has a character format, Arial Unicode MS is measured without bold: the
            // bold flag is cleared and a font of the same size is fetched through the document's
            // FontSettings.
            if (charFormat != null && fontName == "Arial Unicode MS")
            {
                FontStyle fontStyle = font.Style;
                fontStyle &= ~FontStyle.Bold;
                font = charFormat.Document.FontSettings.GetFont(fontName, font.Size, fontStyle);
            }
            SizeF textSize = SizeF.Empty;
            // Only the first 4000 characters are measured, so longer runs get the width of that
            // prefix, and character spacing below also counts only those characters.
            if (text.Length > 4000)
            {
                int index = 4000;
                text = text.Substring(0, index);
            }
            // All-caps runs are measured as uppercase text under the current culture, so the width
            // reflects capital glyphs.
            if (charFormat != null && charFormat.AllCaps)
                text = text.ToUpper();
            StringBuilder textBuilder = new StringBuilder(text);
            textBuilder = textBuilder.Replace("\u001E", "-");
            // Only a style of exactly Bold matches, not bold italic. For that Arial Narrow face,
            // non-breaking spaces are measured as ordinary spaces.
            if (fontName == "Arial Narrow" && font.Style == FontStyle.Bold)
                textBuilder = textBuilder.Replace(ControlChar.NonBreakingSpaceChar, ControlChar.SpaceChar);
            textBuilder = textBuilder.Replace("\u00AD", "-");
            text = textBuilder.ToString();
            #region Calculate Sub /Super Script size
            // Same name and style, with the size from GetSubSuperScriptFontSize when the run is a
            // subscript or superscript. Otherwise it is just the measuring font.
            Font subSupScriptFont = font;
            if (charFormat != null && charFormat.SubSuperScript != SubSuperScript.None)
            {
                subSupScriptFont = charFormat.Document.FontSettings.GetFont(fontName, GetSubSuperScriptFontSize(font), font.Style);
            }
            #endregion
            #region Measure String
            // Kerned runs are measured in one call with the full-size font, so the subscript or
            // superscript size does not apply to them.
            if (charFormat != null && charFormat.IsKernFont)
            {
                textSize = Graphics.MeasureString(text.ToString(), font, new PointF(0, 0), format);
            }
            else
            {
                // Otherwise the width comes from GraphicsBmp using the script-size font. The
                // height comes from Graphics measuring only the first character at full size, so a
                // run's height does not depend on its length or on a script size reduction.
                SizeF textWidth = GraphicsBmp.MeasureString(text, subSupScriptFont, new PointF(0, 0), format);
                textSize.Width = textWidth.Width;
                textSize.Height = Graphics.MeasureString(text[0].ToString(), font, new PointF(0, 0), format).Height;
            }
            // MeasureSmallCapString updates textSize in place and uses the script-size font.
            if (charFormat != null && charFormat.SmallCaps)
                MeasureSmallCapString(text, ref textSize, subSupScriptFont, format, charFormat);
            #endregion
            // Scaling is a percentage that widens or narrows the width only: a width of 80 at
            // scaling 150 becomes 120. It is skipped when the small-caps helper is measuring a
            // piece.
            if (charFormat != null && scaling != 100 && !isMeasureFromSmallCapString)
                textSize = new SizeF((textSize.Width * (scaling / 100)), textSize.Height);
            // Measure CharacterSpacing
            if (charSpacing != 0)
                textSize.Width = textSize.Width + (text.Length * charSpacing);
            //Arial Unicode has exceeded height. So can use this value and calculate the height based on font size.
            if (!isMeasureFromTabList)
            {
                if ((charFormat == null || !charFormat.ComplexScript) && text != "")
                {
                    if (fontName == "Arial Unicode MS")
                    {
                        textSize.Height = this.GetExceededLineHeightForArialUnicodeMSFont(font, false);
                    }
                }
            }
            return textSize;
        }

        /// <summary>
        /// Get the sub/super script font size
        /// </summary>
        /// <param name="font"></param>
        /// <returns></returns>
        public float GetSubSuperScriptFontSize(Font font)
        {
            // Any font other than Arial Narrow at exactly size 10 is divided by DEF_SCRIPT_FACTOR.
            // That one case uses 1.54 instead, so 10 points becomes about 6.49.
            if (font.Name != "Arial Narrow" || font.Size != 10)
                return font.Size / DEF_SCRIPT_FACTOR;
            else
                //For Arial Narrow at font size 10 a different scale factor is used.
                return font.Size / 1.54f;
        }

        /// <summary>
        /// Recomputes line height in points from the font family's design-unit metrics. Half of the
        /// overshoot of ascent plus descent over the em height goes on each side, a line gap is
        /// added, and the total is converted to points. With isAscent true, only the padded ascent
        /// part is returned.
        /// </summary>
        internal float GetExceededLineHeightForArialUnicodeMSFont(Font font, bool isAscent)
        {
            // ----------------------------
            //                  Actual             Arial Unicode MS
            // CellAscent        1854               1790.8
            // CellDescent        430                388.4
            // Line spacing      2365               2219.2

            //for font size 9   
            // CellAscent         16                 16.02
            // CellDescent         4                  3.47
            // Line spacing       21                 19.86

            // After row gap calculation with cell ascent, descent, line gap with the value of 0.3. 
            float EmHeight = font.FontFamily.GetEmHeight(font.Style);
            float CellAscent = font.FontFamily.GetCellAscent(font.Style);
            float CellDescent = font.FontFamily.GetCellDescent(font.Style);
            float LineSpacing = font.FontFamily.GetLineSpacing(font.Style);
            float fontSize = font.Size;

            // Points per design unit, used to turn the design-unit total into the returned point
            // size.
            float singleSize = fontSize / EmHeight;
            // The amount by which ascent plus descent exceed the em height. Integer division
            // splits it so any odd unit goes to the descent: 151 becomes 75 and 76. If the sum is
            // below the em height the gap is negative, and -5 splits toward zero as -2 and -3.
            int rowGap = (int)((CellAscent + CellDescent) - EmHeight);
            int gap1 = rowGap / 2;
            int gap2 = rowGap - gap1;

            int lineGap = (int)(0.3 * (CellAscent + CellDescent));

            // The line gap counts only what exceeds the overshoot already split between ascent and
            // descent. A result at or below zero adds no extra gap.
            lineGap -= rowGap;
            rowGap = lineGap > 0 ? lineGap : 0;

            // Ascent and descent are padded and truncated to whole design units. With em 2048,
            // ascent 1800 and descent 400, the overshoot is 152, split 76 and 76, giving 1876 and
            // 476. The line gap is 660 - 152 = 508.
            CellAscent = (int)(CellAscent + gap1);
            CellDescent = (int)(CellDescent + gap2);
            // The total is 1876 + 476 + 508 = 2860 units. The gap on the next line comes back to
            // the extra row gap of 508.
            LineSpacing = (int)(CellAscent + CellDescent + rowGap);
            float gap = (LineSpacing) - (CellAscent + CellDescent);

            // For an ascent request, the descent and the gap are removed: 2860 - 476 - 508 = 1876
            // units, just the padded ascent.
            if (isAscent)
            {
                LineSpacing -= (CellDescent + gap);
            }

            // Converts units to points. At size 10 the full height is 2860 × 10 / 2048 ≈ 13.96
            // points, and the ascent-only height is 1876 × 10 / 2048 ≈ 9.16.
            return singleSize * ((int)LineSpacing);
        }

        /// <summary>
        ///  Calculates the string's size from the specified parameters.
        /// </summary>
        /// <param name="text">The text value.</param>
        /// <param name="font">The font.</param>
        /// <param name="defaultFont">The default font.</param>
        /// <param name="format">The StringFormat object.</param>
        /// <param name="charFormat">The CharacterFormat object</param>
        /// <returns></returns>
        public SizeF MeasureString(string text, Font font, Font defaultFont, StringFormat format, WCharacterFormat charFormat)
        {
            // Measures a run that can fall back to defaultFont through MeasureUnicodeString.
            // Unlike the six-argument overload, it does not truncate, uppercase or apply character
            // scaling, and it uses no tab-list flag.
            float charSpacing = 0;
            if (charFormat != null)
                charSpacing = charFormat.CharacterSpacing;
            if (text == null || text.Length == 0)
                return SizeF.Empty;
            text = text.Replace("\u001E", "-");
            text = text.Replace("\u00AD", "-");
            // With no format the shared StringFormt instance itself is used, not a copy as in the
            // six-argument overload.
            if (format == null)
                format = StringFormt;

            string fontName = font.Name;
            if (charFormat != null && fontName == "Arial Unicode MS")
            {
                FontStyle fontStyle = font.Style;
                fontStyle &= ~FontStyle.Bold;
                font = charFormat.Document.FontSettings.GetFont(fontName, font.Size, fontStyle);
            }
            // The size is measured before the script-size font is chosen, so in this overload that
            // font only affects the small-caps adjustment.
            SizeF textSize = this.MeasureUnicodeString(text, font, defaultFont, format, charFormat);
            #region Calculate Sub /Super Script size
            Font subSupScriptFont = font;
            if (charFormat != null && charFormat.SubSuperScript != SubSuperScript.None)
            {
                subSupScriptFont = charFormat.Document.FontSettings.GetFont(fontName, GetSubSuperScriptFontSize(font), font.Style);
            }
            if (charFormat != null && charFormat.SmallCaps)
                MeasureSmallCapString(text, ref textSize, subSupScriptFont, format, charFormat);
            #endregion
            // Measure CharacterSpacing
            if (charSpacing != 0)
                textSize.Width = textSize.Width + (text.Length * charSpacing);
            // The Arial Unicode MS height applies when there is no character format, or when the
            // run is not complex script and has something besides spaces. Trim(' ') strips only
            // spaces, so a run of tabs still qualifies.
            if ((charFormat != null && (!charFormat.ComplexScript && text.Trim(' ') != "")) || charFormat == null)
            {
                //Arial Unicode has exceeded height. So can use this value and calculate the height based on font size. 
                if (fontName == "Arial Unicode MS")
                {
                    textSize.Height = this.GetExceededLineHeightForArialUnicodeMSFont(font, false);
                }
            }
            return textSize;
        }
    }
}
