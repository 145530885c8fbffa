using Thorlabs.TELDEVIA.CoreInterfaces;

namespace Thorlabs.TELDEVIA.Settings
{
    /// <summary>
    /// Base class with a common implementation for settings classes (e.g. SettingString, SettingDictionary etc.)
    /// </summary>
    public abstract class SettingBase : ISetting
    {
        /// <summary>Gets/serialises the object in JSON format.</summary>
        public abstract string ToJSONString();
    }
}
