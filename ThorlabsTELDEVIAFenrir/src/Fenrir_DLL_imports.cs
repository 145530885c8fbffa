using System;
using System.Xml.Serialization;
using System.Runtime.InteropServices;
using System.Text;
using System.Security;
using Thorlabs.TELDEVIA.CoreInterfaces;

namespace Thorlabs.TELDEVIA.Fenrir
{
    /// <summary>
    /// Enum for Tiff tag data types
    /// </summary>
    public enum TIFF_TAG_DATA_TYPE
    {
        /// <summary>
        /// Values start at 1 and run in order, so each member's integer is the tag type code passed
        /// to the native library; inserting or reordering members shifts every later code.
        /// </summary>
        TIFF_TAG_DATA_TYPE_BYTE = 1,
        TIFF_TAG_DATA_TYPE_ASCII,
        TIFF_TAG_DATA_TYPE_SHORT,
        TIFF_TAG_DATA_TYPE_LONG,
        TIFF_TAG_DATA_TYPE_RATIONAL,
        TIFF_TAG_DATA_TYPE_SBYTE,
        TIFF_TAG_DATA_TYPE_UNDEFINED,
        TIFF_TAG_DATA_TYPE_SSHORT,
        TIFF_TAG_DATA_TYPE_SLONG,
        TIFF_TAG_DATA_TYPE_SRATIONAL,
        TIFF_TAG_DATA_TYPE_FLOAT,
        TIFF_TAG_DATA_TYPE_DOUBLE,

        /// <summary>
        /// Marks the end of the range and is not a real tag type; GetSizeOfTiffTagDataType falls
        /// back to one byte for it.
        /// </summary>
        TIFF_TAG_DATA_TYPE_MAX
    };

    /// <summary>
    /// Enum for the PerformWrite method
    /// </summary>
    internal enum ImageSaveDataConfig
    {
        /// <summary>
        /// Chosen by FindImageSaveDataConfig from whichever pixel array in the configuration is
        /// non-null, and used by PerformWrite_mustBeLocked to pick the add_image overload.
        /// </summary>
        RAW_1D_ARRAY,
        RAW_2D_ARRAY,
        RAW_MULTI_CHANNEL,
    };

    /// <summary>
    /// Image Type definitions
    /// </summary>
    public enum ImageType
    {
        /// <summary>
        /// The high nibble groups the colour model (1 greyscale, 3 RGB, 4 BGR) and the low bits
        /// pick the depth; the values are passed straight to the native library, so they must match
        /// its definitions.
        /// </summary>
        TL_FENRIR_TIFF_GREYSCALE8 = 0x10000001,
        TL_FENRIR_TIFF_GREYSCALE12 = 0x10000002,
        TL_FENRIR_TIFF_GREYSCALE14 = 0x10000004,
        TL_FENRIR_TIFF_GREYSCALE16 = 0x10000008,
        TL_FENRIR_TIFF_GREYSCALE32 = 0x10000010,
        TL_FENRIR_TIFF_GREYSCALE64 = 0x10000020,

        TL_FENRIR_TIFF_RGB8 = 0x30000001,
        TL_FENRIR_TIFF_RGB16 = 0x30000002,
        TL_FENRIR_TIFF_RGB32 = 0x30000004,

        /// <summary>
        /// The BGR depths count 1 to 4 rather than using one bit per depth as the other groups do,
        /// so these values cannot be tested as bit flags.
        /// </summary>
        TL_FENRIR_TIFF_BGR8 = 0x40000001,
        TL_FENRIR_TIFF_BGR12 = 0x40000002,
        TL_FENRIR_TIFF_BGR14 = 0x40000003,
        TL_FENRIR_TIFF_BGR16 = 0x40000004,
    };

