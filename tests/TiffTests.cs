/*
 * Tests the TIFF writers and loader against each other. Files written through the factory writers,
 * the Fenrir one included, are reopened with the loader and checked for size, page count, pixels,
 * and the frame-number and polarization tags. The cases cover single images at 8 or 16 bits with
 * one or three channels, multi-page recordings that roll over to a new file, rejected bit depths
 * and channel counts, the 16-bit utility's file formats and channel order, and a file that is not
 * a TIFF.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using Thorlabs.TELDEVIA.CoreInterfaces;
using Thorlabs.TELDEVIA.Fenrir;
using Thorlabs.TELDEVIA.ImageDataInterfaces;
using Thorlabs.TELDEVIA.LibTiffUtilities;
using Xunit;

public class TiffTests
{
    /// <summary>
    /// Static, so all tests share one folder. Each test uses its own file names.
    /// </summary>
    static readonly string folder = TempFolder.Make();

    /// <summary>
    /// One-channel data goes to RawSingleChannelData1D and anything else to RawMultiChannelData.
    /// Each image gets a frame-number tag (7 unless given) and the polarization type "Intensity"
    /// for the reading side to check.
    /// </summary>
    static ImageWriteConfiguration Config(string path, int width, int height, short bits, short channels, ushort[] data, long frame = 7)
    {
        var config = new ImageWriteConfiguration { ImageWritePath = path, Width = width, Height = height, BitsPerChannel = bits, ChannelCount = channels };
        if (channels == 1) config.RawSingleChannelData1D = data; else config.RawMultiChannelData = data;
        config.LongMeta[(int)TELDEVIA_TIFF_TAG.TIFFTAG_FRAME_NUMBER] = new ImageMetaData<long> { m_metaData = new[] { frame } };
        config.StringMeta[(int)TELDEVIA_TIFF_TAG.TIFFTAG_POLARIZATION_IMAGE_TYPE] = new ImageMetaData<string> { m_metaData = new[] { "Intensity" } };
        return config;
    }

    /// <summary>
    /// Sample i is i * scale, e.g. Ramp(4, 1000) is 0, 1000, 2000, 3000.
    /// </summary>
    static ushort[] Ramp(int count, int scale) => Enumerable.Range(0, count).Select(i => (ushort)(i * scale)).ToArray();

    static ITiffImageLoader Open(string path)
    {
        var loader = TiffLoaderFactory.CreateTiffLoader();
        // Open returning false fails the test here, before any reads.
        Assert.True(loader.Open(path));
        return loader;
    }

    [Fact]
    public void LoaderReadsSizePagesPixelsAndTags()
    {
        string path = Path.Combine(folder, "l3.tif");
        var writer = TiffWriterFactory.CreateTiffFileWriter();
        var reporter = new RecordingReporter();
        Assert.True(writer.AddWrite(Config(path, 4, 3, 16, 1, Ramp(12, 1000), 5), reporter));
        // A second AddWrite to the same path becomes a second page. StopWrite finishes the file.
        Assert.True(writer.AddWrite(Config(path, 4, 3, 16, 1, Ramp(12, 2000), 6), reporter));
        writer.StopWrite(reporter);

        var loader = Open(path);
        Assert.Equal((4L, 3L, (short)16, (short)1, (short)2), (loader.ImageWidth(), loader.ImageHeight(), loader.BitsPerChannel(), loader.NumColorChannels(), loader.NumDirectories()));
        Assert.Equal("l3.tif", loader.GetImageName());
        // The 2-D array is indexed by row and then column, so [0, 3] is sample 3 of Ramp(12,
        // 1000), which is 3000.
        Assert.Equal(3000, loader.LoadSingleChannelImage()[0, 3]);
        Assert.Equal(5L, loader.GetTagValueLong(TELDEVIA_TIFF_TAG.TIFFTAG_FRAME_NUMBER)[0]);
        Assert.True(loader.SetDirectory(1));
        Assert.Equal(1, loader.GetCurrentDirectory());
        // On a one-channel page, LoadMultiChannelImage returns the flat samples.
        Assert.Equal(Ramp(12, 2000), loader.LoadMultiChannelImage());
        Assert.Equal(6L, loader.GetTagValueLong(TELDEVIA_TIFF_TAG.TIFFTAG_FRAME_NUMBER)[0]);
        Assert.Equal("Intensity", loader.GetTagValueString(TELDEVIA_TIFF_TAG.TIFFTAG_POLARIZATION_IMAGE_TYPE)[0]);
        // A tag that was never written reads as null.
        Assert.Null(loader.GetTagValueLong(TELDEVIA_TIFF_TAG.TIFFTAG_EXPOSURE));
        // Only pages 0 and 1 exist.
        Assert.False(loader.SetDirectory(2));
        Assert.True(loader.Close());
    }

    [Fact]
    public void LoaderRejectsAFileThatIsNotATiff()
    {
        string path = Path.Combine(folder, "not.tif");
        File.WriteAllText(path, "not a tiff");
        var loader = TiffLoaderFactory.CreateTiffLoader();
        Assert.False(loader.Open(path));
        // After a failed Open, the width reads -1, images are null and Close returns false.
        Assert.Equal(-1, loader.ImageWidth());
        Assert.Null(loader.LoadMultiChannelImage());
        Assert.False(loader.Close());
    }

    [Theory]
    [InlineData(8, 1)]
    [InlineData(16, 1)]
    [InlineData(8, 3)]
    [InlineData(16, 3)]
    public void WriteSingleImageKeepsPixelsAndTags(short bits, short channels)
    {
        string path = Path.Combine(folder, $"l4_{bits}_{channels}.tif");
        // Scale 7 keeps 8-bit samples within a byte (at most 29 * 7 = 203). Scale 900 gives 16-bit
        // samples up to 26100.
        ushort[] data = Ramp(5 * 2 * channels, bits == 8 ? 7 : 900);
        TiffWriterFactory.CreateTiffFileWriter().WriteSingleImage(Config(path, 5, 2, bits, channels, data, 42), new RecordingReporter());

        var loader = Open(path);
        Assert.Equal((bits, channels, (short)1), (loader.BitsPerChannel(), loader.NumColorChannels(), loader.NumDirectories()));
        // Enumerating the 2-D array goes row by row, so 16-bit mono is compared as the flat ramp.
        // The other cases are compared through the multi-channel load.
        Assert.Equal(data, channels == 1 && bits == 16 ? loader.LoadSingleChannelImage().Cast<ushort>().ToArray() : loader.LoadMultiChannelImage());
        Assert.Equal(42L, loader.GetTagValueLong(TELDEVIA_TIFF_TAG.TIFFTAG_FRAME_NUMBER)[0]);
        Assert.Equal("Intensity", loader.GetTagValueString(TELDEVIA_TIFF_TAG.TIFFTAG_POLARIZATION_IMAGE_TYPE)[0]);
        loader.Close();
    }

    [Fact]
    public void UnsupportedBitDepthFailsAndLeavesNoFile()
    {
        string path = Path.Combine(folder, "l4_12.tif");
        var reporter = new RecordingReporter();
        // The writer has written an image before, so it holds that image's data.
        var writer = TiffWriterFactory.CreateTiffFileWriter();
        writer.WriteSingleImage(Config(Path.Combine(folder, "l4_before_12.tif"), 2, 2, 8, 1, Ramp(4, 1)), reporter);
        // A 12-bit depth throws, reports a message, and creates no file, even though the writer
        // has just written a valid image.
        Assert.Throws<Thorlabs.TELDEVIA.Core.GeneralException>(() => writer.WriteSingleImage(Config(path, 2, 2, 12, 1, Ramp(4, 1)), reporter));
        Assert.Contains(reporter.Messages, m => m.Contains("bits per channel"));
        Assert.False(File.Exists(path));
    }

    [Fact]
    public void RecordingWritesPagesAndRollsOverToTheNextNumber()
    {
        string path = Path.Combine(folder, "run_3.tif");
        var writer = TiffWriterFactory.CreateTiffFileWriter();
        var reporter = new RecordingReporter();
        // Three channels allow 500 / 3 = 166 pages, and the file rolls over once it holds more.
        for (int frame = 0; frame < 168; frame++)
        {
            // frame % 40 keeps the ramp scale at 40 or below, so six samples stay under 256.
            Assert.True(writer.AddWrite(Config(path, 2, 1, 8, 3, Ramp(6, 1 + frame % 40), frame), reporter));
        }
        writer.StopWrite(reporter);

        var first = Open(path);
        // The first file holds frames 0 to 166, which is 167 pages, one more than the 166 in the
        // comment above. The next frame starts run_4.tif, the number after 3 in the name.
        Assert.Equal(167, first.NumDirectories());
        Assert.True(first.SetDirectory(166));
        Assert.Equal(166L, first.GetTagValueLong(TELDEVIA_TIFF_TAG.TIFFTAG_FRAME_NUMBER)[0]);
        first.Close();
        // Each page of the full file carries its own page number and the page count.
        using (var tiff = BitMiracle.LibTiff.Classic.Tiff.Open(path, "r"))
        {
            foreach (short page in new short[] { 0, 166 })
            {
                tiff.SetDirectory(page);
                var field = tiff.GetField(BitMiracle.LibTiff.Classic.TiffTag.PAGENUMBER);
                Assert.Equal((page, 167), (field[0].ToInt(), field[1].ToInt()));
            }
        }
        var next = Open(Path.Combine(folder, "run_4.tif"));
        Assert.Equal(1, next.NumDirectories());
        // The one page in the new file is frame 167, whose ramp scale is 1 + 167 % 40 = 8.
        Assert.Equal(Ramp(6, 1 + 167 % 40), next.LoadMultiChannelImage());
        next.Close();
    }

    [Fact]
    public void SaveImageDataToDiskWritesEachFormat()
    {
        var reporter = new RecordingReporter();
        // 16-bit colour comes in as B, G, R and is written as R, G, B.
        var colour = new FrameData(2, 1, 12, ImageDataFormat.BGR, new ushort[] { 10, 20, 30, 4000, 500, 60 });
        string tif = Path.Combine(folder, "l6.tif");
        Tiff16BitUtilities.SaveImageDataToDisk(colour, tif, FileFormat.eTiff, reporter);
        var loader = Open(tif);
        Assert.Equal((short)16, loader.BitsPerChannel());
        // Pixel (10, 20, 30) read as B, G, R comes back as 30, 20, 10. Pixel (4000, 500, 60) comes
        // back as 60, 500, 4000.
        Assert.Equal(new ushort[] { 30, 20, 10, 60, 500, 4000 }, loader.LoadMultiChannelImage());
        loader.Close();

        // 8-bit grey stays one 8-bit channel.
        var grey = new FrameData(2, 1, 8, ImageDataFormat.Grayscale, new ushort[] { 3, 250 });
        string greyTif = Path.Combine(folder, "l6_grey.tif");
        Tiff16BitUtilities.SaveImageDataToDisk(grey, greyTif, FileFormat.eTiff, reporter);
        loader = Open(greyTif);
        Assert.Equal(((short)8, (short)1), (loader.BitsPerChannel(), loader.NumColorChannels()));
        loader.Close();

        // 8-bit colour is reordered to R, G, B too.
        var eightBit = new FrameData(2, 1, 8, ImageDataFormat.BGR, new ushort[] { 10, 20, 30, 40, 50, 60 });
        Tiff16BitUtilities.SaveImageDataToDisk(eightBit, Path.Combine(folder, "l6_colour8.tif"), FileFormat.eTiff, reporter);
        loader = Open(Path.Combine(folder, "l6_colour8.tif"));
        Assert.Equal(new ushort[] { 30, 20, 10, 60, 50, 40 }, loader.LoadMultiChannelImage());
        loader.Close();

        // eBmp writes a bitmap named .bmp; eJpg makes .tif a .jpg.
        Tiff16BitUtilities.SaveImageDataToDisk(eightBit, Path.Combine(folder, "l6_bmp.jpg"), FileFormat.eBmp, reporter);
        using (var image = Image.FromFile(Path.Combine(folder, "l6_bmp.bmp")))
        {
            // The encoder is checked through the decoded image's format GUID, not the extension.
            Assert.Equal(System.Drawing.Imaging.ImageFormat.Bmp.Guid, image.RawFormat.Guid);
        }
        Tiff16BitUtilities.SaveImageDataToDisk(eightBit, Path.Combine(folder, "l6_jpg.tif"), FileFormat.eJpg, reporter);
        using (var stream = File.OpenRead(Path.Combine(folder, "l6_jpg.jpg")))
        using (var image = Image.FromStream(stream))
        {
            Assert.Equal(System.Drawing.Imaging.ImageFormat.Jpeg.Guid, image.RawFormat.Guid);
        }
    }

    [Fact]
    public void FenrirWritesSingleImagesAndRollsOverAtTheSizeLimit()
    {
        var writer = FenrirTiffWriterFactory.CreateTiffFileWriter();
        var reporter = new RecordingReporter();
        string single = Path.Combine(folder, "fenrir_single.tif");
        // The Fenrir writer's single 16-bit mono image is read back with the same loader and tags.
        writer.WriteSingleImage(Config(single, 3, 2, 16, 1, Ramp(6, 3000), 9), reporter);
        var loader = Open(single);
        Assert.Equal(Ramp(6, 3000), loader.LoadSingleChannelImage().Cast<ushort>().ToArray());
        Assert.Equal(9L, loader.GetTagValueLong(TELDEVIA_TIFF_TAG.TIFFTAG_FRAME_NUMBER)[0]);
        Assert.Equal("Intensity", loader.GetTagValueString(TELDEVIA_TIFF_TAG.TIFFTAG_POLARIZATION_IMAGE_TYPE)[0]);
        loader.Close();

        // A page is 3 x 2 x 3 bytes = 18; a 50-byte limit holds two pages after the header.
        Environment.SetEnvironmentVariable("TL_FENRIR_FILE_SIZE_LIMIT_BYTES", "50");
        // The environment variable is process-wide, so finally removes it and later writers get
        // their usual limit.
        try
        {
            string recording = Path.Combine(folder, "fenrir_run.tif");
            for (int frame = 0; frame < 3; frame++)
            {
                // Three frames at two pages per file give fenrir_run_0.tif with frames 0 and 1,
                // and fenrir_run_1.tif with frame 2, whose ramp scale is 10 + 2 = 12.
                Assert.True(writer.AddWrite(Config(recording, 3, 2, 8, 3, Ramp(18, 10 + frame), frame), reporter));
            }
            writer.StopWrite(reporter);
        }
        finally
        {
            Environment.SetEnvironmentVariable("TL_FENRIR_FILE_SIZE_LIMIT_BYTES", null);
        }
        var first = Open(Path.Combine(folder, "fenrir_run_0.tif"));
        Assert.Equal((2, (short)8, (short)3), (first.NumDirectories(), first.BitsPerChannel(), first.NumColorChannels()));
        first.Close();
        var second = Open(Path.Combine(folder, "fenrir_run_1.tif"));
        Assert.Equal(Ramp(18, 12), second.LoadMultiChannelImage());
        Assert.Equal(2L, second.GetTagValueLong(TELDEVIA_TIFF_TAG.TIFFTAG_FRAME_NUMBER)[0]);
        second.Close();
    }

    [Fact]
    public void FenrirRejectsChannelCountsAndDepthsItHasNoImageTypeFor()
    {
        var writer = FenrirTiffWriterFactory.CreateTiffFileWriter();
        var reporter = new RecordingReporter();
        // Two channels make AddWrite return false with a message, rather than throw.
        Assert.False(writer.AddWrite(Config(Path.Combine(folder, "fenrir_two.tif"), 1, 1, 16, 2, Ramp(2, 1)), reporter));
        Assert.Contains(reporter.Messages, m => m.Contains("either 1 or 3 channels"));
        // Stopping after the rejected add leaves the writer free for the single-image call below.
        writer.StopWrite(reporter);
        string path = Path.Combine(folder, "fenrir_rgb12.tif");
        // 12 bits with three channels throws, and no file is left at the path.
        Assert.Throws<InvalidOperationException>(() => writer.WriteSingleImage(Config(path, 1, 1, 12, 3, Ramp(3, 1)), reporter));
        Assert.False(File.Exists(path));
    }
}
