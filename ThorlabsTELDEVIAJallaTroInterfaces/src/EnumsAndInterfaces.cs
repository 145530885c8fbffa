/*
 * Declares the camera control type and the small interfaces for camera controls, for IDS and
 * TELDEVIA camera wrappers that initialize from a camera object, for live windows that report
 * their camera's identity, and for plugin hosts that report a name and a PluginHostType.
 */
namespace Thorlabs.TELDEVIA.JallaTroInterfaces
{
    public enum CameraControlType
    {
        TLCameraControlType
    }

    public interface ICameraControl
    {
        void SetAllParametersThatAreNotEnumerated();
    }

    public interface ICamera_IDS_v1
    {
        bool Initialize(object Camera);
    }

    public interface ICamera_TELDEVIA_v1
    {
        bool Initialize(TLCameraInterfaces.ITLCamera Camera);
    }

    public interface ILiveWindow
    {
        string CameraName { get; }
        string CameraSerialNumber { get; }
        int IDSIndexOrNegativeOne { get; }
    }

    public interface IPluginHost_v1
    {
        string HostName();
        PluginHostType HostType();
    }
}
