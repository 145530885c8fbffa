using System.IO;
using Newtonsoft.Json;
using Thorlabs.TELDEVIA.CoreInterfaces;

namespace Thorlabs.TELDEVIA.Settings
{
    /// <summary>
    /// Maintains a single string value.
    /// </summary>
    public class SettingString : SettingBase, ISettingString
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SettingString"/> class.
        /// </summary>
        /// <param name="value">The string value.</param>
        public SettingString(string value)
        {
            Value = value;
        }
        
        /// <inheritdoc />
        public override string ToJSONString()
        {
            using (StringWriter stringWriter = new StringWriter())
            using (JsonTextWriter jsonTextWriter = new JsonTextWriter(stringWriter) { Formatting = Formatting.Indented })
            {
                // WriteValue quotes and escapes the text, and a null Value is written as JSON
                // null.
                jsonTextWriter.WriteValue(Value);
                return stringWriter.ToString();
            }
        }

        /// <summary>
        /// Gets the string value.
        /// </summary>
        public string Value { get; }
        
        /// <summary>
        /// Restores the instance from JSON by reading from the jsonTextReader.
        /// </summary>
        public static SettingString FromJsonTextReader(JsonTextReader jsonTextReader)
        {
            // Valid for String and Null tokens; for Null the Value is null and the setting holds
            // null.
            return (SettingString)(string)jsonTextReader.Value;
        }
        
        /// <summary>
        /// Converts a string to a SettingString.
        /// </summary>
        /// <param name="value">The string value to convert.</param>
        public static explicit operator SettingString(string value)
        {
            // Null is accepted and kept as is, so the conversion never fails.
            return new SettingString(value);
        }
    }
}
