/*
 * ImageData wraps one image's 16-bit pixel values in one of three layouts: a flat interleaved
 * array, a row-by-column array or a row-column-channel array. Its indexers and UShort2D read any
 * of these by row and column, and turn three-channel flat data into one gray value.
 * ImageInformation bundles an ImageData with analysis settings, a frame number, an optional
 * timestamp and two histograms, each stored under a lock. PseudocolorMethod carries a lookup-table
 * name, the table itself and an on/off flag.
 */
namespace Thorlabs.TELDEVIA.JallaTroInterfaces
{
    using System.Drawing;
    using Thorlabs.TELDEVIA.Core;

    public class ImageData
    {
        /// <summary>
        /// Only the ROI setter sets this, and only when it receives a valid rectangle. While it is
        /// false, ROI reports the full frame and roi is never read.
        /// </summary>
        private bool roiSet;
        private Rectangle roi = new Rectangle(0, 0, -1, -1);
        private ushort[,] ushort2D;

        /// <summary>
        /// Flat data is row-major with channels interleaved per pixel, so element (row, col, chan)
        /// sits at (row * Width + col) * Channels + chan. For example, Width 4, Channels 3, row 1,
        /// col 2, chan 1 gives 12 + 6 + 1 = 19.
        /// </summary>
        public ImageData(ushort[] UShort1D, int Width, int Height, int Channels, int bitsDepth)
        {
            this.BitsDepth = bitsDepth;
            this.Height = Height;
            this.Width = Width;
            this.Channels = Channels;
            this.DataType = ImageDataType.USHORT_1D;
            this.UShort1D = UShort1D;
        }

        public ImageData(ushort[] UShort1D, int Width, int Height, int Channels, int bitsDepth, Rectangle ROI)
        {
            // The value goes through the ROI setter, so an invalid rectangle is dropped and ROI
            // falls back to the full frame.
            this.ROI = ROI;
            this.BitsDepth = bitsDepth;
            this.Height = Height;
            this.Width = Width;
            this.Channels = Channels;
            this.DataType = ImageDataType.USHORT_1D;
            this.UShort1D = UShort1D;
        }

        public ImageData(ushort[,] UShort2D, int bitsDepth, Rectangle ROI)
        {
            this.ROI = ROI;
            this.BitsDepth = bitsDepth;
            // Dimension 0 gives the height and dimension 1 gives the width, so the array is
            // indexed [row, col]. Channels is always 1 here.
            this.Height = UShort2D.GetLength(0);
            this.Width = UShort2D.GetLength(1);
            this.Channels = 1;
            this.DataType = ImageDataType.USHORT_2D;
            this.ushort2D = UShort2D;
        }

        /// <summary>
        /// Takes no ROI, so ROI reports the full Width by Height frame. Dimensions 0, 1 and 2 give
        /// the height, width and channel count.
        /// </summary>
        public ImageData(ushort[,,] UShort3D, int bitsDepth)
        {
            this.ROI = ROI;
            this.BitsDepth = bitsDepth;
            this.Height = UShort3D.GetLength(0);
            this.Width = UShort3D.GetLength(1);
            this.Channels = UShort3D.GetLength(2);
            this.DataType = ImageDataType.USHORT_3D;
            this.UShort3D = UShort3D;
        }

        public int BitsDepth { get; }
        public int Channels { get; }
        public ImageDataType DataType { get; }
        public int Height { get; }

        /// <summary>
        /// Checks the layouts in the order 3D, 2D, flat. Once ushort2D holds an array, including
        /// one cached by the UShort2D getter, the 2D branch wins over the flat data and chan is
        /// ignored.
        /// </summary>
        public ushort this[int row, int col, int chan]
        {
            get
            {
                if (UShort3D == null)
                {
                    if (this.ushort2D == null)
                    {
                        return this.UShort1D[(((row * Width) * Channels) + (col * Channels)) + chan];
                    }
                    return this.ushort2D[row, col];
                }
                return UShort3D[row, col, chan];
            }
        }

        /// <summary>
        /// Returns one gray value per pixel: channel 0 of 3D data, the stored 2D value, or, for
        /// flat data, 0.3 × channel 2 + 0.6 × channel 1 + 0.1 × channel 0, cut to an integer by the
        /// cast. For example, channels 0, 1, 2 = 0, 100, 1000 give 0 + 60 + 300 = 360.
        /// </summary>
        public ushort this[int row, int col]
        {
            get
            {
                if (UShort3D == null)
                {
                    if (this.ushort2D == null)
                    {
                        return (ushort)((((0.3 * this.UShort1D[(((row * Width) * Channels) + (col * Channels)) + 2]) + (0.6 * this.UShort1D[(((row * Width) * Channels) + (col * Channels)) + 1])) + (0.1 * this.UShort1D[((row * Width) * Channels) + (col * Channels)])));
                    }
                    return this.ushort2D[row, col];
                }
                return UShort3D[row, col, 0];
            }
        }
        
