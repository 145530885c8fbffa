using System.Linq;
using Thorlabs.TELDEVIA.CoreInterfaces;
using Thorlabs.TELDEVIA.Settings;

namespace TELDEVIAOverlayPlugin
{
    /// <summary>
    /// Represents the defining colors that specify which channels of the foreground and background actually comprise the foreground mask and background mask.
    /// </summary>
    public enum ChannelToProcess
    {
        /// <summary>
        /// The numeric values stay fixed because stored settings and any code that indexes colour
        /// channels may rely on them; NONE is last, so the first three values can stand for red,
        /// green and blue.
        /// </summary>
        RED = 0,
        GREEN = 1,
        BLUE = 2,
        NONE = 3,
    }

    /// <summary>
    /// Holds all the individual configuration elements which define an TELDEVIAOverlaySettingsParameters
    /// </summary>
    internal class TELDEVIAOverlaySettingsParameters
    {

        /// <summary>
        /// Initializes an TELDEVIAOverlaySettingsParameters to represent default settings for background mask.
        /// </summary>
        public TELDEVIAOverlaySettingsParameters()
        {
            // These defaults also act as fallbacks in FromSettingsDictionary. Background and
            // foreground default to different channels (red and green) so the two masks start out
            // distinct.
            BackgroundFalseColor = ChannelToProcess.RED;
            BackgroundFlipHorizontal = false;
            BackgroundFlipVertical = false;
            // 127 is roughly the midpoint of the documented range [0, 255] for both thresholds.
            BackgroundThreshold = 127;
            ForegroundFalseColor = ChannelToProcess.GREEN;
            ForegroundFlipHorizontal = false;
            ForegroundFlipVertical = false;
            ForegroundThreshold = 127;
            // Opacity defaults to 50, which FromSettingsDictionary also uses as the fallback.
            Opacity = 50;
            // Both serialization methods dereference this member, so it must never be null. The
            // constructor that takes parameters stores whatever it is given.
            SaveConfiguratorParameters = new TELDEVIAOverlaySaveConfiguratorParameters();
        }

        /// <summary>
        /// Initializes an TELDEVIAOverlaySettingsParameters with a user supplied TELDEVIAOverlaySettingsParameters.
        /// </summary>
        /// <param name="backgroundFalseColor">
        /// The channel to process for the background mask.
        /// </param>
        /// <param name="backgroundFlipHorizontal">
        /// Indicates whether to flip the background frame horizontally.
        /// </param>
        /// <param name="backgroundFlipVertical">
        /// Indicates whether to flip the background frame vertically.
        /// </param>
        /// <param name="backgroundThreshold">
        /// The grayscale threshold used to determine the foreground vs background classification.
        /// </param>
        /// <param name="foregroundFalseColor">
        /// The channel to process for the foreground mask.
        /// </param>
        /// <param name="foregroundFlipHorizontal">
        /// Indicates whether to flip the foreground frame horizontally.
        /// </param>
        /// <param name="foregroundFlipVertical">
        /// Indicates whether to flip the foreground frame vertically.
        /// </param>
        /// <param name="foregroundThreshold">
        /// The grayscale threshold used to determine the foreground vs background classification.
        /// </param>
        /// <param name="opacity">
        /// The opacity level for the overlay.
        /// </param>
        /// <param name="saveConfiguratorParameters">
        /// Save configuration parameters.
        /// </param>
        public TELDEVIAOverlaySettingsParameters(ChannelToProcess backgroundFalseColor, bool backgroundFlipHorizontal, bool backgroundFlipVertical, int backgroundThreshold,
            ChannelToProcess foregroundFalseColor, bool foregroundFlipHorizontal, bool foregroundFlipVertical, int foregroundThreshold, decimal opacity,
            TELDEVIAOverlaySaveConfiguratorParameters saveConfiguratorParameters)
        {
            BackgroundFalseColor = backgroundFalseColor;
            BackgroundFlipHorizontal = backgroundFlipHorizontal;
            BackgroundFlipVertical = backgroundFlipVertical;
            BackgroundThreshold = backgroundThreshold;
            ForegroundFalseColor = foregroundFalseColor;
            ForegroundFlipHorizontal = foregroundFlipHorizontal;
            ForegroundFlipVertical = foregroundFlipVertical;
            ForegroundThreshold = foregroundThreshold;
            Opacity = opacity;
            // No copy is made, so this instance and the caller share the same save-parameters
            // object.
            SaveConfiguratorParameters = saveConfiguratorParameters;
        }

