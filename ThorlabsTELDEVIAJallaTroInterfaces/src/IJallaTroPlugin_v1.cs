/*
 * Defines the contract every plugin meets: it is initialized with its host, a window color and
 * parameters; it reports a name; it says whether it has a form and can create that form; and it
 * tests its compatibility with a host type. An optional interface supplies a toolbar icon.
 */
namespace Thorlabs.TELDEVIA.JallaTroInterfaces
{
    using System.Drawing;
    using System.Windows.Forms;

    /// <summary>
    ///   Interface specification for a plugin module using the <see cref="IJallaTroPlugin_v1" /> base interface.
    /// </summary>
    public interface IJallaTroPlugin_v1
    {
        #region Plugin Common Functions

        bool HasGUI { get; }
        Form CreateGUI();
        void Initialize(IPluginHost_v1 Handle, Color WndColor, IJallaTroPluginParameters_v1 pluginParameters_orNull);
        string PluginName();
        bool TestCompatibility(PluginHostType HostType);

        #endregion Plugin Common Functions
    }

    public enum PluginHostType
    {
        TELDEVIA_CAMERA,
        IDS_CAMERA,
        TELDEVIA_LOADED_IMAGE,
        IDS_LOADED_IMAGE
    }

    public interface IToolbarPlugin_v1
    {
        Bitmap GetToolBarIcon();
    }
}
