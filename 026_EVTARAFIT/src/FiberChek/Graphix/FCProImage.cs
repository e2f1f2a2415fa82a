/*
 * Holds one fiber end-face inspection image in one of two forms: a managed Image or a FiberLib COM
 * picture. It converts lazily between them. Setting either form clears the other, and the Image
 * and ComImage getters rebuild the missing form the first time it is read. BuildOverlays turns one
 * or two inspection results (primary and optional secondary magnification) into a GraphicOverlay
 * of scratch lines, zone and ring circles, a colored defect bitmap and a per-pixel tooltip map,
 * all placed relative to the primary image. Static helpers derive a contrast-stretched scratch
 * view, crop a low-magnification overlay into a high-magnification frame and build debug images
 * from raw feature maps. Images are saved and loaded through versioned binary serialization, the
 * FAST reader/writer pair, or TryGetFromFile for PNG, BMP, GIF, JPEG and .fcpi files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using System.Windows;
using System.Windows.Threading;
using FiberLib;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.Collections;
using EVTARA.FIT.FiberChek.Inspection;
using EVTARA.FIT.FiberChek.Microscopes;
using EVTARA.FIT.FiberChek.Profiles;
using EVTARA.FIT.SmartClassFiber;
using EVTARA.FIT.SST.FFOS;
using Application = System.Windows.Application;
using CircleOverlay = EVTARA.FIT.FiberChek.Graphix.CircleOverlay;
using GraphicsEngine = EVTARA.FIT.FiberChek.Graphix.GraphicsEngine;
using Image = EVTARA.FIT.FiberChek.Graphix.Image;

namespace EVTARA.FIT.FiberChek.Graphix
{
    /// <summary>
    /// Serialization is customised through GetObjectData and the protected constructor, so the
    /// NonSerialized bitmap and comImage fields are stored through the Image property instead of
    /// directly.
    /// </summary>
    [Serializable]
    public class FCProImage : FCProImageBase, ISerializable, IFASTSerializable
    {
        #region Constants

        /// <summary>
        /// Core ring pen. The three-argument FromArgb gives full alpha, so every color here is
        /// opaque except Transparent.
        /// </summary>
        private static readonly Color CoreColor = Color.FromArgb(255, 255, 255);
        private static readonly Color CladdingColor = Color.FromArgb(255, 255, 0);
        private static readonly Color HoleRingColor = Color.FromArgb(0, 255, 0);
        /// <summary>
        /// Passing scratches share this green with the hole ring. Failing scratches switch to
        /// FailColor.
        /// </summary>
        private static readonly Color ScratchColor = Color.FromArgb(0, 255, 0);
        /// <summary>
        /// Any scratch or defect whose Passes is false is drawn in this red, whatever its type.
        /// </summary>
        private static readonly Color FailColor = Color.FromArgb(255, 0, 0);
        private static readonly Color DirtColor = Color.FromArgb(0, 0, 255);
        /// <summary>
        /// Passing pits and chips share the cladding ring's yellow.
        /// </summary>
        private static readonly Color ChipColor = Color.FromArgb(255, 255, 0);
        /// <summary>
        /// Alpha 0 makes this color fully invisible. GetBitmapOverlay uses it as the starting color
        /// before it picks a defect color.
        /// </summary>
        private static readonly Color Transparent = Color.FromArgb(0, 255, 255, 255);
        /// <summary>
        /// Pen for the polish-area circle built from the endface center and diameter in
        /// GetCircleOverlays.
        /// </summary>
        private static Color EndfaceColor = Color.FromArgb(0, 255, 255);
        #endregion

        #region Construction

        /// <summary>
        /// Runs once before the type is first used. It empties the temp folder where the Image
        /// getter's last fallback writes .bmp files, so files left by earlier runs do not pile up.
        /// </summary>
        static FCProImage()
        {
            try
            {
                // This folder name must match the one built in the Image getter's final catch
                // block, or the cleanup misses those files.
                MiscUtils.ClearDirectoryContents(Path.Combine(Path.GetTempPath(), "FCProTempImages"));
            }
            catch { } // We don't want failures here to crash the app just because we couldn't delete the directory
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the <see cref="Bitmap"/>.
        /// </summary>
        /// <remarks>This is the image content that the user sees.</remarks>
        [NonSerialized]
        private Image bitmap;

        /// <summary>
        /// The second representation of the pixels. After either setter runs, one of the two fields
        /// is authoritative and the other is null until a getter regenerates it.
        /// </summary>
        [NonSerialized]
        private FiberLib.IPictureEx comImage;

        /// <summary>
        /// Gets the image on the WPF application's dispatcher when called from another thread. A method of its own,
        /// so that the Image getter loads no WPF where none is (the dispatcher is only needed for COM images).
        /// </summary>
        /// <returns>true if the image was got on the dispatcher.</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool GetOnAppDispatcher(out Image image)
        {
            // Application.Current is null when no WPF application is running. Then no marshalling
            // happens and the caller converts on its own thread.
            Dispatcher dispatcher = null;
            if (Application.Current != null)
            {
                dispatcher = Application.Current.Dispatcher;
            }

            image = null;
            // CheckAccess is true on the UI thread itself. Returning false there lets the getter
            // do the conversion directly, which also stops the Invoke below from recursing.
            if (dispatcher == null
                || dispatcher.CheckAccess())
                return false;
            // Invoke blocks until the UI thread has run this same Image getter. That run fills the
            // bitmap field on the shared instance, and its result is returned here.
            image = (Image)dispatcher.Invoke(new Func<Image>(() => Image), new object[0]);
            return true;
        }

        /// <summary>
        /// Returns the managed bitmap. When only the COM picture is set, it builds the bitmap on
        /// first read in this order: hand off to the UI thread if needed, then wrap a DIB section,
        /// then render through a device context, then round-trip through a temp .bmp file.
        /// </summary>
        public override Image Image
        {
            get
            {
                // Conversion happens only when the managed copy is missing. Once it is built,
                // later reads return the cached bitmap until ComImage is set again.
                if (bitmap == null && comImage != null)
                {
                    //FCPX-1400 - crash in application while performing get operation on this property.
                    //When attempting to perform a get on this property, while the image actually displayed in the application
                    //is far from being displayed, if we attempt to set the bitmap property this could cause an unhanded
                    //exception and crash the application.
                    //This means that even though the image property is not updated, we will, at least, be able
                    //to display s proper message to the user due to the image not being updated in the application.
                    // ***If the application is in the process of stoppping, this dispatcher is null. So we need to handle and make
                    //sure that we can still return the dispather.
                    Image dispatched;
                    // When a non-UI thread asks, the result comes back from the UI thread and no
                    // conversion runs on this thread.
                    if (GetOnAppDispatcher(out dispatched))
                        return dispatched;

                    FiberBuffer dibSection = comImage.CreateDIBSection(); // This may throw if the process is out of memory
                    try
                    {
                        // FromHbitmap makes a GDI+ copy of the DIB section's HBITMAP. That copy is
                        // disposed once GraphicsEngine.FromBitmap has turned it into the engine's
                        // Image type.
                        using (System.Drawing.Bitmap tmp = System.Drawing.Image.FromHbitmap(new IntPtr(dibSection.HBITMAP)))
                        {
                            bitmap = GraphicsEngine.FromBitmap(tmp);
                        }
                    }
                    catch (Exception)
                    {
                        // This catch will only fire if the FiberLib interop function fails to allocate the DIB section.
                        // We'll try to re-draw the bitmap to see if we can get it to work.
                        try
                        {
                            // The second attempt draws the COM picture into a GDI+ bitmap through
                            // its device context instead of taking its DIB handle.
                            using (System.Drawing.Bitmap tmp = new System.Drawing.Bitmap(comImage.Width, comImage.Height))
                            using (System.Drawing.Bitmap bmp = GraphicsEngine.ToBitmap(bitmap))
                            {
                                using (System.Drawing.Graphics graph = System.Drawing.Graphics.FromImage(bmp))
                                {
                                    // GetHdc locks the Graphics object, so ReleaseHdc has to run
                                    // before the Graphics is used again or disposed.
                                    IntPtr hdc = graph.GetHdc();
                                    comImage.Render(hdc.ToInt32(), 0, 0, bitmap.Width, bitmap.Height);
                                    graph.ReleaseHdc(hdc);
                                    bitmap = GraphicsEngine.FromBitmap(tmp);
                                }
                            }
                            // This reads Image again, now non-null, and replaces it with an 8-bit
                            // grayscale version only if it came out as 32-bit color.
                            ConvertTo8bppIndexed();
                        }
                        catch (Exception)
                        {
                            // This catch will only fire if the FiberLib interop function fails to allocate the DIB section.
                            // We'll try to get the DIB section another way.
                            string directory = Path.Combine(Path.GetTempPath(), "FCProTempImages");
                            // The static constructor may have emptied the folder, and it may never
                            // have existed, so it is created on demand.
                            if (!Directory.Exists(directory))
                                Directory.CreateDirectory(directory);
                            // A new GUID per file keeps concurrent fallbacks from overwriting each
                            // other's temp bitmaps.
                            string filename = Path.Combine(directory, Guid.NewGuid().ToString() + ".bmp");
                            dibSection.SaveToBmp(filename); // Hopefully this works
                            dibSection = null;
                            bitmap = GraphicsEngine.Current.FromFile(filename);
                        }
                    }
                    dibSection = null; // Deallocate the DIB section resources before we return
                }
                return bitmap;
            }
            set
            {
                // This is a reference comparison. Assigning the same instance again leaves
                // comImage intact.
                if (bitmap != value)
                {
                    bitmap = value;
                    comImage = null; // Clear this out so we'll reconstruct from the Image the next time it's called upon
                }
            }
        }

        /// <summary>
        /// Gets or sets the <see cref="ImageMetadata"/> object.
        /// </summary>
        public virtual ImageMetadata Metadata { get; set; }

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="FCProImage"/> class.
        /// </summary>
        public FCProImage()
        {
            // Every constructor that chains here starts with a non-null Metadata. The
            // MicroscopeFrameData and BinaryReaderEx constructors do not chain and take Metadata
            // from their source.
            Metadata = new ImageMetadata();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FCProImage"/> class.
        /// </summary>
        /// <param name="image">The <see cref="Bitmap"/> object.</param>
        public FCProImage(Image image)
            : this()
        {
            // Assigning through the property rather than the field also clears any COM picture.
            Image = image;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FCProImage"/> class.
        /// </summary>
        /// <param name="source">The source image.</param>
        public FCProImage(FCProImage source)
            : this()
        {
            // Metadata is assigned straight from the source, while the image and every overlay
            // bitmap are cloned below.
            Metadata = source.Metadata;
            // Reading source.Image may first convert a COM-only source into a managed bitmap.
            Image = source.Image.Clone();
            if (source.Overlay != null)
            {
                // The copy gets its own overlay with new line, circle and bitmap lists.
                // FeatureInfoMap is assigned as is.
                Overlay = new GraphicOverlay();
                Overlay.Lines.AddRange(source.Overlay.Lines);
                Overlay.Circles.AddRange(source.Overlay.Circles);
                Overlay.FeatureInfoMap = source.Overlay.FeatureInfoMap;
                foreach (Image overlay in source.Overlay.Bitmaps)
                {
                    Overlay.Bitmaps.Add(overlay.Clone());
                }
            }
        }

        /// <summary>
        /// Builds an 8-bit grayscale image from the video frame's raw bytes and rescales its
        /// measurements. NMPerPixel is divided by 1000, so 250 becomes 0.25 microns per pixel. The
        /// fiber center values are divided by 10, so FiberCenterX 3200 becomes XCenter 320.
        /// </summary>
        public FCProImage(VideoImage src, MagnificationType magnification)
            : this()
        {
            Image = CreateBitmap(src.Image, src.Width, src.Height);
            Metadata.MicronsPerPixel = src.NMPerPixel / 1000d;
            Metadata.FiberCircle = new FiberCircle
            {
                XCenter = src.FiberCenterX / 10d,
                YCenter = src.FiberCenterY / 10d
            };
            Metadata.FocusQuality = src.FocusQuality;
            // The timestamp is the local time at construction, not a time carried by the video
            // frame.
            Metadata.TimeStamp = DateTime.Now;
            Metadata.Magnification = magnification;
            Metadata.FocusQuality = src.FocusQuality;
        }

        /// <summary>
        /// This constructor does not chain to the default one, so Metadata is exactly what the
        /// frame supplies.
        /// </summary>
        public FCProImage(MicroscopeFrameData frame)
        {
            // A COM-backed frame keeps its picture without copying pixels. The managed bitmap is
            // built only when Image is first read.
            ComMicroscopeFrameData comFrame = frame as ComMicroscopeFrameData;
            if (comFrame != null)
            {
                ComImage = comFrame.ComImage;
            }
            else
            {
                // CreateBitmap returns null when the frame has no ImageBytes, leaving the image
                // empty.
                Image = CreateBitmap(frame.ImageBytes, frame.Width, frame.Height);
            }
            Metadata = frame.Metadata;
        }

        internal FCProImage(FiberLib.IPictureEx comImage)
            : this()
        {
            ComImage = comImage;
        }

        #endregion

        #region Interop menthods

        /// <summary>
        /// Gets a value indicating whether this PictureImage has a FiberLib IPictureEx.
        /// </summary>
        internal bool HasComImage
        {
            // Unlike the ComImage getter, this check never triggers a conversion from the bitmap.
            get { return comImage != null; }
        }

        /// <summary>
        /// Gets a <see cref="FiberLib.IPictureEx"/> image representation of this image as a FiberLib-based image.
        /// </summary>
        internal FiberLib.IPictureEx ComImage
        {
            // Builds the COM picture from the managed bitmap on first read when only the bitmap is
            // set. Otherwise it returns the cached or assigned picture, or null when neither form
            // exists.
            get
            {
                // If the ComImage doesn't exist, initialize a new IImageVPAEx and copy the data from the bitmap
                if (comImage == null && bitmap != null)
                {
                    FiberLib.IImageVPA imgV = new FiberImageClass();
                    ((IImageVPAExPlus)imgV).Create(bitmap.Width, bitmap.Height, 1, 8, 1);

                    IntPtr p = IntPtr.Zero;
                    IntPtr pimg = IntPtr.Zero;
                    IntPtr pPxls = IntPtr.Zero;
                    try
                    {
                        // pPxls is a one-pointer unmanaged cell holding zero, passed to VPA. After
                        // VPA returns, pimg is used as the destination address for the pixel copy.
                        pPxls = Marshal.AllocHGlobal(Marshal.SizeOf(p));
                        Marshal.WriteIntPtr(pPxls, p);
                        imgV.VPA(0, ref pimg, pPxls);

                        using (System.Drawing.Bitmap bmp = GraphicsEngine.ToBitmap(this.bitmap))
                        {
                            var bit = bmp.LockBits(new System.Drawing.Rectangle(0, 0, this.bitmap.Width, this.bitmap.Height), System.Drawing.Imaging.ImageLockMode.ReadOnly, bmp.PixelFormat);
                            // Stride can be negative for bottom-up bitmaps, hence Math.Abs. Rows
                            // are padded to a multiple of 4 bytes: an 8-bit image 641 wide has a
                            // stride of 644, so 480 rows need 309,120 bytes.
                            byte[] rawData = new byte[Math.Abs(bit.Stride) * this.bitmap.Height];
                            Marshal.Copy(bit.Scan0, rawData, 0, rawData.Length);
                            // The copy is staged through a managed array because Marshal.Copy has
                            // no overload that copies from one unmanaged address to another.
                            Marshal.Copy(rawData, 0, pimg, rawData.Length);
                            bmp.UnlockBits(bit);
                        }
                    }
                    finally
                    {
                        // Only the cell from AllocHGlobal is freed here, even when the copy
                        // throws. pimg is not released by this code.
                        if (pPxls != IntPtr.Zero)
                            Marshal.FreeHGlobal(pPxls);
                    }
                    // The cast uses as, so comImage stays null if the created object does not
                    // expose IPictureEx.
                    comImage = imgV as IPictureEx;
                }
                return comImage;
            }
            set
            {
                if(comImage != value)
                {
                    comImage = value;
                    bitmap = null; // Clear this out so we'll reconstruct from the ComImage the next time it's called upon
                }
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Renders an annotated overlay from inspection results and attaches it to the image.
        /// </summary>
        /// <param name="inspectionResult">The inspection results.</param>
        public void BuildOverlays(SingleInspectionResult inspectionResult)
        {
            // With a null secondary result, only the primary result's scratches, defects and
            // tooltips are drawn.
            BuildOverlays(inspectionResult, null);
        }

        /// <summary>
        /// Renders an annotated overlay from inspection results and attaches it to the image.
        /// </summary>
        /// <param name="primaryResult">The primary inspection results or low magnification result.</param>
        /// <param name="secondaryResult">The secondary inspection results or high magnification result.</param>
        public void BuildOverlays(SingleInspectionResult primaryResult, SingleInspectionResult secondaryResult)
        {
            // Any existing overlay is replaced entirely rather than merged.
            Overlay = new GraphicOverlay();
            Overlay.Lines.AddRange(GetLineOverlays(primaryResult, secondaryResult));
            // Circles come only from the primary result. The secondary result adds lines, defect
            // pixels and tooltips.
            Overlay.Circles.AddRange(GetCircleOverlays(primaryResult));
            Overlay.Bitmaps.Add(GetBitmapOverlay(primaryResult, secondaryResult));
            Overlay.FeatureInfoMap = GetFeatureInfoMap(primaryResult, secondaryResult);
        }

        /// <summary>
        /// Scratch endpoints are in microns relative to the glass center and become fractions of
        /// the primary image size. With xCenter 320 px, X1 = 25 µm, 0.5 µm/px and width 640, X1
        /// becomes (320 + 50) / 640 ≈ 0.578. Y is subtracted from the center instead of added.
        /// </summary>
        private static IList<LineOverlay> GetLineOverlays(SingleInspectionResult primaryResult, SingleInspectionResult secondaryResult)
        {
            List<LineOverlay> overlays = new List<LineOverlay>();
            // Without a raw result the list stays empty. primaryResult itself is not null-checked.
            if (primaryResult.RawResult != null)
            {
                List<Scratch> scratches = primaryResult.RawResult.Features.Where(f => f is Scratch).Cast<Scratch>().ToList();
                // Secondary scratches are converted below with the primary image's scale and glass
                // center, exactly like the primary ones.
                if (secondaryResult != null && secondaryResult.RawResult != null)
                    scratches.AddRange(secondaryResult.RawResult.Features.Where(f => f is Scratch).Cast<Scratch>());
                double scale = primaryResult.Image.Metadata.MicronsPerPixel;
                double width = primaryResult.Image.Image.Width;
                double height = primaryResult.Image.Image.Height;
                double xCenter = primaryResult.RawResult.XGlassCenterPix;
                double yCenter = primaryResult.RawResult.YGlassCenterPix;
                foreach (Scratch scratch in scratches)
                {
                    LineOverlay overlay = new LineOverlay();
                    overlay.X1 = (xCenter + scratch.X1 / scale) / width;
                    overlay.X2 = (xCenter + scratch.X2 / scale) / width;
                    overlay.Y1 = (yCenter - scratch.Y1 / scale) / height;
                    overlay.Y2 = (yCenter - scratch.Y2 / scale) / height;
                    // Pass or fail decides the pen color. The width is always one pixel.
                    overlay.PenColor = scratch.Passes ? ScratchColor : FailColor;
                    overlay.PenWidthPx = 1;
                    var descriptionBuilder = new System.Text.StringBuilder();
                    if (scratch.ScratchType == ScratchType.Dark)
                    {
                        descriptionBuilder.AppendLine("Dark Scratch".Localize());
                    }
                    else
                    {
                        descriptionBuilder.AppendLine("Scratch".Localize());
                    }
                    // The localized text serves as the format string, so the value appears only if
                    // the translated resource contains a {0} placeholder.
                    descriptionBuilder.AppendFormat("Length:".Localize(), scratch.Length.ToString("f1"));
                    descriptionBuilder.AppendLine();

                    // FCPX-1280 - report width value of "lt 2" if measured value is lt 2 microns
                    if (scratch.Width >= 2 || FCProEnvironment.IsScratchArtifactEdition)
                    {
                        // Width is shown with three decimals and length with one.
                        descriptionBuilder.AppendFormat("Width:".Localize(), scratch.Width.ToString("f3"));
                    }
                    else
                    {
                        descriptionBuilder.Append("Width: lt 2".Localize());
                    }
                    descriptionBuilder.AppendLine();

                    if (scratch.IntersectsCore)
                    {
                        descriptionBuilder.AppendFormat("Intersects Core: yes".Localize());
                    }
                    else
                    {
                        descriptionBuilder.AppendFormat("Intersects Core: no".Localize());
                    }
                    descriptionBuilder.AppendLine();
                    if (FCProEnvironment.IsScratchArtifactEdition)
                    {
                        // The scratch artifact edition uses a fixed, unlocalized format with the
                        // strength rounded to four significant figures.
                        descriptionBuilder.AppendFormat("Strength: {0}", scratch.Quality.RoundToSigFigsString(4));
                    }
                    else
                    {
                        descriptionBuilder.AppendFormat("Strength:".Localize(), scratch.Quality.RoundToSigFigsString(4));
                    }

                    // The label is appended right after the strength with no newline. High
                    // magnification gives "$7" and other magnifications give "$-7" for label 7.
                    if (primaryResult.Image.Metadata.Magnification == MagnificationType.High)
                        descriptionBuilder.AppendFormat("${0}", scratch.Label);
                    else
                        descriptionBuilder.AppendFormat("$-{0}", scratch.Label);
                    overlay.Description = descriptionBuilder.ToString();
                    overlays.Add(overlay);
                }
            }
            return overlays;
        }

        /// <summary>
        /// Radii and centers are fractions of the image size, and every radius is divided by width.
        /// With a 125 µm outer diameter, 0.5 µm/px and width 640, the radius is 0.5 × 125 / 0.5 /
        /// 640 ≈ 0.098.
        /// </summary>
        private static IList<CircleOverlay> GetCircleOverlays(SingleInspectionResult inspectionResult)
        {
            IList<CircleOverlay> overlays = new List<CircleOverlay>();
            if (inspectionResult != null && inspectionResult.RawResult != null)
            {
                double scale = inspectionResult.Image.Metadata.MicronsPerPixel;
                double width = inspectionResult.Image.Image.Width;
                double height = inspectionResult.Image.Image.Height;
                double xCenter = inspectionResult.RawResult.XGlassCenterPix / width;
                double yCenter = inspectionResult.RawResult.YGlassCenterPix / height;
                // One ring per profile zone, added even when its radius is zero, unlike the core,
                // hole and cladding rings.
                foreach (InspectionZone zone in inspectionResult.Profile.Criteria.Zones)
                {
                    CircleOverlay outerring = new CircleOverlay();
                    outerring.PenColor = zone.OuterDiameterColor;
                    outerring.Radius = 0.5 * zone.OuterDiameter / scale / width;
                    outerring.XCenter = xCenter;
                    outerring.YCenter = yCenter;
                    outerring.Description = zone.Name + "\n" + MiscUtils.FormatAux("OuterDiameter".Localize(), zone.OuterDiameter.ToString("f1"));
                    overlays.Add(outerring);
                }
                // Ball and flat lens profiles get no core, hole or cladding rings, only zone rings
                // and the polish area.
                if (inspectionResult.Profile.FiberType != FiberType.BallLens
                    && inspectionResult.Profile.FiberType != FiberType.FlatLens)
                {
                    CircleOverlay core = new CircleOverlay();
                    core.PenColor = CoreColor;
                    core.Radius = 0.5 * inspectionResult.Profile.CoreDiameter / scale / width;
                    core.XCenter = xCenter;
                    core.YCenter = yCenter;
                    core.Description = "Core Ring".Localize() + "\n" + MiscUtils.FormatAux("Diameter:".Localize(), inspectionResult.Profile.CoreDiameter.ToString("f1"));
                    // A zero core diameter gives a zero radius, and that ring is left out.
                    if (core.Radius > 0)
                        overlays.Add(core);

                    if (inspectionResult.Image != null && inspectionResult.Image.Metadata != null)
                    {
                        // The hole ring is drawn only for these four microscope types, and only
                        // when the image and its metadata exist.
                        if (inspectionResult.Image.Metadata.MicroscopeType == MicroscopeType.FV
                            || inspectionResult.Image.Metadata.MicroscopeType == MicroscopeType.FV200X
                            || inspectionResult.Image.Metadata.MicroscopeType == MicroscopeType.FV400XL
                            || inspectionResult.Image.Metadata.MicroscopeType == MicroscopeType.FV80X)
                        {
                            CircleOverlay holering = new CircleOverlay();
                            holering.PenColor = HoleRingColor;
                            holering.Radius = 0.5 * inspectionResult.RawResult.HoleDiameter / scale / width;
                            // Hole center offsets are in microns from the glass center. X is added
                            // and Y subtracted, the same way scratch endpoints are placed.
                            holering.XCenter = xCenter + inspectionResult.RawResult.XHoleCenter / scale / width;
                            holering.YCenter = yCenter - inspectionResult.RawResult.YHoleCenter / scale / height;
                            holering.Description = "Hole Ring".Localize() + "\n" + MiscUtils.FormatAux("Diameter:".Localize(), inspectionResult.RawResult.HoleDiameter.ToString("f1"));
                            if (holering.Radius > 0)
                                overlays.Add(holering);
                        }
                    }

                    CircleOverlay cladding = new CircleOverlay();
                    cladding.PenColor = CladdingColor;
                    cladding.Radius = 0.5 * inspectionResult.Profile.CladdingDiameter / scale / width;
                    cladding.XCenter = xCenter;
                    cladding.YCenter = yCenter;
                    cladding.Description = "Cladding Ring".Localize() + "\n" + MiscUtils.FormatAux("Diameter:".Localize(), inspectionResult.Profile.CladdingDiameter.ToString("f1"));
                    if (cladding.Radius > 0)
                        overlays.Add(cladding);
                }

                // The polish-area circle needs the center X, center Y and diameter all present. A
                // missing value skips it silently.
                RawInspectionResult rawResult = inspectionResult.RawResult;

                if (rawResult.EndfaceCenterX.HasValue)
                {
                    if (rawResult.EndfaceCenterY.HasValue)
                    {
                        if (rawResult.EndfaceDiameter.HasValue)
                        {
                            CircleOverlay OverlayCircles = new CircleOverlay();
                            OverlayCircles.PenColor = EndfaceColor;
                            OverlayCircles.Radius = 0.5 * rawResult.EndfaceDiameter.Value / scale / width;
                            // Unlike the other circles, this center is not offset from the glass
                            // center. It is the raw value divided by scale and image size.
                            OverlayCircles.XCenter = rawResult.EndfaceCenterX.Value / scale / width;
                            OverlayCircles.YCenter = rawResult.EndfaceCenterY.Value / scale / height;
                            OverlayCircles.Description = "Polish Area".Localize() + "\n" + "Diameter:".Localize(rawResult.EndfaceDiameter.Value.ToString("f1"));
                            overlays.Add(OverlayCircles);
                        }
                    }
                }
            }
            return overlays;
        }

        /// <summary>
        /// Draws the secondary defect bitmap over the primary one so both glass centers line up.
        /// With primary 0.5 and secondary 0.25 µm/px the ratio is 0.5, so a 640×480 secondary is
        /// drawn at 320×240. It is shifted by 320 − 330 × 0.5 = 155 px when the centers are 320 and
        /// 330.
        /// </summary>
        private static Image GetBitmapOverlay(SingleInspectionResult primaryResult, SingleInspectionResult secondaryResult)
        {
            Image primary = GetBitmapOverlay(primaryResult);

            // If any part of either result is missing, only the primary defect bitmap is returned.
            if (secondaryResult != null
                && secondaryResult.RawResult != null
                && primaryResult != null
                && primaryResult.Image != null
                && primaryResult.RawResult != null)
            {
                Image secondary = GetBitmapOverlay(secondaryResult);
                double ratio = secondaryResult.Image.Metadata.MicronsPerPixel / primaryResult.Image.Metadata.MicronsPerPixel;
                float shiftx = (float)(primaryResult.RawResult.XGlassCenterPix - (secondaryResult.RawResult.XGlassCenterPix * ratio));
                float shifty = (float)(primaryResult.RawResult.YGlassCenterPix - (secondaryResult.RawResult.YGlassCenterPix * ratio));
                float width = (float)(secondary.Width * ratio);
                float height = (float)(secondary.Height * ratio);
                primary = GraphicsEngine.Current.Combine(primary, secondary, shiftx, shifty, width, height);
            }

            return primary;
        }

        /// <summary>
        /// Creates a 32-bit bitmap the size of the image and colors only the pixels whose
        /// feature-map label belongs to a Defect. Scratches and unknown labels are not painted,
        /// since scratches are drawn as lines.
        /// </summary>
        private static Image GetBitmapOverlay(SingleInspectionResult inspectionResult)
        {
            int width = inspectionResult.Image.Image.Width;
            int height = inspectionResult.Image.Image.Height;
            Image32BitColor overlay = new Image32BitColor(width, height);

            if (inspectionResult != null
                && inspectionResult.RawResult != null
                && inspectionResult.RawResult.FeatureMap != null)
            {
                short[,] featureMap = inspectionResult.RawResult.FeatureMap;
                // ToDictionary throws if two features share a label, so labels have to be unique
                // within a result.
                Dictionary<int, Feature> featureLabels = inspectionResult.RawResult.Features.ToDictionary(f => f.Label);
                for (int y = 0; y < height; ++y)
                {
                    for (int x = 0; x < width; ++x)
                    {
                        // The feature map is indexed [x, y] and must be at least width by height,
                        // or indexing throws.
                        int label = featureMap[x, y];
                        if (featureLabels.ContainsKey(label))
                        {
                            Defect defect = featureLabels[label] as Defect;
                            if (defect != null)
                            {
                                Color color = Transparent;
                                if (defect.DefectType == DefectType.Dirt)
                                {
                                    // Dirt is blue when passing, and every other defect type is
                                    // yellow when passing. A failing defect is red regardless of
                                    // type.
                                    color = defect.Passes ? DirtColor : FailColor;
                                }
                                else
                                {
                                    color = defect.Passes ? ChipColor : FailColor;
                                }
                                overlay.SetPixel(x, y, color);
                            }
                        }
                    }
                }
            }

            return overlay;
        }

        /// <summary>
        /// Builds tooltip maps for both results, plus the scale and shift that map primary pixels
        /// onto secondary pixels. With 0.5 and 0.25 µm/px the scale is 2. With centers 320 and 330
        /// the shift is 330 − 320 × 2 = −310, and 320 × 2 − 310 = 330 lands on the secondary
        /// center.
        /// </summary>
        private static FeatureInfoMap GetFeatureInfoMap(SingleInspectionResult primaryResult, SingleInspectionResult secondaryResult)
        {
            FeatureInfoMap map = new FeatureInfoMap();
            map = new FeatureInfoMap();
            map.PrimaryMap = GetFeatureInfoMap(primaryResult);
            if (secondaryResult != null
                && secondaryResult.RawResult != null
                && primaryResult != null
                && primaryResult.RawResult != null)
            {
                map.SecondaryMap = GetFeatureInfoMap(secondaryResult);
                map.ScaleTransform = primaryResult.Image.Metadata.MicronsPerPixel / secondaryResult.Image.Metadata.MicronsPerPixel;
                map.ShiftTransformX = secondaryResult.RawResult.XGlassCenterPix - (primaryResult.RawResult.XGlassCenterPix * map.ScaleTransform);
                map.ShiftTransformY = secondaryResult.RawResult.YGlassCenterPix - (primaryResult.RawResult.YGlassCenterPix * map.ScaleTransform);
            }
            return map;
        }

        /// <summary>
        /// Gives each pixel the tooltip of the defect under it. Text is built once per label and
        /// cached in infoStrings. Non-defect features get an empty string, and pixels without a
        /// known label stay null.
        /// </summary>
        private static string[,] GetFeatureInfoMap(SingleInspectionResult inspectionResult)
        {
            int width = inspectionResult.Image.Image.Width;
            int height = inspectionResult.Image.Image.Height;
            string[,] infoMap = new string[width, height];
            Dictionary<int, string> infoStrings = new Dictionary<int, string>();
            if (inspectionResult != null
                && inspectionResult.RawResult != null
                && inspectionResult.RawResult.FeatureMap != null)
            {
                short[,] featureMap = inspectionResult.RawResult.FeatureMap;
                Dictionary<int, Feature> featureLabels = inspectionResult.RawResult.Features.ToDictionary(f => f.Label);
                for (int y = 0; y < height; ++y)
                {
                    for (int x = 0; x < width; ++x)
                    {
                        int label = featureMap[x, y];
                        if (featureLabels.ContainsKey(label))
                        {
                            Defect defect = featureLabels[label] as Defect;
                            StringBuilder sb = new StringBuilder();
                            string info = string.Empty;
                            if (defect != null)
                            {
                                if (!infoStrings.ContainsKey(label))
                                {
                                    if (defect.DefectType == DefectType.Dirt)
                                    {
                                        sb.AppendLine("ImageToolTips/Contamination".Localize());
                                        sb.AppendFormat("Diameter:".Localize(), defect.Diameter.ToString("f1"));
                                        sb.AppendLine();
                                        sb.AppendFormat("Area:".Localize(), defect.Area.ToString("f1"));
                                    }
                                    else
                                    {
                                        sb.AppendLine("Pit/Chip".Localize());
                                        sb.AppendFormat("Diameter:".Localize(), defect.Diameter.ToString("f1"));
                                        sb.AppendLine();
                                        sb.AppendFormat("Radial Extent:".Localize(), defect.MaxRadialExtent.ToString("f1"));
                                        sb.AppendLine();
                                        sb.AppendFormat("Area:".Localize(), defect.Area.ToString("f1"));
                                    }
                                    // This uses the same "$" or "$-" label suffix as the scratch
                                    // descriptions, so both tooltip sources mark magnification
                                    // alike.
                                    if (inspectionResult.Image.Metadata.Magnification == MagnificationType.High)
                                        sb.AppendFormat("${0}", label);
                                    else
                                        sb.AppendFormat("$-{0}", label);
                                    infoStrings[label] = sb.ToString();
                                }
                                info = infoStrings[label];
                            }
                            infoMap[x, y] = info;
                        }
                    }
                }
            }

            return infoMap;
        }

        /// <summary>
        /// Returns a copy whose pixels inside the fiber circle are remapped for contrast. Each gray
        /// level maps to the square root of its cumulative histogram fraction, scaled between the
        /// lower and upper thresholds. With thresholds 40 and 200, the lower one halves to 20. A
        /// level whose cumulative fraction is 0.25 then maps to √0.25 × 180 + 20 = 110.
        /// </summary>
        public static FCProImage CreateScratchViewImage(FCProImage image, double dScratchSensitivity, MicroscopeType microscopeType)
        {
            var scratchViewImage = new FCProImage(image);
            uint sum = 0;
            var runningTotals = new List<uint>();
            // Smartphone Adapter Port and Digital Microscope users see no image if the Fiber Circle
            // is not defined.
            if (image.Metadata.FiberCircle == null)
            {
                // Without a fiber circle, the returned copy is identical to the input, overlay
                // included.
                return scratchViewImage;
            }
            var fiberCircleEx = image.Metadata.FiberCircle;
            // The histogram bins are built from the image data together with the fiber circle.
            var histogram = new Histogram(Histogram.GetBins(
                                              image.Image.Data,
                                              image.Width,
                                              image.Height,
                                              fiberCircleEx));
            int upperThreshold = 0, lowerThreshold = 0;
            double trimFromlowerBinPct;
            double trimFromUpperBinPct;
            double lowerBoundTrimPercentageDefault = 0.01;
            double upperBoundTrimPercentageDefault = 0.01;

            //FCPX-723 Some images (usually -7,-8,-9 artifacts) we are getting artifacts that are on the edge of core.
            //those shouldn't be flagged as defects, need to have a more restrrigtive upper and lower trim thresholds for FV-200X and FV-80X
            //images. Here this is basically setting a histogram tuning to address stray artifacts that are visible directly beneith the fiber
            //circle that are definitively not categorized as artifact. performing an adjustment to increase the trim percentage to a higher value.
            if((MicroscopeUtils.IsFVFamily(microscopeType)  &&  (dScratchSensitivity < 1.00) ))
            {
                trimFromlowerBinPct = 0.10;
                trimFromUpperBinPct = 0.10;
            }
            else
            {
                trimFromlowerBinPct = lowerBoundTrimPercentageDefault;
                trimFromUpperBinPct = upperBoundTrimPercentageDefault;
            }

            Histogram.AutoThresholdTrim(histogram, trimFromlowerBinPct, ref lowerThreshold, trimFromUpperBinPct, ref upperThreshold);
            // Integer division, so an odd threshold rounds down: 41 becomes 20.
            lowerThreshold = lowerThreshold / 2; // lower this further to capture artifacts
            for (int i = 0; i < histogram.Bins.Length; i++)
            {
                // After this loop, sum holds the total count, and runningTotals[i] is the count of
                // all bins up to and including i.
                sum += histogram.Bins[i];
                runningTotals.Insert(i, sum);
            }
            var lookupTable = new List<byte>();
            for (int i = 0; i < histogram.Bins.Length; i++)
            {
                // The result always lies between lowerThreshold and upperThreshold. Convert.ToByte
                // rounds it and throws outside 0–255. An empty histogram gives sum 0, so the
                // division yields NaN and the conversion throws.
                double dN = Math.Sqrt(((double)runningTotals[i] / sum)) * (upperThreshold - lowerThreshold) + lowerThreshold;
                lookupTable.Insert(i, Convert.ToByte(dN));
            }
            // Pixel data is row-major, so index x + y × width addresses column x of row y. Pixels
            // outside the fiber circle keep their original values.
            for (int x = 0; x < scratchViewImage.Width; ++x)
            {
                for (int y = 0; y < scratchViewImage.Height; ++y)
                {
                    // Only interested in brightening the pixels in or near the circle, 
                    // outside it, alter nothing
                    if (fiberCircleEx != null
                        && fiberCircleEx.ContainsPoint(new System.Drawing.Point(x, y)))
                    {
                        scratchViewImage.Image.Data[x + (y * scratchViewImage.Width)] =
                            lookupTable[scratchViewImage.Image.Data[x + (y * image.Width)]];
                    }
                }
            }
            // The copy takes the input's overlay reference in place of the overlay cloned by the
            // copy constructor.
            scratchViewImage.Overlay = image.Overlay;
            return scratchViewImage;
        }

        /// <summary>
        /// Crops a window half the width and half the height of the low-magnification overlay,
        /// centered on the fiber, and scales it to the high-magnification size. For 640×480 with
        /// center (300, 260): x1 = 300 − 160 = 140 and y1 = 260 − 120 = 140. Both are clamped to at
        /// most 320 and 240, so source pixels 140–460 by 140–380 fill the whole target.
        /// </summary>
        public static System.Drawing.Bitmap GetHighMagBitmapOverlay(SingleInspectionResult highMagResult,
                                                                    SingleInspectionResult lowMagResult,
                                                                    System.Drawing.Bitmap lowMagOverlay)
        {
            var highMagOverlay = new System.Drawing.Bitmap(highMagResult.Image.Width, highMagResult.Image.Height, 
                                                           System.Drawing.Imaging.PixelFormat.Format32bppArgb);

            // we don't support NULL params anymore, no more drawing the low mag bitmap into the hi mag result or an empty 
            // one if we don't have the low mag result
            if (highMagResult == null || lowMagResult == null || lowMagOverlay == null)
            {
                // When any input is null, a blank bitmap of the high-magnification size is
                // returned and nothing is drawn.
                return highMagOverlay;
            }

            int lowMagWidth = lowMagResult.Image.Width;
            int lowMagHeight = lowMagResult.Image.Height;

            // Dividing by the width and then multiplying back below gives the fiber center in
            // low-magnification pixels.
            double xCenter = (lowMagResult.Image.Metadata.FiberCircle.XCenter / lowMagWidth); // fiber center as a fraction of the image size
            double yCenter = (lowMagResult.Image.Metadata.FiberCircle.YCenter / lowMagHeight);
            int x1 = (int)Math.Max(0, (xCenter * lowMagWidth) - (lowMagWidth / 4));
            int y1 = (int)Math.Max(0, (yCenter * lowMagHeight) - (lowMagHeight / 4));
            // Clamping keeps the half-size window fully inside the low-magnification image, so the
            // fiber is off-center in the crop when it sits near an edge.
            x1 = (int)Math.Min(x1, lowMagWidth - (lowMagWidth / 2));
            y1 = (int)Math.Min(y1, lowMagHeight - (lowMagHeight / 2));

            var sourceRect = new System.Drawing.Rectangle(x1, y1, lowMagWidth / 2, lowMagHeight / 2);
            var destRect = new System.Drawing.RectangleF(0, 0, highMagResult.Image.Width, highMagResult.Image.Height);
            using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(highMagOverlay))
            {
                // Nearest-neighbor scaling keeps each overlay color exact, with no blended edge
                // pixels between defect colors.
                g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;
                g.DrawImage(lowMagOverlay, destRect, sourceRect, System.Drawing.GraphicsUnit.Pixel);
            }
            
            return highMagOverlay;
        }

        /// <summary>
        /// The byte overload reads two bytes per pixel, row by row, into the [x, y] short layout.
        /// </summary>
        public static FCProImage BuildFeatureMapDebugImage(byte[] featureMap, int width, int height)
        {
            return BuildFeatureMapDebugImage(To2DShortArray(featureMap, width, height));
        }

        /// <summary>
        /// The int overload takes one element per pixel, row by row.
        /// </summary>
        public static FCProImage BuildFeatureMapDebugImage(int[] featureMap, int width, int height)
        {
            return BuildFeatureMapDebugImage(To2DShortArray(featureMap, width, height));
        }

        /// <summary>
        /// Produces a white grayscale image whose overlay marks every non-zero label with an opaque
        /// black pixel. Each marked pixel's tooltip is its label number, so a feature map can be
        /// inspected visually.
        /// </summary>
        public static FCProImage BuildFeatureMapDebugImage(short[,] featureMap)
        {
            int width = featureMap.GetLength(0);
            int height = featureMap.GetLength(1);
            byte[] data = new byte[width * height];
            for (int i = 0; i < data.Length; ++i)
            {
                data[i] = 255;
            }
            Image8BitGrayscale bitmap = new Image8BitGrayscale(width, height, data);
            Image32BitColor overlay = new Image32BitColor(width, height);
            string[,] infoMap = new string[width, height];
            for (int y = 0, j = 0; y < height; ++y)
            {
                for (int x = 0; x < width; ++x)
                {
                    short pixel = featureMap[x, y];
                    if (pixel != 0)
                    {
                        overlay.SetPixel(x, y, Color.FromArgb(255, 0, 0, 0));
                        infoMap[x, y] = pixel.ToString();
                    }
                    j += 2; // 2 Bytes per pixel
                }
            }

            FCProImage image = new FCProImage() { Image = bitmap };
            GraphicOverlay graphicOverlay = new GraphicOverlay();
            graphicOverlay.Bitmaps.Add(overlay);
            graphicOverlay.FeatureInfoMap = new FeatureInfoMap() { PrimaryMap = infoMap };
            image.Overlay = graphicOverlay;
            return image;
        }

        private static short[,] To2DShortArray(byte[] src, int width, int height)
        {
            short[,] dest = new short[width, height];
            for (int y = 0, k = 0; y < height; ++y)
            {
                for (int x = 0; x < width; ++x)
                {
                    // BitConverter uses the machine's byte order. On a little-endian machine the
                    // bytes 0x05, 0x00 give 5. src must hold 2 × width × height bytes, or ToInt16
                    // throws.
                    short value = BitConverter.ToInt16(src, k);
                    dest[x, y] = value;
                    k += 2; // 2 Bytes per pixel
                }
            }
            return dest;
        }

        private static short[,] To2DShortArray(int[] src, int width, int height)
        {
            short[,] dest = new short[width, height];
            for (int y = 0, k = 0; y < height; ++y)
            {
                for (int x = 0; x < width; ++x)
                {
                    // The cast keeps only the low 16 bits in the default unchecked context, so
                    // 70000 becomes 4464.
                    dest[x, y] = (short)src[k];
                    k += 1;
                }
            }
            return dest;
        }

        #endregion

        #region File IO methods

        /// <summary>
        /// Serializes the specified image to a file.
        /// </summary>
        /// <param name="image">The image.</param>
        /// <param name="filePath">The output file path.</param>
        public static void SerializeToFile(FCProImage image, string filePath)
        {
            // File.Create overwrites any existing file at this path.
            using (FileStream fs = File.Create(filePath))
            {
                BinaryFormatter bf = new BinaryFormatter();
                // BinaryFormatter calls GetObjectData, so the image, overlay, metadata and a
                // version number are written.
                bf.Serialize(fs, image);
            }
        }

        /// <summary>
        /// Deserializes an image from the specified file.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        /// <returns></returns>
        public static FCProImage DeserializeFromFile(string filePath)
        {
            FCProImage returnImage = null;
            using (FileStream fs = File.Open(filePath, FileMode.Open, FileAccess.Read))
            {
                BinaryFormatter bf = new BinaryFormatter();
                // The binder from CombinedInspectionResult resolves stored type names while
                // reading. The as cast gives null if the root object is not an FCProImage.
                bf.Binder = CombinedInspectionResult._DeserializationBinder;
                returnImage = bf.Deserialize(fs) as FCProImage;
            }
            return returnImage;
        }

        /// <summary>In contrast with the methods above which throw exceptions upon any problems which occur,
        /// this method attempts to retrieve the FCProImage from a serialized file and returns null if unable to</summary>
        public static FCProImage TryGetFromFile(string filePath)
        {
            FCProImage returnImage = null;
            try
            {
                string extension = Path.GetExtension(filePath).ToLowerInvariant();
                switch (extension)
                {
                    case ".png":
                        // Try to locate embedded FCProImage
                        PngImage png = new PngImage(filePath);
                        // A PNG with an embedded FCProImage object returns that object, with its
                        // image replaced by the PNG's own pixels.
                        if (png.EmbeddedObjects.ContainsKey("FCProImage"))
                        {
                            returnImage = png.EmbeddedObjects["FCProImage"] as FCProImage;
                            returnImage.Image = png.Image; // Replace the temporary bitmap field with the real embedded PNG's
                        }
                        else if (png.EmbeddedObjects.ContainsKey("CombinedInspectionResult"))
                        {
                            CombinedInspectionResult results = png.EmbeddedObjects["CombinedInspectionResult"] as CombinedInspectionResult;
                            // The cast throws if the PNG lacks a SerializationType entry. The
                            // outer catch then turns that into a null result.
                            CombinedInspectionResult.SerializationType serializationType = (CombinedInspectionResult.SerializationType)png.EmbeddedObjects["SerializationType"];
                            switch (serializationType)
                            {
                                case CombinedInspectionResult.SerializationType.LowMag:
                                    returnImage = results.LowMagResult.Image;
                                    break;
                                case CombinedInspectionResult.SerializationType.HighMag:
                                    returnImage = results.HighMagResult.Image;
                                    break;
                                case CombinedInspectionResult.SerializationType.HighMagScratch:
                                    returnImage = results.HighMagScratchView;
                                    break;
                            }
                            // A serialization type not covered by the switch leaves returnImage
                            // null, so no image is assigned.
                            if (returnImage != null)
                                returnImage.Image = png.Image; // Replace the temporary bitmap field with the real embedded PNG's
                        }
                        else
                        {
                            // A PNG with neither embedded object falls back to the same path as
                            // the other raster formats.
                            returnImage = FromCombinedResultOrImageFile(filePath);
                        }
                        break;
                    case ".bmp":
                    case ".gif":
                    case ".jpg":
                    case ".jpeg":
                        returnImage = FromCombinedResultOrImageFile(filePath);
                        break;
                    case ".fcpi":
                        // Deserialize from FCProImage
                        returnImage = DeserializeFromFile(filePath);
                        break;
                }
            }
            catch (Exception ex) 
            {
                Console.WriteLine(ex.Message);
            }
            return returnImage;
        }

        /// <summary>
        /// First tries to read the file as a combined inspection result, even for BMP, GIF and JPEG
        /// files. If that yields null, it wraps the raw raster image with default metadata.
        /// </summary>
        private static FCProImage FromCombinedResultOrImageFile(string filePath)
        {
            FCProImage returnImage = null;
            // Try to convert to FCProImage from CombinedInspectionResult
            CombinedInspectionResult.SerializationType serializaitonType = CombinedInspectionResult.SerializationType.LowMag;
            CombinedInspectionResult cir = CombinedInspectionResult.LoadFromPngFile(filePath, ref serializaitonType);
            if (cir != null)
            {
                switch (serializaitonType)
                {
                    case CombinedInspectionResult.SerializationType.LowMag:
                        returnImage = cir.LowMagResult.Image;
                        break;
                    case CombinedInspectionResult.SerializationType.HighMag:
                        returnImage = cir.HighMagResult.Image;
                        break;
                    case CombinedInspectionResult.SerializationType.HighMagScratch:
                        returnImage = cir.HighMagScratchView;
                        break;
                }
            }
            else
            {
                // Just wrap the Image
                returnImage = new FCProImage(EVTARA.FIT.FiberChek.Graphix.GraphicsEngine.Current.FromFile(filePath));
            }
            return returnImage;
        }

        #endregion

        #region ISerializable Members

        /// <summary>
        /// Used by the serializer to retrieve object data from the object to be serialized.
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Image is read through the property, so a COM-only image is converted to a managed
            // bitmap before it is written. These keys must match the ones read in the protected
            // constructor.
            info.AddValue("Version", CurVersion);
            info.AddValue("Image", Image);
            info.AddValue("Overlay", Overlay);
            info.AddValue("Metadata", Metadata);
        }

        /// <summary>
        /// Deserialization compares stored versions against this value. Newer files throw, and
        /// older ones go through the Bitmap conversion path.
        /// </summary>
        public static readonly Version CurVersion = new Version("1.1");
        /// <summary>
        /// New instances get the current version. The deserialization constructor overwrites it
        /// with the stored version.
        /// </summary>
        private Version version = CurVersion;

        protected FCProImage(SerializationInfo info, StreamingContext context) 
        {
            // The version is read first, because it decides how the "Image" entry has to be read.
            version = info.GetValue("Version", typeof(Version)) as Version;

            if (version > CurVersion)
            {
                // Files written by a newer format are refused rather than partially read.
                throw new IncompatibleFormatVersionException(typeof(FCProImage), CurVersion, version);
            }

            // version 1.0 used the .NET Bitmap. When loading a 1.0 file, convert to a 1.1 FCProImage.
            if (version < CurVersion)
            {
                // Version 1.0 files hold a System.Drawing.Bitmap, which is converted to the
                // engine's Image type and then disposed.
                using (System.Drawing.Bitmap bmp = info.GetValue("Image", typeof(System.Drawing.Bitmap)) as System.Drawing.Bitmap)
                {
                    Image = GraphicsEngine.FromBitmap(bmp);
                }                
            }
            else
            {
                Image = info.GetValue("Image", typeof(Image)) as Image;
            }

            // The as casts leave Overlay or Metadata null when the stored entry has a different
            // type.
            Overlay = info.GetValue("Overlay", typeof(GraphicOverlay)) as GraphicOverlay;
            Metadata = info.GetValue("Metadata", typeof(ImageMetadata)) as ImageMetadata;
        }

        #endregion

        #region IFcProSerializable Members

        /// <summary>
        /// Converts an image from a 32 bit color image to an 8 bit grayscale image.
        /// </summary>
        public void ConvertTo8bppIndexed()
        {
            // Only 32-bit color images are converted. 8-bit images and a null image are left as
            // they are.
            if (Image != null && Image is Image32BitColor)
            {
                Image = GraphicsEngine.Current.ToGrayscale(Image as Image32BitColor);
            }
        }

        /// <summary>
        /// Copies as many bytes as the new grayscale image's Data array holds. A shorter input
        /// array makes Array.Copy throw, and a null array returns null.
        /// </summary>
        public static Image CreateBitmap(byte[] bytes, int width, int height)
        {
            Image img = null;
            if (bytes != null)
            {
                Image8BitGrayscale imgIndexed = new Image8BitGrayscale(width, height);
                Array.Copy(bytes, imgIndexed.Data, imgIndexed.Data.Length);
                img = imgIndexed;
            }
            return img;
        }

        /// <summary>
        /// Reads the image, overlay and metadata in the same order FASTSerialize writes them. It
        /// does not chain to the default constructor, so Metadata comes only from the stream.
        /// </summary>
        public FCProImage(BinaryReaderEx reader)
        {
            Image = reader.ReadImage();
            Overlay = reader.ReadSerializable<GraphicOverlay>();
            Metadata = reader.ReadSerializable<ImageMetadata>();
        }
        
        /// <summary>
        /// Image is read through the property here too, so a COM-only image is converted before it
        /// is written. Changing this write order breaks the BinaryReaderEx constructor.
        /// </summary>
        public void FASTSerialize(BinaryWriterEx writer)
        {
            writer.Write(Image);
            writer.Write(Overlay);
            writer.Write(Metadata);
        }

        #endregion
    }
}