        #region Serialization Identifiers
        /// <summary>Identifier for the background false color to process.</summary>
        private const string identifier_backgroundFalseColor = "BackgroundFalseColor";

        /// <summary>Identifier for indicating whether to flip the background frame horizontally.</summary>
        private const string identifier_backgroundFlipHorizontal = "BackgroundFlipHorizontal";

        /// <summary>Identifier for indicating whether to flip the background frame vertically.</summary>
        private const string identifier_backgroundFlipVertical = "BackgroundFlipVertical";

        /// <summary>Identifier for the background threshold.</summary>
        private const string identifier_backgroundThreshold = "BackgroundThreshold";

        /// <summary>Identifier for the foreground false color to process.</summary>
        private const string identifier_foregroundFalseColor = "ForegroundFalseColor";

        /// <summary>Identifier for indicating whether to flip the foreground frame horizontally.</summary>
        private const string identifier_foregroundFlipHorizontal = "ForegroundFlipHorizontal";

        /// <summary>Identifier for indicating whether to flip the foreground frame vertically.</summary>
        private const string identifier_foregroundFlipVertical = "ForegroundFlipVertical";

        /// <summary>Identifier for the foreground threshold.</summary>
        private const string identifier_foregroundThreshold = "ForegroundThreshold";

        /// <summary>Identifier for the opacity.</summary>
        private const string identifier_opacity = "Opacity";

        /// <summary>Identifier for the configurator parameters of save configuration.</summary>
        private const string identifier_saveConfigurationParameters = "SaveConfigurationSettings";
        #endregion

        /// <summary>
        /// Gets or sets the defining color that represents which channel of the foreground actually comprises the background mask.
        /// </summary>
        /// <value>
        /// The defining color that represents which channel of the foreground actually comprises the background mask.
        /// </value>
        public ChannelToProcess BackgroundFalseColor;

        /// <summary>
        /// Indicates whether to flip the background frame horizontally.
        /// </summary>
        public bool BackgroundFlipHorizontal;

        /// <summary>
        /// Indicates whether to flip the background frame vertically.
        /// </summary>
        public bool BackgroundFlipVertical;

        /// <summary>
        /// The grayscale threshold used to determine the foreground vs background classification.
        /// </summary>
        /// <remarks>
        /// The value is an integer in the range [0, 255].
        /// </remarks>
        public int BackgroundThreshold;

        /// <summary>
        /// Gets or sets the defining color that represents which channel of the foreground actually comprises the foreground mask.
        /// </summary>
        /// <value>
        /// The defining color that represents which channel of the foreground actually comprises the foreground mask.
        /// </value>
        public ChannelToProcess ForegroundFalseColor;

        /// <summary>
        /// Gets or sets a value indicating whether to flip the foreground frame horizontally.
        /// </summary>
        /// <value>
        /// <c>true</c> if foreground frame should be flipped horizontally; otherwise, <c>false</c>.
        /// </value>
        public bool ForegroundFlipHorizontal;

        /// <summary>
        /// Gets or sets a value indicating whether to flip the foreground frame vertically.
        /// </summary>
        /// <value>
        /// <c>true</c> if foreground frame should be flipped vertically; otherwise, <c>false</c>.
        /// </value>
        public bool ForegroundFlipVertical;

        /// <summary>
        /// The grayscale threshold used to determine the foreground vs background classification.
        /// </summary>
        /// <remarks>
        /// The value is an integer in the range [0, 255].
        /// </remarks>
        public int ForegroundThreshold;

        /// <summary>
        /// The opacity level for the overlay.
        /// </summary>
        public decimal Opacity;

        /// <summary>
        /// The TELDEVIA camera overlay save configuration parameters.
        /// </summary>
        public TELDEVIAOverlaySaveConfiguratorParameters SaveConfiguratorParameters;