    /// <summary>
    /// PIXEL_BUFFER_ELEMENT_SIZE definitions
    /// </summary>
    internal enum PIXEL_BUFFER_ELEMENT_SIZE
    {
        /// <summary>
        /// Each value equals the element width in bytes, e.g. 16BIT = 2 for the ushort buffers
        /// passed to add_image.
        /// </summary>
        TL_FENRIR_PIXEL_BUFFER_ELEMENT_SIZE_8BIT = 0x1,
        TL_FENRIR_PIXEL_BUFFER_ELEMENT_SIZE_16BIT = 0x2,
        TL_FENRIR_PIXEL_BUFFER_ELEMENT_SIZE_32BIT = 0x4,
        TL_FENRIR_PIXEL_BUFFER_ELEMENT_SIZE_64BIT = 0x8,
    };

    public static class FenrirTiffWriterFactory
    {
        /// <summary>
        /// Each call returns a new writer with its own lock and file state, so writers from
        /// separate calls do not share a multi-page file.
        /// </summary>
        public static IImageWriter CreateTiffFileWriter()
        {
            return new TiffWriterFenrir();
        }
    }

    /// <summary>
    /// Core DLL error codes enum.
    /// </summary>
    public enum TL_FENRIR_ERROR
    {
        /// <summary>
        /// Native calls return these as plain ints; callers compare with NO_ERROR and treat any
        /// positive code as a failure.
        /// </summary>
        NO_ERROR = 0,
        TBAD_FSTREAM = 1,
        NULL_HANDLE = 2,
        UNKNOWN_IMAGE_TYPE = 3,
        /// <summary>
        /// Not treated as a failure by AddWrite: it closes the current file and carries on in the
        /// next numbered file.
        /// </summary>
        FILE_SIZE_LIMIT_REACHED = 4,
        STRIP_OFFSETS_INT_TAG_MISSING = 5,
        MEM_ALLOC_ERROR = 6,
        COULD_NOT_OPEN_FILE = 7,
        INVALID_HANDLE = 8,
        INVALID_ARGUMENT = 9,
        ALREADY_INITIALIZED = 10,
        UNABLE_TO_LOAD_LIBRARY = 11,
        FUNCTION_NOT_FOUND = 12,
    };

    /// <summary>
    /// Defines all the library imports.
    /// </summary>
    public static class thorlabs_teldevia_fenrir_sdkDLLImports
    {
        /// <summary>
        /// Loaded from the process search path at first call; if it is missing, each import throws
        /// DllNotFoundException rather than returning UNABLE_TO_LOAD_LIBRARY.
        /// </summary>
        public const string DLLName = "thorlabs_teldevia_fenrir_sdk.dll";

        /// <summary>
        /// Opens a Tiff file for reading or writing
        /// </summary>
        [DllImport(DLLName, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false,
            SetLastError = true)]
        [SuppressUnmanagedCodeSecurity]
        public static extern unsafe int tl_fenrir_tiff_open([MarshalAs(UnmanagedType.LPStr)] string path,
            [MarshalAs(UnmanagedType.LPStr)] string mode, ref void* tiff_handle);

        /// <summary>
        /// Close a Tiff file
        /// </summary>
        [DllImport(DLLName, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false,
            SetLastError = true)]
        [SuppressUnmanagedCodeSecurity]
        public static extern unsafe int tl_fenrir_tiff_close(void* handle);

        /// <summary>
        /// Get the number images in a tiff file
        /// </summary>
        [DllImport(DLLName, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false,
            SetLastError = true)]
        [SuppressUnmanagedCodeSecurity]
        public static extern unsafe int tl_fenrir_get_num_images(void* handle, out int num_images);

        /// <summary>
        /// Sets the current image file directory(index)
        /// </summary>
        [DllImport(DLLName, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false,
            SetLastError = true)]
        [SuppressUnmanagedCodeSecurity]
        public static extern unsafe int tl_fenrir_tiff_set_image_index(void* handle, int index);


        /// <summary>
        /// Gets the pixel data(can be greyscale or rgb) from the tiff file
        /// </summary>
        [DllImport(DLLName, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false,
            SetLastError = true)]
        [SuppressUnmanagedCodeSecurity]
        public static extern unsafe int tl_fenrir_tiff_get_pixel_buffer(void* handle, ref void* pixel_buffer);

        /// <summary>
        /// Get the number of tags in the tiff file
        /// </summary>
        [DllImport(DLLName, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false,
            SetLastError = true)]
        [SuppressUnmanagedCodeSecurity]
        public static extern unsafe int tl_fenrir_tiff_get_num_tags(void* handle, out int num_tags);