        public Rectangle ROI
        {
            get
            {
                if (!this.roiSet)
                {
                    return new Rectangle(0, 0, Width, Height);
                }
                return this.roi;
            }
            set
            {
                // A ROI with X and Y at zero or above and a positive size is stored; any other
                // value, such as an empty rectangle, is dropped with no error.
                if ((value.X >= 0) && (value.Y >= 0) && (value.Width > 0) && (value.Height > 0))
                {
                    this.roi = value;
                    this.roiSet = true;
                }
            }
        }

        /// <summary>
        /// Set only by the two flat constructors; it is null for 2D and 3D data.
        /// </summary>
        public ushort[] UShort1D { get; }

        /// <summary>
        /// When no 2D array exists, it is built once and cached, so later reads return the same
        /// array: from 3D data it takes channel 0, from the flat data the same 0.3/0.6/0.1 mix.
        /// </summary>
        public ushort[,] UShort2D
        {
            get
            {
                if (this.ushort2D == null)
                {
                    // As in the two-index indexer, 3D data gives channel 0. Building the gray array
                    // from flat data reads channels 0 to 2 of every pixel, so it needs at least 3
                    // channels here as well.
                    this.ushort2D = new ushort[Height, Width];
                    for (int i = 0; i < Height; i++)
                    {
                        for (int j = 0; j < Width; j++)
                        {
                            this.ushort2D[i, j] = (this.UShort3D != null) ? this.UShort3D[i, j, 0] : (ushort)((((0.3 * this.UShort1D[(((i * Width) * Channels) + (j * Channels)) + 2]) + (0.6 * this.UShort1D[(((i * Width) * Channels) + (j * Channels)) + 1])) + (0.1 * this.UShort1D[((i * Width) * Channels) + (j * Channels)])));
                        }
                    }
                }
                return this.ushort2D;
            }
        }

        /// <summary>
        /// Set only by the 3D constructor and indexed [row, col, channel]; it is null otherwise.
        /// </summary>
        public ushort[,,] UShort3D { get; }
        public int Width { get; }

        /// <summary>
        /// Records which constructor built the data, and therefore which of UShort1D, the 2D array
        /// or UShort3D holds the pixels.
        /// </summary>
        public enum ImageDataType
        {
            USHORT_1D,
            USHORT_2D,
            USHORT_3D
        }
    }

    public class ImageInformation
    {
        private readonly object accessLock = new object();
        private int[][] internalHistogram;
        private int[][] internalRoiHistogram;

        /// <summary>
        /// rawImageData is dereferenced to build FullFrameRoi, so it must not be null. analysisRoi
        /// is stored as given and is not checked against the frame.
        /// </summary>
        public ImageInformation(ImageData rawImageData, Rectangle analysisRoi, bool isColor, bool isPolar, uint frameNumber, PolarizationTransformType polarizationTransformType, ulong? timeStampRelative_ns_orNull)
        {
            this.RawImageData = rawImageData;
            this.AnalysisRoi = analysisRoi;
            this.IsColor = isColor;
            this.IsPolar = isPolar;
            this.FullFrameRoi = new Rectangle(0, 0, this.RawImageData.Width,this.RawImageData.Height);
            this.FrameNumber = frameNumber;
            this.PolarizationTransformType = polarizationTransformType;
            this.timeStampRelative_ns_OrNull = timeStampRelative_ns_orNull;
        }

        public Rectangle AnalysisRoi { get; }
        public Rectangle FullFrameRoi { get; }
        public uint FrameNumber { get; }

        [JetBrains.Annotations.CanBeNull]
        public int[][] Histogram_orNull
        {
            get => this.internalHistogram;
            // Takes the lock and then calls Verify.IsNull on the stored histogram before replacing
            // it, so the check and the write happen as one step for concurrent setters. The getter
            // reads without the lock.
            set
            {
                lock (this.accessLock)
                {
                    Verify.IsNull(this.internalHistogram, "internalHistogram");
                    this.internalHistogram = value;
                }
            }
        }

        public bool IsColor { get; }
        public bool IsPolar { get; }

        public PolarizationTransformType PolarizationTransformType { get; }

        [JetBrains.Annotations.CanBeNull]
        public int[][] RoiHistogram_orNull
        {
            get => this.internalRoiHistogram;
            set
            {
                lock (this.accessLock)
                {
                    Verify.IsNull(this.internalRoiHistogram, "internalHistogram");
                    this.internalRoiHistogram = value;
                }
            }
        }

        public ImageData RawImageData { get; }

        public ulong? timeStampRelative_ns_OrNull { get; }
    }

    public enum ColorSpace
    {
        StandardRGB,
        LinearRGB,
        Unprocessed
    }

    /// <summary>
    /// The two-argument constructor leaves lut null. All three properties stay writable after
    /// construction.
    /// </summary>
    public class PseudocolorMethod
    {
        public PseudocolorMethod(string LUTName, bool isUsingPseudocolor, int[][] LUT)
        {
            lutName = LUTName;
            lut = LUT;
            this.isUsingPseudocolor = isUsingPseudocolor;
        }

        public PseudocolorMethod(string LUTName, bool isUsingPseudocolor)
        {
            lutName = LUTName;
            this.isUsingPseudocolor = isUsingPseudocolor;
        }

        public string lutName { get; set; }
        
        public int[][] lut { get; set; }
        
        public bool isUsingPseudocolor { get; set; }
    }
}
