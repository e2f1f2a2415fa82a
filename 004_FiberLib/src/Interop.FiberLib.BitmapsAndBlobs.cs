namespace FiberLib
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    
    
    /// <summary>
    /// This interface describes a bitmap.
    /// </summary>
    [Guid("0F450414-CA27-4F9F-A2F7-1BC73A22B3E7")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [ComImport()]
    [ComConversionLoss()]
    public interface IBitmap
    {
        
        /// <summary>
        /// This method creates a bitmap.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void Create(int Width, int Height, int bZero);
        
        /// <summary>
        /// This method creates a bitmap. New bitmap is the same size as the
        /// specified bitmap. It is zeroed if the specified bitmap is zeroed.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void CreateFromBitmap([MarshalAs(UnmanagedType.Interface)] FiberBitmap Bitmap);
        
        /// <summary>
        /// This method zeroes all bits in the bitmap.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void Zero();
        
        /// <summary>
        /// This method turns on all bits in the bitmap.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void One();
        
        /// <summary>
        /// This method draws a straight horizontal line within a row.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void DrawHorizontalLine(int Row, int Left, int Right, DrawType How);
        
        /// <summary>
        /// This method draws a filled rectangle.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void DrawRectangle(int Left, int Top, int Right, int Bottom, DrawType How);
        
        /// <summary>
        /// This method draws a filled circle (disk).
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void DrawDisk(double XCenter, double YCenter, double Radius, DrawType How);
        
        /// <summary>
        /// This method draws a straight line.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void DrawLine(double X1, double Y1, double X2, double Y2, DrawType How);
        
        /// <summary>
        /// This method returns the interior pointer to the specified row.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        IntPtr GetRowPtr(int Row);
        
        /// <summary>
        /// This method returns the data pointer to the 8-packed pixel containing
        /// the specified bit, and the mask to isolate the bit value.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void GetBitPtr(int X, int Y, IntPtr hRow, ref byte Mask);
    }
    
    /// <summary>
    /// This interface describes methods for a graphic overlay that manages
    /// a bitmap graphic shape.
    /// </summary>
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("D77296B6-1BE7-43B7-8D11-E5F5B5CFF32D")]
    [ComImport()]
    public interface IBitmapGraphicOverlay : IGraphicOverlay
    {
        
        /// <summary>
        /// This method renders the bitmap shape inside Picture.ViewRect() to
        /// the specified device.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void Render([MarshalAs(UnmanagedType.Interface)] IPictureEx Picture, int hdcDest);
        
        /// <summary>
        /// This read-write property specifies the shape&apos;s color.
        /// </summary>
        [DispId(0x60010001)]
        [ComAliasName("stdole.OLE_COLOR")]
        uint Color
        {
            // The runtime binds calls on an IUnknown-based ComImport interface by vtable slot and
            // ignores DispId. Slots follow declaration order: Render first, then this getter, then
            // the setter. Reordering any member of this interface sends calls to the wrong native
            // entry.
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [return: ComAliasName("stdole.OLE_COLOR")]
            get;
            // OLE_COLOR keeps red in the low byte, then green, then blue. For example, 0x000000FF
            // is red and 0x00FF0000 is blue. A value built as 0xAARRGGBB needs its red and blue
            // bytes swapped before it is assigned here. In() marks the value as passed to native
            // code only.
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [param: ComAliasName("stdole.OLE_COLOR")]
            [param: In()]
            set;
        }
        
        /// <summary>
        /// This read-write property specifies a textual description of the shape.
        /// </summary>
        [DispId(0x60010003)]
        string Description
        {
            // The marshaler turns the returned BSTR into a managed string and frees the native
            // copy, so the caller has nothing to release. A null BSTR arrives as a null string, so
            // callers should handle null as well as text.
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            // The string is copied into a BSTR that lives only for the duration of the call. The
            // native side must keep its own copy if it stores the description. Assigning null
            // passes a null BSTR.
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [param: In()]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }
        
        /// <summary>
        /// This method enables the alpha buffer and returns the interface
        /// to it.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.Interface)]
        FiberBuffer EnableAlpha();
        
        /// <summary>
        /// This method clears the alpha buffer.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void DisableAlpha();
    }
    
    /// <summary>
    /// This interface describes the bitmap.
    /// </summary>
    [ComConversionLoss()]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("54D468CF-8589-40C8-AD46-5F5D67739CB8")]
    [ComImport()]
    public interface IBitmapProcess : IBitmap
    {
        
        /// <summary>
        /// This read-only property returns the bitmap width.
        /// </summary>
        [DispId(0x60010000)]
        int Width
        {
            // Width and Height take the first two slots of this interface, ahead of the members
            // repeated from IBitmap, so Create sits in a different slot here than in IBitmap. The
            // runtime maps only members declared in the interface itself, which is why the IBitmap
            // methods are declared again. Their order here must stay as listed.
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            get;
        }
        
        /// <summary>
        /// This read-only property returns the bitmap height.
        /// </summary>
        [DispId(0x60010001)]
        int Height
        {
            // Neither property has a setter, so the size is given only through Create or
            // CreateFromBitmap. Width and Height report the result of the last such call.
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            get;
        }
        
        /// <summary>
        /// This method creates a bitmap.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void Create(int Width, int Height, int bZero);
        
        /// <summary>
        /// This method creates a bitmap. New bitmap is the same size as the
        /// specified bitmap. It is zeroed if the specified bitmap is zeroed.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void CreateFromBitmap([MarshalAs(UnmanagedType.Interface)] FiberBitmap Bitmap);
        
        /// <summary>
        /// This method zeroes all bits in the bitmap.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void Zero();
        
        /// <summary>
        /// This method turns on all bits in the bitmap.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void One();
        
        /// <summary>
        /// This method draws a straight horizontal line within a row.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void DrawHorizontalLine(int Row, int Left, int Right, DrawType How);
        
        /// <summary>
        /// This method draws a filled rectangle.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void DrawRectangle(int Left, int Top, int Right, int Bottom, DrawType How);
        
        /// <summary>
        /// This method draws a filled circle (disk).
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void DrawDisk(double XCenter, double YCenter, double Radius, DrawType How);
        
        /// <summary>
        /// This method draws a straight line.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void DrawLine(double X1, double Y1, double X2, double Y2, DrawType How);
        
        /// <summary>
        /// This read-only property returns the standard bitmap structure.
        /// </summary>
        [DispId(0x6001000A)]
        tagBITMAP Bitmap
        {
            // Read this after Create or CreateFromBitmap. It describes the bitmap at the moment of
            // the call, so a copy read earlier does not follow a later re-creation. Its slot lies
            // between DrawLine and GetRowPtr, so inserting members above it moves every later
            // call.
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            get;
        }
        
        /// <summary>
        /// This method returns the interior pointer to the specified row.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        IntPtr GetRowPtr(int Row);
        
        /// <summary>
        /// This method returns the data pointer to the 8-packed pixel containing
        /// the specified bit, and the mask to isolate the bit value.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void GetBitPtr(int X, int Y, IntPtr hRow, ref byte Mask);
        
        /// <summary>
        /// This read-write property gets and sets the specified bit.
        /// </summary>
        [IndexerName("Bit")]
        [DispId(0x6001000D)]
        int this[int X, int Y]
        {
            // IndexerName("Bit") gives the property the COM name Bit, so the getter is exposed as
            // get_Bit while C# callers write bitmap[x, y]. X, the column, comes first and Y, the
            // row, second, as in GetBitPtr.
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            get;
            // For an indexed COM property put, the index arguments come before the new value, so
            // the native call receives X, then Y, then the value. Each bit set this way costs one
            // interop call. GetWriteRowPtr and GetWriteBitPtr give direct access for bulk writes.
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [param: In()]
            set;
        }
        
        /// <summary>
        /// This method returns the writable interior pointer to the specified
        /// row.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        IntPtr GetWriteRowPtr(int Row);
        
        /// <summary>
        /// This method returns the writable data pointer to the 8-packed
        /// pixel containing the specified bit, and the mask to isolate the
        /// bit value.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void GetWriteBitPtr(int X, int Y, IntPtr hRow, ref byte Mask);
        
        /// <summary>
        /// This method performs a binary erosion using a 3x3 structuring element.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void Erode3x3([MarshalAs(UnmanagedType.Interface)] FiberBitmap Source);
        
        /// <summary>
        /// This method performs a binary dilation using a 3x3 structuring
        /// element.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void Dilate3x3([MarshalAs(UnmanagedType.Interface)] FiberBitmap Source);
        
        /// <summary>
        /// This method performs a binary opening using a 3x3 structuring element.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void Open3x3([MarshalAs(UnmanagedType.Interface)] FiberBitmap Source);
        
        /// <summary>
        /// This method performs a binary closing using a 3x3 structuring element.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void Close3x3([MarshalAs(UnmanagedType.Interface)] FiberBitmap Source);
        
        /// <summary>
        /// This method performs a binary erosion using a rectangular structuring
        /// element.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void ErodeRectangle([MarshalAs(UnmanagedType.Interface)] FiberBitmap Source, int Width, int Height, int XOrigin, int YOrigin);
        
        /// <summary>
        /// This method performs a binary dilation using a rectangular structuring
        /// element.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void DilateRectangle([MarshalAs(UnmanagedType.Interface)] FiberBitmap Source, int Width, int Height, int XOrigin, int YOrigin);
        
        /// <summary>
        /// This method performs a binary opening using a rectangular structuring
        /// element.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void OpenRectangle([MarshalAs(UnmanagedType.Interface)] FiberBitmap Source, int Width, int Height);
        
        /// <summary>
        /// This method performs a binary closing using a rectangular structuring
        /// element.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void CloseRectangle([MarshalAs(UnmanagedType.Interface)] FiberBitmap Source, int Width, int Height);
        
        /// <summary>
        /// This method performs a binary erosion using a disk-shaped structuring
        /// element.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void ErodeDisk(double Radius, [MarshalAs(UnmanagedType.Interface)] FiberBitmap Source);
        
        /// <summary>
        /// This method performs a binary dilation using a disk-shaped structuring
        /// element.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void DilateDisk(double Radius, [MarshalAs(UnmanagedType.Interface)] FiberBitmap Source);
        
        /// <summary>
        /// This method performs a binary opening using a disk-shaped structuring
        /// element.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void OpenDisk(double Radius, [MarshalAs(UnmanagedType.Interface)] FiberBitmap Source);
        
        /// <summary>
        /// This method performs a binary closing using a disk-shaped structuring
        /// element.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void CloseDisk(double Radius, [MarshalAs(UnmanagedType.Interface)] FiberBitmap Source);
        
        /// <summary>
        /// This advanced method treats each pixel as the center of a 3x3 structuring
        /// element and then perform a table lookup.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void NeighborhoodProcess([MarshalAs(UnmanagedType.Interface)] FiberBitmap Source, ref int Table256);
        
        /// <summary>
        /// This advanced method treats each background pixel as the center of
        /// a 3x3 structuring element and then perform a table lookup.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void NeighborhoodProcessBackground([MarshalAs(UnmanagedType.Interface)] FiberBitmap Source, ref int Table256);
        
        /// <summary>
        /// This method performs a binary conditional dilation.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void ConditionalDilate([MarshalAs(UnmanagedType.Interface)] FiberBitmap Source, [MarshalAs(UnmanagedType.Interface)] FiberBitmap Mask);
        
        /// <summary>
        /// This method performs a binary AND operation with the specified bitmap.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void AndEquals([MarshalAs(UnmanagedType.Interface)] FiberBitmap Source);
        
        /// <summary>
        /// This method performs a binary OR operation with the specified bitmap.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void OrEquals([MarshalAs(UnmanagedType.Interface)] FiberBitmap Source);
        
        /// <summary>
        /// This method performs a binary XOR operation with the specified bitmap.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void XorEquals([MarshalAs(UnmanagedType.Interface)] FiberBitmap Source);
        
        /// <summary>
        /// This method performs a binary subtraction with the specified bitmap.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void SubtractEquals([MarshalAs(UnmanagedType.Interface)] FiberBitmap Source);
        
        /// <summary>
        /// This method performs a binary invert operation with the specified bitmap.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void InvertEquals([MarshalAs(UnmanagedType.Interface)] FiberBitmap Source);
        
        /// <summary>
        /// This method inverts the bitmap.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void Invert();
        
        /// <summary>
        /// This method fills holes in a particle.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void HoleFill();
        
        /// <summary>
        /// This method performs morphological thinning.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void Skeletonize();
        
        /// <summary>
        /// This method performs morphological pruning.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void Prune(int Iterations);
        
        /// <summary>
        /// This method performs morphological thickening.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void Thicken(int Iterations);
        
        /// <summary>
        /// This method extracts the specified measurements from the bitmap.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void BinaryMeasurements(BinaryExtractMeasurementType Desired, ref SBinaryMeasurements Measure);
        
        /// <summary>
        /// This read-only property returns the number of non-zero bits.
        /// </summary>
        [DispId(0x6002001C)]
        int Count
        {
            // The count is an int, so it tops out at 2,147,483,647 set bits. A 50,000 by 50,000
            // bitmap with every bit on holds 2,500,000,000 bits, which cannot be represented. This
            // is the last slot of the interface, so new members belong after it.
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            get;
        }
    }
    
    /// <summary>
    /// This interface describes methods for extracting measurements from a
    /// binary or grayscale image.
    /// </summary>
    [Guid("DBA0185D-C61E-4515-9540-52C19D2FE0DC")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [ComImport()]
    public interface IBlobAnalyzer
    {
        
        /// <summary>
        /// This read-only property returns the number of blobs measured.
        /// </summary>
        [DispId(0x60010000)]
        int NumberOfBlobs
        {
            // Per-blob indexes run from 0, the largest blob by pixel count, to NumberOfBlobs - 1.
            // When no blobs are found there is no index to pass. Create discards the previous run,
            // so read this after a measurement pass rather than across one. Sort can change which
            // blob an index refers to, and Label and Index translate between the two.
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            get;
        }
        
        /// <summary>
        /// This method destroys data from a previous run (if any), and prepares
        /// the instance for another pass of measurements.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void Create();
        
        /// <summary>
        /// This method extracts measurements according to index, using a bitmap.
        /// The index represents a position in a list of blobs sorted in decreasing
        /// order of size in pixels. Index=0 is the largest blob.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void MeasureBinary(int StartIndex, int lStopIndex, BinaryExtractMeasurementType Desired);
        
        /// <summary>
        /// This method extracts measurements according to index, using a grayscale
        /// image. The index represents a position in a list of blobs sorted in
        /// decreasing order of size in pixels. Index=0 is the largest blob.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void MeasureGray(int StartIndex, int StopIndex, GrayExtractMeasurementType Desired, [MarshalAs(UnmanagedType.Interface)] IImageProcessBase Image);
        
        /// <summary>
        /// This method sorts the blobs by the specified key. You can control
        /// ascending vs. descending order.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void Sort(int StartIndex, int StopIndex, SortMeasurementType Key, int bDescending);
        
        /// <summary>
        /// This method extracts the requested binary measurements from a blob.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void BinaryMeasurements(int Index, ref SBinaryMeasurements Measure);
        
        /// <summary>
        /// This method extracts the requested gray measurements from a blob.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void GrayMeasurements(int Index, ref SGrayMeasurements Measure);
        
        /// <summary>
        /// This method returns the label associated with the specified index.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void Label(int Index, ref int Label);
        
        /// <summary>
        /// This method returns the index associated with the specified label.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void Index(int Label, ref int Index);
        
        /// <summary>
        /// This property returns an object containing the interior bitmap
        /// by index.
        /// </summary>
        [IndexerName("Bitmap")]
        [DispId(0x60010009)]
        FiberBitmap this[int Index]
        {
            // C# allows only one indexer name per type, so this is the only indexer and it carries
            // the name Bitmap. Polygon and Histogram are therefore declared as get_ methods marked
            // SpecialName, which keeps their COM property names. Each returned FiberBitmap is a
            // runtime callable wrapper holding a COM reference until it is collected or released
            // with Marshal.ReleaseComObject. Per DrawInBitmap, the interior bitmap is filled only
            // once MeasureBinary has run.
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
        
        /// <summary>
        /// This method draws the selected blob into the interior bitmap provided
        /// that you have called method MeasureBinary().
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void DrawInBitmap(int Index, [MarshalAs(UnmanagedType.Interface)] FiberBitmap Bitmap, DrawType How);
        
        /// <summary>
        /// This property returns an object containing the blob&apos;s polygon.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [SpecialName]
        [return: MarshalAs(UnmanagedType.Interface)]
        FiberPolygon get_Polygon(int Index);
        
        /// <summary>
        /// This property returns an object containing the blob&apos;s
        /// histogram.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [SpecialName]
        [return: MarshalAs(UnmanagedType.Interface)]
        FiberHistogram get_Histogram(int Index, [MarshalAs(UnmanagedType.Interface)] IImageProcessBase Image);
    }
    
    /// <summary>
    /// This interface describes methods for manipulating an overlay, which is
    /// a synthetic graphic object.
    /// </summary>
    [Guid("D74DF52F-5743-480A-AFED-C68B8681A4BB")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [ComImport()]
    public interface IBlobAnalyzerGraphicOverlay : IGraphicOverlay
    {
        
        /// <summary>
        /// This method renders the interface graphic shape inside Picture.ViewRect()
        /// to the specified device.  A convenient DC may be supplied by Picture.RequestOverlayDC()
        /// if you have not already obtained a DC.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void Render([MarshalAs(UnmanagedType.Interface)] IPictureEx Picture, int hdcDest);
        
        /// <summary>
        /// This read-write property specifies the shape&apos;s color.
        /// </summary>
        [DispId(0x60010001)]
        [ComAliasName("stdole.OLE_COLOR")]
        uint Color
        {
            // Render takes the first slot of this interface and these accessors follow it. The
            // DispId values have no effect on calls through this IUnknown-based interface and
            // matter only to IDispatch clients.
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [return: ComAliasName("stdole.OLE_COLOR")]
            get;
            // ComAliasName only records, for tools that read the metadata, that the uint is an
            // OLE_COLOR. The 32-bit value itself is passed through as is.
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [param: ComAliasName("stdole.OLE_COLOR")]
            [param: In()]
            set;
        }
        
        /// <summary>
        /// This read-write property specifies a textual description of the shape.
        /// </summary>
        [DispId(0x60010003)]
        string Description
        {
            // The returned text is converted from a BSTR that the marshaler frees afterwards.
            // Expect null when the native side returns no BSTR.
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            // The BSTR built for this call is released when the call returns, so the overlay must
            // copy the text to keep it.
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [param: In()]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }
    }
    
    /// <summary>
    /// This interface describes methods for a graphic overlay that manages
    /// a circle.
    /// </summary>
    [Guid("9CFF3E24-FD1A-4272-BCBE-FEFD1FE3F6D4")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [ComImport()]
    public interface ICircleGraphicOverlay : IGraphicOverlay
    {
        
        /// <summary>
        /// This method renders the circle graphic shape inside Picture.ViewRect()
        /// to the specified device. A convenient DC may be supplied by
        /// Picture.RequestOverlayDC() if you have not already obtained a DC.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void Render([MarshalAs(UnmanagedType.Interface)] IPictureEx Picture, int hdcDest);
        
        /// <summary>
        /// This method creates the overlay shape and sets the shape&apos;s
        /// properties to the specified values.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void Create(double XCenter, double YCenter, double Radius);
        
        /// <summary>
        /// This method returns the shape&apos;s properties.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void Get(ref double XCenter, ref double YCenter, ref double Radius);
    }
    
    /// <summary>
    /// This interface describes the DIB.
    /// </summary>
    [Guid("7376D73B-8B9E-4F69-8E2D-15199733E83D")]
    [ComConversionLoss()]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [ComImport()]
    public interface IDIBImage
    {
        
        /// <summary>
        /// This method adds an external header and pixel buffer to the
        /// instance.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void AttachBuffer([In()] ref tagBITMAPINFOHEADER Header, [In()] IntPtr Bits, [In()] int bZero);
        
        /// <summary>
        /// This method creates the DIB according to the settings in the supplied
        /// header.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void CreateDIBSection([In()] ref tagBITMAPINFOHEADER Header, [In()] int bZero);
        
        /// <summary>
        /// This method creates the DIB from a .BMP file.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void CreateFromFile([MarshalAs(UnmanagedType.BStr)] string FileName);
        
        /// <summary>
        /// This method saves the DIB contents to a .BMP file.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void SaveToBmp([MarshalAs(UnmanagedType.BStr)] string FileName);

        /// <summary>
        /// Handle of the DIB section as a GDI HBITMAP. Compile-only: its slot after SaveToBmp is
        /// assumed, the type library is not in the repo.
        /// </summary>
        int HBITMAP { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] get; }
    }
}
