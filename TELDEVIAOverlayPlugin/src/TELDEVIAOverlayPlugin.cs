using System.Windows.Forms;
using System.Drawing;
using Thorlabs.TELDEVIA.JallaTroInterfaces; // required for plugin interfaces
using Thorlabs.TELDEVIA.TLCameraInterfaces; // required for ICamera_TELDEVIA_v1
using Thorlabs.TELDEVIA.Core;

namespace TELDEVIAOverlayPlugin
{
    public class TELDEVIAOverlayPlugin:ICamera_TELDEVIA_v1, IJallaTroPlugin_v1 {
        IPluginHost_v1 handle;
        Color wndColor;

        // The this.Initialize() method is called with the camera reference.
        public bool Initialize(ITLCamera Camera) {
            // The camera is not kept, and this overload always reports success.
            return true; // true if initialized correctly; false if something went wrong and the GUI cannot be opened
        }
        // return a unique name for this plugin - will be shown to the user
        public string PluginName() {
            return "TELDEVIA Overlay Plug-in";
        }

        public bool HasGUI {
            get { return true; }
        }
        public Form CreateGUI() {
            // Uses the host handle and color stored by the three-argument Initialize, so that call
            // must come first. Before it, the form gets a null handle and an empty color.
            return new TELDEVIAOverlayMainUI(this.handle) { BackColor = this.wndColor };
        }

        // Initialize() retrieves the host's 'handle' and background color
        public void Initialize(IPluginHost_v1 Handle, Color WndColor, Thorlabs.TELDEVIA.JallaTroInterfaces.IJallaTroPluginParameters_v1 pluginParameters_or_null) {
            this.wndColor = WndColor;
            this.handle = Handle;
        }

        // TestCompatibility() determines if the host JallaTro is a valid host
        public bool TestCompatibility(PluginHostType HostType) // return true only if a TELDEVIA camera is the host.  This way this host type is integrated into the existing host menus
        {
            // Any other host type yields false.
            return (HostType == PluginHostType.TELDEVIA_CAMERA);
        }
    }
}