        /// <summary>
        /// Gets a setting dictionary that includes all of the plugin settings parameters.
        /// </summary>
        /// <returns>
        /// A setting dictionary that includes all of the plugin settings parameters.
        /// </returns>
        public ISettingDictionary GetAsSettingsDictionary()
        {
            // This builds a fresh dictionary in which every value is a string.
            // SetInSettingDictionary instead writes typed values into an existing dictionary.
            ISettingDictionary overlayDictionary = new SettingDictionary();
            // An enum's ToString gives the member name, for example "RED", so renaming a member
            // changes the text that gets stored.
            overlayDictionary.Add(identifier_backgroundFalseColor, new SettingString(BackgroundFalseColor.ToString()));
            overlayDictionary.Add(identifier_backgroundFlipHorizontal, new SettingString(BackgroundFlipHorizontal.ToString()));
            overlayDictionary.Add(identifier_backgroundFlipVertical, new SettingString(BackgroundFlipVertical.ToString()));
            overlayDictionary.Add(identifier_backgroundThreshold, new SettingString(BackgroundThreshold.ToString()));
            overlayDictionary.Add(identifier_foregroundFalseColor, new SettingString(ForegroundFalseColor.ToString()));
            overlayDictionary.Add(identifier_foregroundFlipHorizontal, new SettingString(ForegroundFlipHorizontal.ToString()));
            overlayDictionary.Add(identifier_foregroundFlipVertical, new SettingString(ForegroundFlipVertical.ToString()));
            overlayDictionary.Add(identifier_foregroundThreshold, new SettingString(ForegroundThreshold.ToString()));
            // The invariant culture keeps '.' as the decimal separator whatever the system locale
            // is. For example, 50.5 is written as "50.5", not "50,5".
            overlayDictionary.Add(identifier_opacity, new SettingString(Opacity.ToString(System.Globalization.CultureInfo.InvariantCulture)));
            // The save settings are nested as a child dictionary under their own key rather than
            // flattened into this one.
            overlayDictionary.Add(identifier_saveConfigurationParameters, SaveConfiguratorParameters.GetAsSettingDictionary());
            return overlayDictionary;
        }

        /// <summary>
        /// Updates a setting dictionary to include all of the plugin settings parameters.
        /// </summary>
        /// <param name="settingDictionary">
        /// The setting dictionary to update with all the plugin settings parameters.
        /// </param>
        public void SetInSettingDictionary(ISettingDictionary settingDictionary)
        {
            // The keys here must match the identifiers used in FromSettingsDictionary, or saved
            // values will not be read back.
            settingDictionary.SetAsEnum(identifier_backgroundFalseColor, BackgroundFalseColor);
            settingDictionary.SetAsBool(identifier_backgroundFlipHorizontal, BackgroundFlipHorizontal);
            settingDictionary.SetAsBool(identifier_backgroundFlipVertical, BackgroundFlipVertical);
            settingDictionary.SetAsLong(identifier_backgroundThreshold, BackgroundThreshold);
            settingDictionary.SetAsEnum(identifier_foregroundFalseColor, ForegroundFalseColor);
            settingDictionary.SetAsBool(identifier_foregroundFlipHorizontal, ForegroundFlipHorizontal);
            settingDictionary.SetAsBool(identifier_foregroundFlipVertical, ForegroundFlipVertical);
            settingDictionary.SetAsLong(identifier_foregroundThreshold, ForegroundThreshold);
            settingDictionary.SetAsDecimal(identifier_opacity, Opacity);
            // Only a child that is already a nested dictionary is updated in place. The early
            // return then stops the default node below from also being added.
            if (settingDictionary.ContainsKey(identifier_saveConfigurationParameters))
            {
                if (settingDictionary[identifier_saveConfigurationParameters] is ISettingDictionary innerDictionary)
                {
                    SaveConfiguratorParameters.SetInSettingDictionary(innerDictionary);
                    return;
                }
            }

            // Create the save configuration node.
            settingDictionary.Add(identifier_saveConfigurationParameters, SaveConfiguratorParameters.GetAsSettingDictionary());
        }