        /// <summary>
        /// Get the entire tag info
        /// </summary>
        [DllImport(DLLName, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false,
            SetLastError = true)]
        [SuppressUnmanagedCodeSecurity]
        public static extern unsafe int tl_fenrir_tiff_get_tag_info(void* handle, int index, int* tag_id, int* tag_type, int* size_in_bytes,
            int* num_elements);

        /// <summary>
        /// Get a tag id at index
        /// </summary>
        [DllImport(DLLName, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false,
            SetLastError = true)]
        [SuppressUnmanagedCodeSecurity]
        public static extern unsafe int tl_fenrir_tiff_get_tag_id(void* handle, int index, out int tag_id);

        /// <summary>
        /// Get a tag type given a tag id
        /// </summary>
        [DllImport(DLLName, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false,
            SetLastError = true)]
        [SuppressUnmanagedCodeSecurity]
        public static extern unsafe int tl_fenrir_tiff_get_tag_type(void* handle, int tag_id, out int tag_type);

        /// <summary>
        /// Get a tag size in bytes given a tag id
        /// </summary>
        [DllImport(DLLName, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false,
            SetLastError = true)]
        [SuppressUnmanagedCodeSecurity]
        public static extern unsafe int tl_fenrir_tiff_get_tag_size_in_bytes(void* handle, int tag_id, out int tag_size);

        /// <summary>
        /// Get a total num elements in a tag given a tag id
        /// </summary>
        [DllImport(DLLName, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false,
            SetLastError = true)]
        [SuppressUnmanagedCodeSecurity]
        public static extern unsafe int tl_fenrir_tiff_get_tag_num_elements(void* handle, int tag_id, out int tag_num_elements);

        /// <summary>
        /// Get a tag as an integer
        /// </summary>
        [DllImport(DLLName, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false,
            SetLastError = true)]
        [SuppressUnmanagedCodeSecurity]
        public static extern unsafe int tl_fenrir_tiff_get_tag_int(void* handle, int tag_id, int index, out int tag_int);

        /// <summary>
        /// Get a tag as a string
        /// </summary>
        [DllImport(DLLName, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false,
            SetLastError = true)]
        [SuppressUnmanagedCodeSecurity]
        public static extern unsafe int tl_fenrir_tiff_get_tag_str(void* handle, int tag_id, int index,
            [MarshalAs(UnmanagedType.LPStr)] StringBuilder tag, int tag_size);

        /// <summary>
        /// Get a tag as a float
        /// </summary>
        [DllImport(DLLName, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false,
            SetLastError = true)]
        [SuppressUnmanagedCodeSecurity]
        public static extern unsafe int tl_fenrir_tiff_get_tag_float(void* handle, int tag_id, int index, out float tag);

        /// <summary>
        /// Appends an image to the given tiff file
        /// </summary>
        [DllImport(DLLName, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false,
            SetLastError = true)]
        [SuppressUnmanagedCodeSecurity]
        public static extern unsafe int tl_fenrir_tiff_add_image(void* handle, int image_type, int width, int height,
            [MarshalAs(UnmanagedType.LPArray)] ushort[] pixel_buffer, int pixel_buffer_element_size);

        /// <summary>
        /// Appends an image to the given tiff file
        /// </summary>
        [DllImport(DLLName, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false,
            SetLastError = true)]
        [SuppressUnmanagedCodeSecurity]
        public static extern unsafe int tl_fenrir_tiff_add_image(void* handle, int image_type, int width, int height,
            [MarshalAs(UnmanagedType.LPArray)] ushort[,] pixel_buffer, int pixel_buffer_element_size);

        /// <summary>
        /// Sets a tag in tiff file
        /// </summary>
        [DllImport(DLLName, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false,
            SetLastError = true)]
        [SuppressUnmanagedCodeSecurity]
        public static extern unsafe int tl_fenrir_tiff_set_tag(void* handle, int tag_id, int tag_type, int size_in_bytes,
            int num_elements, void* tag_value);

    }
}
