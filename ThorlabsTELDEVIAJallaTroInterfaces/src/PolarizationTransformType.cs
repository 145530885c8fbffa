/*
 * Names the five polarization views that an ImageInformation can record for its frame.
 */
namespace Thorlabs.TELDEVIA.JallaTroInterfaces
{
    public enum PolarizationTransformType
    {
        Intensity,
        DoLP,
        Azimuth,
        Unprocessed,
        QuadView
    }
}