        /// <summary>
        /// Returns an TELDEVIAOverlaySettingsParameters generated from the supplied setting dictionary.
        /// </summary>
        public static TELDEVIAOverlaySettingsParameters FromSettingsDictionary(ISettingDictionary teldeviaOverlaySettingsDictionary)
        {
            // Every read below passes the constructor's default as its fallback. This lets a
            // dictionary with missing entries still produce a complete object.
            TELDEVIAOverlaySettingsParameters teldeviaOverlayConfigParameters = new TELDEVIAOverlaySettingsParameters();
            teldeviaOverlayConfigParameters.BackgroundFalseColor = teldeviaOverlaySettingsDictionary.GetAsEnum<ChannelToProcess>(identifier_backgroundFalseColor, teldeviaOverlayConfigParameters.BackgroundFalseColor);
            teldeviaOverlayConfigParameters.BackgroundFlipHorizontal = teldeviaOverlaySettingsDictionary.GetAsBool(identifier_backgroundFlipHorizontal, teldeviaOverlayConfigParameters.BackgroundFlipHorizontal);
            teldeviaOverlayConfigParameters.BackgroundFlipVertical = teldeviaOverlaySettingsDictionary.GetAsBool(identifier_backgroundFlipVertical, teldeviaOverlayConfigParameters.BackgroundFlipVertical);
            // The default of 127 is cast to uint for the lookup, and the result is cast back to
            // int. Both thresholds are documented as [0, 255], so the casts keep that range
            // unchanged.
            teldeviaOverlayConfigParameters.BackgroundThreshold = (int)teldeviaOverlaySettingsDictionary.GetAsUInt(identifier_backgroundThreshold, (uint)teldeviaOverlayConfigParameters.BackgroundThreshold);
            teldeviaOverlayConfigParameters.ForegroundFalseColor = teldeviaOverlaySettingsDictionary.GetAsEnum<ChannelToProcess>(identifier_foregroundFalseColor, teldeviaOverlayConfigParameters.ForegroundFalseColor);
            teldeviaOverlayConfigParameters.ForegroundFlipHorizontal = teldeviaOverlaySettingsDictionary.GetAsBool(identifier_foregroundFlipHorizontal, teldeviaOverlayConfigParameters.ForegroundFlipHorizontal);
            teldeviaOverlayConfigParameters.ForegroundFlipVertical = teldeviaOverlaySettingsDictionary.GetAsBool(identifier_foregroundFlipVertical, teldeviaOverlayConfigParameters.ForegroundFlipVertical);
            teldeviaOverlayConfigParameters.ForegroundThreshold = (int)teldeviaOverlaySettingsDictionary.GetAsUInt(identifier_foregroundThreshold, (uint)teldeviaOverlayConfigParameters.ForegroundThreshold);
            // Opacity is read as the decimal that SetAsDecimal wrote. The fallback is the current
            // value, which is 50.
            teldeviaOverlayConfigParameters.Opacity = teldeviaOverlaySettingsDictionary.GetAsDecimal(identifier_opacity, teldeviaOverlayConfigParameters.Opacity); 
            
            // The nested save settings are used only when the key exists and holds a dictionary.
            // Any other case falls through to fresh defaults.
            if (teldeviaOverlaySettingsDictionary.ContainsKey(identifier_saveConfigurationParameters))
            {
                if (teldeviaOverlaySettingsDictionary[identifier_saveConfigurationParameters] is ISettingDictionary saveOverlayDictionary)
                {
                    teldeviaOverlayConfigParameters.SaveConfiguratorParameters = TELDEVIAOverlaySaveConfiguratorParameters.FromSettingsDictionary(saveOverlayDictionary);
                    // This returns early so that the parsed save parameters are not replaced by
                    // the defaults below.
                    return teldeviaOverlayConfigParameters;
                }
            }

            // This keeps SaveConfiguratorParameters non-null even when the stored settings have no
            // usable save node.
            teldeviaOverlayConfigParameters.SaveConfiguratorParameters = new TELDEVIAOverlaySaveConfiguratorParameters();

            return teldeviaOverlayConfigParameters;
        }
    }
}
