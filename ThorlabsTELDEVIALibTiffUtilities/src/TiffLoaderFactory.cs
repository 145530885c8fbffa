/*
 * Hands out the LibTiff-based loader as an ITiffImageLoader.
 */
using Thorlabs.TELDEVIA.CoreInterfaces;

namespace Thorlabs.TELDEVIA.LibTiffUtilities
{
	public class TiffLoaderFactory
	{
		public static ITiffImageLoader CreateTiffLoader()
		{
			return new TiffLoaderLibTiff();
		}
	}
}
