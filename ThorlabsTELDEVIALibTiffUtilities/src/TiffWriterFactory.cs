/*
 * Hands out a new TiffWriterLibTiff as the program's IImageWriter.
 */
using Thorlabs.TELDEVIA.CoreInterfaces;

namespace Thorlabs.TELDEVIA.LibTiffUtilities
{
	public static class TiffWriterFactory
	{
		public static IImageWriter CreateTiffFileWriter()
		{
			return new TiffWriterLibTiff();
		}
	}
}
