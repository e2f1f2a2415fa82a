/*
 * Turns one inspection image file, or a set of sibling PNGs tagged for low magnification, high
 * magnification and high-magnification scratch view, into FCProImage objects and a test result on
 * an FCProDocumentVisuals. The static LoadImagesFromFile creates a private instance. That instance
 * finds the sibling files and loads each one through a single shared image view into a picture and
 * a first overlay per magnification. It then builds an image and a GraphicOverlay for each
 * magnification. Each overlay combines a raster bitmap, scratch lines, fiber rings in fractions of
 * picture width and height, and a per-pixel map of feature descriptions. When both magnifications
 * have results, the other one's scratches and feature map are related to the active one through
 * UMPerPixel scale and glass-centre shift.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

using FiberLib;
using JalneTra;

namespace EVTARA.FIT.FiberChek.Graphix
{
    /// <summary>
    /// Instances are only created inside LoadImagesFromFile, since the constructor is private. Each
    /// call works on a fresh instance, so the fields below never carry state from one file to the
    /// next.
    /// </summary>
    internal class COMInspectionImageConverter
    {
        /// <summary>
        /// Pictures filled by LoadCOMVisualsFromFile, one per magnification. A null picture makes
        /// the image and raster lookups for that magnification return null, and makes the size
        /// lookups fall back to 1.
        /// </summary>
        IPictureEx m_lowMagPic;
        IPictureEx m_highMagPic;
        IPictureEx m_highMagScratchPic;
        /// <summary>
        /// First overlay of each loaded file. The high-mag overlay is written by both the High and
        /// the HighScratchView loads, so when both files exist the scratch-view file's overlay is
        /// the one that remains.
        /// </summary>
        IGraphicOverlay m_lowMagOverlay;
        IGraphicOverlay m_highMagOverlay;
        /// <summary>
        /// One view reused for every file load. ResetOverlays clears the previous file's overlays
        /// before each new picture is assigned.
        /// </summary>
        IImageView m_imageView;
        /// <summary>
        /// Set at the end of PrivateLoadImagesFromFile. It is Undefined when no tagged sibling set
        /// was found; otherwise it is the slot whose path equals the opened file.
        /// </summary>
        DocumentMagType m_magnification;
        /// <summary>
        /// Keeps its default value when ExtractTestResult throws before assigning it.
        /// </summary>
        Inspection.TestResult m_testResult;

        /*
         * FCProImage objects relevant to actual mag type
         */
        FCProImage m_LowMagFCP;
        FCProImage m_highMagFCP;
        FCProImage m_highMagScratchFCP;

        /// <summary>
        /// Scratch lines are drawn green when the scratch reports Passes == 1 and red for any other
        /// value.
        /// </summary>
        public static Color PassColor = Color.FromArgb(0, 255, 0);
        public static Color FailColor = Color.FromArgb(255, 0, 0);

        /// <summary>
        /// Copies the converter's results onto the document. Without a tagged set, the single image
        /// goes to UndefinedMagImage rather than LowMagImage, even though it was loaded through the
        /// Low slot. The high-mag and scratch slots are copied whatever their value, including
        /// null.
        /// </summary>
        public static void LoadImagesFromFile(string filePath, FCProDocumentVisuals document)
        {
            COMInspectionImageConverter converter = new COMInspectionImageConverter();

            converter.PrivateLoadImagesFromFile(filePath);

            document.Magnification = converter.m_magnification;

            if (converter.m_magnification == DocumentMagType.Undefined)
            {
                document.UndefinedMagImage = converter.m_LowMagFCP;
            }
            else
            {
                document.LowMagImage = converter.m_LowMagFCP;
            }

            document.HighMagImage = converter.m_highMagFCP;
            document.HighMagScratchImage = converter.m_highMagScratchFCP;
            document.TestResult = converter.m_testResult;
        }

        private COMInspectionImageConverter()
        {
            m_imageView = new FiberImageView() as IImageView;
        }

        /// <summary>
        /// Returns a bitmap of the stored picture for mag, or null when no picture was loaded or
        /// mag is Undefined. Converting the DIB section's HBITMAP is tried first. If that throws,
        /// the same buffer is written to a temporary file as BMP and read back with Image.FromFile.
        /// </summary>
        private Image GetInspectionImage(DocumentMagType mag)
        {
            IPictureEx picBase = null;
            System.Drawing.Bitmap bmp;
            FiberBuffer picBuff;
            IntPtr hBitmap;
            string tempFile;

            switch (mag)
            {
                case DocumentMagType.Low: { picBase = m_lowMagPic; break; }
                case DocumentMagType.High: { picBase = m_highMagPic; break; }
                case DocumentMagType.HighScratchView: { picBase = m_highMagScratchPic; break; }
            }

            if (picBase == null)
            {
                return null;
            }

            bmp = null;

            picBuff = picBase.CreateDIBSection();
            try
            {
                hBitmap = new IntPtr(picBuff.HBITMAP);
                bmp = System.Drawing.Image.FromHbitmap(hBitmap);
            }
            catch (Exception)
            {
                tempFile = Path.GetTempFileName();

                picBuff.SaveToBmp(tempFile);
                bmp = System.Drawing.Image.FromFile(tempFile) as System.Drawing.Bitmap;
            }
            picBuff = null;

            return EVTARA.FIT.FiberChek.Graphix.GraphicsEngine.FromBitmap(bmp);
        }

        /// <summary>
        /// Renders the overlay's raster layers into a new 32-bit ARGB bitmap the size of the
        /// picture, or returns null when the picture or overlay is missing. HighScratchView pairs
        /// the scratch-view picture's size with the high-mag overlay.
        /// </summary>
        private Image GetRasterOverlay(DocumentMagType mag)
        {
            IGraphicOverlay overlay = null;
            IGraphicOverlay otherOverlay = null;
            IPictureEx pic = null;
            System.Drawing.Bitmap bmp;
            System.Drawing.Graphics g;
            IPictureEx tempPic;
            IntPtr tempPtr;
            InspectionResult ir1;
            InspectionResult ir2;
            IStitchedGraphicOverlay stitch;

            switch (mag)
            {
                case DocumentMagType.Low:
                    {
                        pic = m_lowMagPic;
                        overlay = m_lowMagOverlay;
                        otherOverlay = m_highMagOverlay;
                        break;
                    }
                case DocumentMagType.High:
                    {
                        pic = m_highMagPic;
                        overlay = m_highMagOverlay;
                        otherOverlay = m_lowMagOverlay;
                        break;
                    }
                case DocumentMagType.HighScratchView:
                    {
                        pic = m_highMagScratchPic;
                        overlay = m_highMagOverlay;
                        otherOverlay = m_lowMagOverlay;
                        break;
                    }
            }

            if (pic == null || overlay == null)
            {
                return null;
            }

            bmp = new Bitmap(pic.Width, pic.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            g = Graphics.FromImage(bmp);
            
            // Scratch picture of the same width and height, passed to Render together with the
            // bitmap's device context.
            tempPic = new FiberImageClass() as IPictureEx;
            (tempPic as IImageVPAExPlus).Create(pic.Width, pic.Height, 4, 8, 1);

            tempPtr = IntPtr.Zero;
            try
            {
                tempPtr = g.GetHdc();

                // When results exist for both magnifications, both overlays and both results are
                // switched to raster-only rendering. The other magnification's result is then
                // stitched with the active one (other first, active second) and drawn before the
                // active overlay renders.
                if (otherOverlay != null)
                {
                    (overlay as IDetailedInspectionResultGraphicOverlay).RenderRastersOnly = 1;
                    (otherOverlay as IDetailedInspectionResultGraphicOverlay).RenderRastersOnly = 1;

                    ir1 = (overlay as IDetailedInspectionResult).InspectionResult;
                    ir2 = (otherOverlay as IDetailedInspectionResult).InspectionResult;

                    (ir1 as IInspectionResultGraphicOverlay).RenderRastersOnly = 1;
                    (ir2 as IInspectionResultGraphicOverlay).RenderRastersOnly = 1;

                    stitch = new StitchInspectionResultsClass();
                    stitch.Create(ir2, ir1);
                    stitch.Render(tempPic, tempPtr.ToInt32());
                }
                (overlay as IDetailedInspectionResultGraphicOverlay).PreDraw = null;
                overlay.Render(tempPic, tempPtr.ToInt32());
            }
            catch (Exception)
            {
                // Any failure while rendering discards the bitmap; the device context is still
                // released below.
                bmp = null;
            }

            // The HDC is released only if GetHdc succeeded, and it is released before Dispose,
            // because the Graphics object stays locked to the DC until ReleaseHdc is called.
            if (tempPtr != IntPtr.Zero)
            {
                g.ReleaseHdc(tempPtr);
            }
            g.Dispose();

            return EVTARA.FIT.FiberChek.Graphix.GraphicsEngine.FromBitmap(bmp);
        }

        /// <summary>
        /// Collects scratches as LineOverlay objects whose endpoints are divided by the picture
        /// width and height, so 0..1 spans the image. For example, X1 = 320 on a 640-wide picture
        /// becomes 0.5. The active magnification's scratches come first, followed by the other
        /// magnification's scratches mapped into the active pixel grid. Undefined gives an empty
        /// list.
        /// </summary>
        private IList<LineOverlay> GetScratches(DocumentMagType mag)
        {
            IList<LineOverlay> scratches = new List<LineOverlay>();
            InspectionResult activeResult = null;
            InspectionResult otherResult = null;
            // Width and height start at 1, so a missing picture leaves the coordinates in raw
            // pixels.
            int width = 1;
            int height = 1;

            switch (mag)
            {
                case DocumentMagType.High:
                case DocumentMagType.HighScratchView:
                    {
                        if (m_highMagOverlay is IDetailedInspectionResult)
                        {
                            activeResult = (m_highMagOverlay as IDetailedInspectionResult).InspectionResult;
                        }
                        if (m_lowMagOverlay is IDetailedInspectionResult)
                        {
                            otherResult = (m_lowMagOverlay as IDetailedInspectionResult).InspectionResult;
                        }
                        // High and scratch view share one size source: the high-mag picture if it
                        // was loaded, otherwise the scratch-view picture.
                        IPictureEx sizePic = m_highMagPic != null ? m_highMagPic : m_highMagScratchPic;
                        if (sizePic != null)
                        {
                            width = sizePic.Width;
                        }
                        if (sizePic != null)
                        {
                            height = sizePic.Height;
                        }						
                        break;
                    }
                case DocumentMagType.Low:
                    {
                        if (m_lowMagOverlay is IDetailedInspectionResult)
                        {
                            activeResult = (m_lowMagOverlay as IDetailedInspectionResult).InspectionResult;
                        }
                        if (m_highMagOverlay is IDetailedInspectionResult)
                        {
                            otherResult = (m_highMagOverlay as IDetailedInspectionResult).InspectionResult;
                        }
                        if (m_lowMagPic != null)
                        {
                            width = m_lowMagPic.Width;
                        }
                        if (m_lowMagPic != null)
                        {
                            height = m_lowMagPic.Height;
                        }						
                        break;
                    }
            }

            if (activeResult != null)
            {
                int xCount = activeResult.ScratchCount;
                IScratchGraphicOverlay scratch;
                LineOverlay lineOverlay;
                double X1 = 0, Y1 = 0, X2 = 0, Y2 = 0;

                for (int i = 0; i < xCount; i++)
                {
                    scratch = activeResult.get_Scratch(i) as IScratchGraphicOverlay;
                    // Entries that are not IScratchGraphicOverlay are skipped in this loop.
                    if (scratch != null)
                    {
                        lineOverlay = new LineOverlay();
                        scratch.Get(ref X1, ref Y1, ref X2, ref Y2);

                        lineOverlay.X1 = X1 / width;
                        lineOverlay.Y1 = Y1 / height;
                        lineOverlay.X2 = X2 / width;
                        lineOverlay.Y2 = Y2 / height;

                        lineOverlay.PenWidthPx = 1;
                        if ((scratch as IScratchAux).Passes == 1)
                        {
                            lineOverlay.PenColor = PassColor;
                        }
                        else
                        {
                            lineOverlay.PenColor = FailColor;
                        }
                        lineOverlay.Description = scratch.Description;

                        scratches.Add(lineOverlay);
                    }
                } //end for each scratch

                if (otherResult != null)
                {
                    // Maps other-result pixels into active-result pixels. The scale converts pixel
                    // lengths through UMPerPixel, and the shift puts the other glass centre on the
                    // active glass centre. Example: other 1.0 and active 0.25 UMPerPixel give
                    // scale 4. With active glass X 320 and other glass X 100, shiftX = 320 - 400 =
                    // -80, so other X 110 maps to 440 - 80 = 360, which is 40 active pixels right
                    // of centre.
                    double scale = otherResult.UMPerPixel / activeResult.UMPerPixel;
                    double shiftX = activeResult.XGlassPix - (otherResult.XGlassPix * scale);
                    double shiftY = activeResult.YGlassPix - (otherResult.YGlassPix * scale);

                    xCount = otherResult.ScratchCount;
                    for (int i = 0; i < xCount; i++)
                    {
                        scratch = otherResult.get_Scratch(i) as IScratchGraphicOverlay;
                        lineOverlay = new LineOverlay();
                        scratch.Get(ref X1, ref Y1, ref X2, ref Y2);

                        X1 = X1 * scale + shiftX;
                        X2 = X2 * scale + shiftX;
                        Y1 = Y1 * scale + shiftY;
                        Y2 = Y2 * scale + shiftY;

                        lineOverlay.X1 = X1 / width;
                        lineOverlay.Y1 = Y1 / height;
                        lineOverlay.X2 = X2 / width;
                        lineOverlay.Y2 = Y2 / height;

                        lineOverlay.PenWidthPx = 1;
                        if ((scratch as IScratchAux).Passes == 1)
                        {
                            lineOverlay.PenColor = PassColor;
                        }
                        else
                        {
                            lineOverlay.PenColor = FailColor;
                        }
                        lineOverlay.Description = scratch.Description;

                        scratches.Add(lineOverlay);
                    }
                }
            } //end not null result

            return scratches;
        } //end GetScratches

        /// <summary>
        /// Builds cladding, hole and core rings, plus one ring per inspection zone, from the active
        /// result only. They use the same width and height fractions as the scratch lines. Only
        /// High and Low are handled, so HighScratchView and Undefined give an empty list.
        /// </summary>
        private IList<CircleOverlay> GetCircles(DocumentMagType mag)
        {
            IList<CircleOverlay> circles = new List<CircleOverlay>();
            IDetailedInspectionResult detailOverlay = null;
            int sizeX = 1;
            int sizeY = 1;

            switch (mag)
            {
                case DocumentMagType.High:
                    {
                        detailOverlay = m_highMagOverlay as IDetailedInspectionResult;
                        if (m_highMagPic != null)
                        {
                            sizeX = m_highMagPic.Width;
                            sizeY = m_highMagPic.Height;
                        }
                        break;
                    }
                case DocumentMagType.Low:
                    {
                        detailOverlay = m_lowMagOverlay as IDetailedInspectionResult;
                        if (m_lowMagPic != null)
                        {
                            sizeX = m_lowMagPic.Width;
                            sizeY = m_lowMagPic.Height;
                        }
                        break;
                    }
            }

            if (detailOverlay != null && detailOverlay.InspectionResult != null)
            {
                InspectionResult result = detailOverlay.InspectionResult;
                
                // Here scale is UMPerPixel, so dividing a micrometre value by it yields pixels.
                double scale = result.UMPerPixel;

                double glassX = result.XGlassPix / sizeX;
                double glassY = result.YGlassPix / sizeY;

                // Every radius is half a diameter, converted to pixels and divided by the width
                // only, so it is a fraction of image width on both axes. Example: 125 micrometres
                // at 0.5 UMPerPixel on a 640-wide picture gives 125 / (2 × 0.5 × 640) ≈ 0.195.
                double radius = result.CladdingDiameterUM / (2.0 * scale * sizeX);
                CircleOverlay circleOverlay;
                circleOverlay = new CircleOverlay(glassX, glassY, radius, 1, Color.FromArgb(255, 255, 0));
                circleOverlay.Description = String.Format("Cladding Ring\nDiameter: {0:f1}ɥ", result.CladdingDiameterUM);
                circles.Add(circleOverlay);

                radius = result.HoleDiameterUM / (2.0 * scale * sizeX);
                // The hole centre is the glass centre offset by XHoleUM and YHoleUM converted to
                // pixels. Y is subtracted, so a positive YHoleUM moves the centre toward smaller
                // row values.
                double holeX = (((result.XGlassPix) + (result.XHoleUM / scale)) / sizeX);
                double holeY = (((result.YGlassPix) - (result.YHoleUM / scale)) / sizeY);
                circleOverlay = new CircleOverlay(holeX, holeY, radius, 1, Color.FromArgb(0, 255, 0));
                circleOverlay.Description = String.Format("Hole Ring\nDiameter: {0:f1}ɥ", result.HoleDiameterUM);
                circles.Add(circleOverlay);

                radius = result.CoreDiameterUM / (2.0 * scale * sizeX);
                // The core ring is black when FiberKind equals Ribbon exactly (ordinal,
                // case-sensitive) and white otherwise.
                Color innerColor = result.FiberKind == "Ribbon" ? Color.FromArgb(0, 0, 0) : Color.FromArgb(255, 255, 255);
                circleOverlay = new CircleOverlay(glassX, glassY, radius, 1, innerColor);
                circleOverlay.Description = String.Format("Core Ring\nDiameter: {0:f1}ɥ", result.CoreDiameterUM);
                circles.Add(circleOverlay);

                int ringCount = detailOverlay.NumberOfInspectionZoneResults;
                for (int i = 0; i < ringCount; i++)
                {
                    IInspectionZoneResultAux ring = detailOverlay.get_InspectionZoneResult(i) as IInspectionZoneResultAux;
                    circleOverlay = new CircleOverlay();
                    circleOverlay.XCenter = glassX;
                    circleOverlay.YCenter = glassY;
                    // Zone rings share the glass centre, and OuterRadiusPix is divided by the
                    // width like the other radii.
                    circleOverlay.Radius = (ring.OuterRadiusPix / sizeX);
                    circleOverlay.PenWidthPx = 1;
                    // OuterDiameterColor is an OLE colour value. It is converted through
                    // ColorTranslator and then rebuilt from its ARGB value, so the result is never
                    // a named colour.
                    circleOverlay.PenColor = Color.FromArgb(System.Drawing.ColorTranslator.FromOle((int)ring.OuterDiameterColor).ToArgb());
                    circleOverlay.Description = String.Format("{0}\nOuter Diameter: {1:f1}ɥ", ring.Name, ring.OuterDiameterUM);
                    circles.Add(circleOverlay);
                }
            }

            return circles;
        }

        /// <summary>
        /// Pairs the active magnification's per-pixel description map with the other
        /// magnification's map, plus the transform between them. Returns null when no active result
        /// can be read. Exceptions while reading the overlays are swallowed, leaving whichever
        /// result was already set.
        /// </summary>
        private FeatureInfoMap GetFeatureInfoMap(DocumentMagType mag)
        {
	        IInspectionResultAux firstResult = null;
	        IInspectionResultAux secondResult = null;
	        FeatureInfoMap featMap = new FeatureInfoMap();

	        try
	        {
		        switch (mag)
		        {
		        case DocumentMagType.Low:
			        if (m_lowMagOverlay != null)
			        {
				        firstResult = (m_lowMagOverlay as IDetailedInspectionResult).InspectionResult as IInspectionResultAux;
			        }

			        if (m_highMagOverlay != null)
			        {
				        secondResult = (m_highMagOverlay as IDetailedInspectionResult).InspectionResult as IInspectionResultAux;
			        }
			        break;
		        case DocumentMagType.High:
		        case DocumentMagType.HighScratchView:
			        if (m_highMagOverlay != null)
			        {
				        firstResult = (m_highMagOverlay as IDetailedInspectionResult).InspectionResult as IInspectionResultAux;
			        }

			        if (m_lowMagOverlay != null)
			        {
				        secondResult = (m_lowMagOverlay as IDetailedInspectionResult).InspectionResult as IInspectionResultAux;
			        }
			        break;
		        }
            }
	        catch
	        {
	        }


	        if (firstResult == null)
	        {
                return null;
	        }

	        // A failed label read gives a null PrimaryMap, but the map object is still returned.
	        featMap.PrimaryMap = GetFeatureInfoMap(firstResult);
	        if (secondResult != null)
	        {
		        featMap.SecondaryMap = GetFeatureInfoMap(secondResult);
		        // A primary pixel x maps to x × ScaleTransform + ShiftTransformX in secondary
		        // pixels, putting the primary glass centre on the secondary one; this is the
		        // opposite direction from GetScratches. Example: first 0.25 and second 1.0
		        // UMPerPixel give 0.25. With glass X 320 and 100, the shift is 100 - 80 = 20, so
		        // primary 360 maps to 110.
		        featMap.ScaleTransform = firstResult.UMPerPixel / secondResult.UMPerPixel;
		        featMap.ShiftTransformX = secondResult.XGlassPix - (firstResult.XGlassPix * featMap.ScaleTransform);
		        featMap.ShiftTransformY = secondResult.YGlassPix - (firstResult.YGlassPix * featMap.ScaleTransform);
	        }

            return featMap;
        }

        /// <summary>
        /// Reads the result's label image into a [column, row] array of particle descriptions.
        /// Label 0 leaves null, and label n takes the description of particle n - 1. Returns null
        /// if the raw read or copy throws.
        /// </summary>
        private string[,] GetFeatureInfoMap(IInspectionResultAux result)
        {
            int width = 0, height = 0, bpp = 0;
            // Only width and height are used; the data is copied as one 16-bit label per pixel
            // whatever bpp reports.
            result.LabelImage.Dimensions(ref bpp, ref width, ref height);
            short[] labels = new short[width * height];
            IntPtr size = IntPtr.Zero;
            IntPtr tempBits = IntPtr.Zero;
            IntPtr sizeAddress = IntPtr.Zero;
            bool success = true;

            try 
	        {
		        // A pointer-sized block holding zero is passed as VPA's third argument and is
		        // freed in finally whether or not the read succeeds. tempBits receives the address
		        // of the label pixels, which are copied out as width × height shorts.
		        sizeAddress = Marshal.AllocHGlobal(Marshal.SizeOf(size));
                Marshal.WriteIntPtr(sizeAddress, size);
                result.LabelImage.VPA(0, ref tempBits, sizeAddress);
		        Marshal.Copy(tempBits, labels, 0, labels.Length);
	        }
	        catch 
	        {
                success = false;
            }
	        finally
	        {
                if (sizeAddress != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(sizeAddress);
                }
	        }

            if (!success)
            {
                return null;
            }

            string[,] info = new string[width, height];
            IParticleAux particle = null;

            for (int r = 0; r < height; ++r)
            {
                for (int c = 0; c < width; ++c)
                {
                    // Labels are row-major (index c + r × width). For example, on a 640-wide
                    // image, column 5 of row 2 is index 1285.
                    int labelVal = labels[c + (r * width)];
                    if (labelVal > 0)
                    {
                        particle = result[labelVal - 1] as IParticleAux;
                        // String.Copy gives each pixel its own string instance, so a particle
                        // covering 500 labelled pixels yields 500 copies.
                        info[c, r] = String.Copy(particle.Description);
                    }
                }
            }

            return info;
        }

        /// <summary>
        /// Builds one image and overlay for a magnification. The overlay is attached only when it
        /// holds at least one bitmap, line or circle, or a feature map; otherwise Overlay stays
        /// unset.
        /// </summary>
        private FCProImage BuildFCProImage(DocumentMagType mag)
        {
            FCProImage fcpImage = new FCProImage();

            fcpImage.Image = GetInspectionImage(mag);

            //Build up the graphic overlay.
            GraphicOverlay glay = new GraphicOverlay();

            Image tmpRast = GetRasterOverlay(mag);
            if (tmpRast != null)
            {
                glay.Bitmaps.Add(tmpRast);
            }

            IList<LineOverlay> lines = GetScratches(mag);
            foreach (LineOverlay line in lines)
            {
                glay.Lines.Add(line);
            }

            IList<CircleOverlay> circles = GetCircles(mag);

            foreach (CircleOverlay circle in circles)
            {
                glay.Circles.Add(circle);
            }

            glay.FeatureInfoMap = GetFeatureInfoMap(mag);

            if (glay.Bitmaps.Count > 0 || glay.Lines.Count > 0 || glay.Circles.Count > 0 || glay.FeatureInfoMap != null)
            {
                fcpImage.Overlay = glay;
            }

            return fcpImage;
        }

        /// <summary>
        /// Loads one file through the shared view and stores its zoomed picture and first overlay
        /// (null when there is none) in the slots for mag. Undefined returns without storing
        /// anything, although the view has already loaded the file.
        /// </summary>
        private void LoadCOMVisualsFromFile(string filePath, DocumentMagType mag)
        {
            m_imageView.ResetOverlays();
            m_imageView.PictureFilename = filePath;

            IPictureEx pic = m_imageView.PictureExZoom;
            IGraphicOverlay glay = null;
            if (m_imageView.NumberOfOverlays > 0)
            {
                glay = m_imageView[0];
            }

            switch (mag)
            {
                case DocumentMagType.Low:
                    {
                        m_lowMagPic = pic;
                        m_lowMagOverlay = glay;
                        break;
                    }
                case DocumentMagType.High:
                    {
                        m_highMagPic = pic;
                        m_highMagOverlay = glay;
                        break;
                    }
                case DocumentMagType.HighScratchView:
                    {
                        m_highMagScratchPic = pic;
                        m_highMagOverlay = glay;
                        break;
                    }
                default:
                    {
                        return;
                    }
            }
        }

        /// <summary>
        /// Finds the tagged sibling set for the opened file, loads each found file into its slot,
        /// builds the images, then sets the magnification and reads the test result. An untagged or
        /// non-PNG file is loaded alone through the Low slot.
        /// </summary>
        private void PrivateLoadImagesFromFile(string filePath)
        {
            string lowMagFile = null;
            string highMagFile = null;
            string highMagScratchFile = null;

            // Only PNG names ending in [lowmag], [highmag] or [highmag-scratchview] are treated as
            // a set. Siblings are matched by the text before the last '['. Any PNG whose name
            // is that prefix followed by a matching suffix fills a slot; if several match, the
            // last one wins.
            if (Path.GetExtension(filePath).ToUpperInvariant() == ".PNG")
            {
                //we know its png. Look for all images with the same name and attempt to load them.
                string justFile = Path.GetFileNameWithoutExtension(filePath);

                if (justFile.EndsWith("[lowmag]") ||
                    justFile.EndsWith("[highmag]") ||
                    justFile.EndsWith("[highmag-scratchview]"))
                {
                    string directory = Path.GetDirectoryName(filePath);
                    string prefix = null;

                    // Example: opening abc[highmag].png gives prefix abc. Then abc[lowmag].png and
                    // abc[highmag-scratchview].png join the set, while abcd[lowmag].png is
                    // rejected because its last '[' is at index 4 rather than 3.
                    int index = justFile.LastIndexOf('[');
                    if (index >= 0)
                    {
                        prefix = justFile.Substring(0, index);

                        foreach (string file in Directory.GetFiles(directory, "*.png"))
                        {
                            justFile = Path.GetFileNameWithoutExtension(file);
                            if (justFile.StartsWith(prefix, StringComparison.Ordinal) && justFile.LastIndexOf('[') == prefix.Length)
                            {
                                if (justFile.EndsWith("[lowmag]"))
                                {
                                    lowMagFile = file;
                                }

                                if (justFile.EndsWith("[highmag]"))
                                {
                                    highMagFile = file;
                                }
                                else if (justFile.EndsWith("[highmag-scratchview]"))
                                {
                                    highMagScratchFile = file;
                                }
                            }
                        }
                    }
                }
            }

            FiberImageView fiv = new FiberImageView();

            if (lowMagFile == null && highMagFile == null && highMagScratchFile == null)
            {
                LoadCOMVisualsFromFile(filePath, DocumentMagType.Low);
            }

            if (lowMagFile != null)
            {
                LoadCOMVisualsFromFile(lowMagFile, DocumentMagType.Low);
            }

            // The scratch-view load runs after the high-mag load, so its overlay is the one left
            // in m_highMagOverlay.
            if (highMagFile != null)
            {
                LoadCOMVisualsFromFile(highMagFile, DocumentMagType.High);
            }

            if (highMagScratchFile != null)
            {
                LoadCOMVisualsFromFile(highMagScratchFile, DocumentMagType.HighScratchView);
            }

            // Images are built only after every slot is loaded, because the scratch, raster and
            // feature-map steps read both magnifications' overlays.
            BuildFCProImages();

            // Set magnification
            if (lowMagFile == null && highMagFile == null && highMagScratchFile == null)
            {
                m_magnification = DocumentMagType.Undefined;
            }

            // A specific magnification is set only when filePath equals, as a string, the path
            // found for a slot; otherwise the value from above stays.
            if (lowMagFile == filePath)
            {
                m_magnification = DocumentMagType.Low;
            }
            else if (highMagFile == filePath)
            {
                m_magnification = DocumentMagType.High;
            }
            else if (highMagScratchFile == filePath)
            {
                m_magnification = DocumentMagType.HighScratchView;
            }

            //Look for the result metadata if this is a png. FIC doesn't store the test
            //result, otherwise
            ExtractTestResult(filePath);
        }

        /// <summary>
        /// Failure highlighting is switched on for both overlays before any image is built, so
        /// every render sees that setting. When a high-mag picture exists, the scratch-view image
        /// reuses the high-mag overlay object, so the two FCProImage objects share one
        /// GraphicOverlay. It gets no overlay if its own picture is missing.
        /// </summary>
        private void BuildFCProImages()
        {
            if (m_lowMagOverlay is IInspectionResultGraphicOverlay)
            {
                (m_lowMagOverlay as IInspectionResultGraphicOverlay).HighlightFailures = 1;
            }
            if (m_highMagOverlay is IInspectionResultGraphicOverlay)
            {
                (m_highMagOverlay as IInspectionResultGraphicOverlay).HighlightFailures = 1;
            }

            m_LowMagFCP = BuildFCProImage(DocumentMagType.Low);
            m_highMagFCP = BuildFCProImage(DocumentMagType.High);
            FCProImage scratchImage = null;
            if (m_highMagPic != null)
            {
                scratchImage = new FCProImage();
                scratchImage.Image = GetInspectionImage(DocumentMagType.HighScratchView);
                if (scratchImage.Image != null)
                {
                    scratchImage.Overlay = m_highMagFCP.Overlay;
                }
            }
            else
            {
                scratchImage = BuildFCProImage(DocumentMagType.HighScratchView);
            }

            m_highMagScratchFCP = scratchImage;
        }

        /// <summary>
        /// Scans the PNG's tEXt entries for the first key equal to InspectionStatusXML and maps the
        /// text of its first Second element. After trimming and upper-casing, PASS gives Pass, FAIL
        /// gives Fail, and anything else gives UnknownError. A missing or empty entry gives
        /// Undefined. Example: ' pass ' becomes PASS, so Pass. Exceptions are logged and leave
        /// m_testResult unchanged.
        /// </summary>
        private void ExtractTestResult(string fileName)
        {
            try
            {
                IImageVPAExPlus image = new FiberImageClass() as IImageVPAExPlus;
                image.CreateFromFile(fileName);

                IPortableNetworkGraphic png = image as IPortableNetworkGraphic;
                IPortableNetworkGraphicVB pngEX = image as IPortableNetworkGraphicVB;

                int xCount = png.NumberOftEXt;
                string key = null;
                string value = null;
                string metadata = null;

                for (int i = 0; i < xCount; i++)
                {
                    pngEX.GettEXtVB(i, ref key, ref value);
                    if (key == "InspectionStatusXML")
                    {
                        metadata = value;
                        break;
                    }
                }

                if (!string.IsNullOrEmpty(metadata))
                {
                    XmlReader reader = XmlReader.Create(new StringReader(metadata));
                    // ReadToDescendant moves to the first Second element and ReadStartElement
                    // steps inside it, so ReadContentAsString returns that element's text.
                    reader.ReadToDescendant("Second");
                    reader.ReadStartElement("Second");
                    string second = reader.ReadContentAsString();
                    reader.Close();

                    switch (second.Trim().ToUpperInvariant())
                    {
                        case "PASS":
                            {
                                m_testResult = EVTARA.FIT.FiberChek.Inspection.TestResult.Pass;
                                break;
                            }
                        case "FAIL":
                            {
                                m_testResult = EVTARA.FIT.FiberChek.Inspection.TestResult.Fail;
                                break;
                            }
                        default:
                            {
                                m_testResult = EVTARA.FIT.FiberChek.Inspection.TestResult.UnknownError;
                                break;
                            }
                    }
                    FCProCore.Logger.DebugFormat("Successfully extracted test result {0}", m_testResult);
                }
                else
                {
                    m_testResult = EVTARA.FIT.FiberChek.Inspection.TestResult.Undefined;
                }
            }
            catch (Exception ex)
            {
                FCProCore.Logger.Error(ex.Message, ex);
            }
        }
    }
}
