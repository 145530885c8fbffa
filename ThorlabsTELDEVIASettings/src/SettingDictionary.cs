using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;
using Thorlabs.TELDEVIA.CoreInterfaces;
using Thorlabs.TELDEVIA.Core;

namespace Thorlabs.TELDEVIA.Settings
{
    /// <summary>
    /// A container class which holds key/value pairs of serialisable objects.
    /// Can Save and Load from disk in JSON format which is human-readable.
    /// </summary>
    public class SettingDictionary : SettingBase, ISettingDictionary
    {
        /// <summary>
        /// Keys are compared case-sensitively by the default string comparer, so "Speed" and
        /// "speed" are separate settings.
        /// </summary>
        private readonly Dictionary<string, ISetting> dictionary = new Dictionary<string, ISetting>();
        /// <summary>
        /// Only set by FromFile; an instance built any other way has no file, and Save would then
        /// fail.
        /// </summary>
        private string pathAndFilename;
        
        /// <inheritdoc />
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
        
        /// <inheritdoc />
        public IEnumerator<KeyValuePair<string, ISetting>> GetEnumerator()
        {
            return dictionary.GetEnumerator();	
        }

        /// <inheritdoc />
        public override string ToJSONString()
        {
            using (StringWriter stringWriter = new StringWriter())
            using (JsonTextWriter jsonTextWriter = new JsonTextWriter(stringWriter) { Formatting = Formatting.Indented })
            {
                // Save as an object
                jsonTextWriter.WriteStartObject();
                
                // Write each key/value pair
                foreach (var pair in this.dictionary)
                {
                    // Properties are written in the dictionary's enumeration order, which is not
                    // guaranteed to match load order after removals.
                    jsonTextWriter.WritePropertyName(pair.Key);
                    jsonTextWriter.WriteRawValue(pair.Value.ToJSONString());
                }

                jsonTextWriter.WriteEnd();
                    
                return stringWriter.ToString();
            }
        }

        /// <summary>Gets the specified setting.</summary>
        /// <param name="key">The setting key.</param>
        /// <returns>The specified setting.</returns>
        public ISetting this[string key]
        {
            get => dictionary[key];
            set => dictionary[key] = value;
        }

        /// <inheritdoc cref="IDictionary{TKey, TValue}.Add(TKey, TValue)" />
        public void Add(string key, ISetting value)
        {
            dictionary.Add(key, value);
        }

        /// <inheritdoc cref="IDictionary{TKey,TValue}.Clear()" />
        public void Clear()
        {
            dictionary.Clear();
        }

        /// <inheritdoc cref="IDictionary{TKey,TValue}.ContainsKey(TKey)" />
        public bool ContainsKey(string key)
        {
            return dictionary.ContainsKey(key);
        }

        /// <inheritdoc cref="ISettingDictionary.GetAsBool(string, bool)" />
        public bool GetAsBool(string key, bool fallback)
        {
            // Handle if dictionary doesn't have key
            if (!dictionary.ContainsKey(key))
            {
                return fallback;
            }

            // A missing key yields the fallback, but a present key whose value is not a string
            // setting throws InvalidCastException, and an unparseable string throws
            // FormatException; the fallback never covers bad values. Bool parsing accepts
            // "True"/"False" in any case, matching what SetAsBool writes.
            return bool.Parse(((ISettingString)dictionary[key]).Value);
        }

        /// <inheritdoc cref="ISettingDictionary.GetAsDouble(string, double)" />
        public double GetAsDouble(string key, double fallback)
        {
            // Handle if dictionary doesn't have key
            if (!dictionary.ContainsKey(key))
            {
                return fallback;
            }

            // Invariant culture matches SetAsDouble, so a file written on a machine with a comma
            // decimal separator still reads back; e.g. 1.5 is stored as "1.5", never "1,5".
            return double.Parse(((ISettingString)dictionary[key]).Value, CultureInfo.InvariantCulture);
        }

        /// <inheritdoc cref="ISettingDictionary.GetAsDecimal(string, decimal)" />
        public decimal GetAsDecimal(string key, decimal fallback)
        {
            // Handle if dictionary doesn't have key
            if (!dictionary.ContainsKey(key))
            {
                return fallback;
            }

            return decimal.Parse(((ISettingString)dictionary[key]).Value, CultureInfo.InvariantCulture);
        }

        /// <inheritdoc cref="ISettingDictionary.GetAsUInt(string, uint)" />
        public uint GetAsUInt(string key, uint fallback)
        {
            // Handle if dictionary doesn't have key
            if (!dictionary.ContainsKey(key))
            {
                return fallback;
            }

            // Parsed with the current culture although SetAsUInt writes invariant text; plain
            // digit strings read the same either way.
            return uint.Parse(((ISettingString)dictionary[key]).Value);
        }

        /// <inheritdoc cref="ISettingDictionary.GetAsEnum{T}(string, T)" />
        public T GetAsEnum<T>(string key, T fallback)
            where T : struct
        {
            // Handle if dictionary doesn't have key
            if (!dictionary.ContainsKey(key))
            {
                return fallback;
            }

            // Try to convert the enum
            if (Enum.TryParse(((ISettingString)dictionary[key]).Value, out T result))
            {
                return result;
            }

            // Unlike the other getters, a bad enum value is reported as ArgumentException naming
            // the key.
            throw new ArgumentException("Could not parse the value for key '" + key + "'.");
        }

        /// <inheritdoc cref="ISettingDictionary.GetAsLong(string, long)" />
        public long GetAsLong(string key, long fallback)
        {
            // Handle if dictionary doesn't have key
            if (!dictionary.ContainsKey(key))
            {
                return fallback;
            }

            return long.Parse(((ISettingString)dictionary[key]).Value);
        }

        /// <inheritdoc cref="ISettingDictionary.GetAsString(string, string)" />
        public string GetAsString(string key, string fallback)
        {
            // Handle if dictionary doesn't have key
            if (!dictionary.ContainsKey(key))
            {
                return fallback;
            }

            // A JSON null loads as a string setting whose Value is null, so this can return null
            // even though the key exists.
            return ((ISettingString)dictionary[key]).Value;
        }

        /// <summary>Removes the value with the specified key from the current instance.</summary>
        /// <param name="key">The key of the value to remove.</param>
        /// <returns>
        ///   <see langword="true" /> if the value with the specified key was removed; otherwise <see langword="false" />.
        /// </returns>
        public bool Remove(string key)
        {
            return dictionary.Remove(key);
        }
        
        /// <summary>Saves the settings to disk in JSON format to the file that was used to construct this instance.</summary>
        public void Save()
        {
            // Convert object to JSON format string
            string jsonText = this.ToJSONString();

            // Save the entire file at once
            using (var textWriter = new StreamWriter(this.pathAndFilename))
            {
                textWriter.Write(jsonText);
            }
        }

        /// <summary>Sets a bool setting value.</summary>
        /// <param name="key">The setting key.</param>
        /// <param name="value">The new setting value.</param>
        public void SetAsBool(string key, bool value)
        {
            // bool.ToString gives "True" or "False", which GetAsBool parses back.
            dictionary[key] = (SettingString)value.ToString();
        }
        
        /// <summary>Sets a double setting value.</summary>
        /// <param name="key">The setting key.</param>
        /// <param name="value">The new setting value.</param>
        public void SetAsDouble(string key, double value)
        {
            dictionary[key] = (SettingString)value.ToString(CultureInfo.InvariantCulture);
        }
        
        /// <summary>Sets a uint setting value.</summary>
        /// <param name="key">The setting key.</param>
        /// <param name="value">The new setting value.</param>
        public void SetAsUInt(string key, uint value)
        {
            dictionary[key] = (SettingString)value.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>Sets a decimal setting value.</summary>
        /// <param name="key">The setting key.</param>
        /// <param name="value">The new setting value.</param>
        public void SetAsDecimal(string key, decimal value)
        {
            dictionary[key] = (SettingString)value.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>Sets an enum setting value.</summary>
        /// <param name="key">The setting key.</param>
        /// <param name="value">The new setting value.</param>
        public void SetAsEnum(string key, Enum value)
        {
            // Stored as the member name, or as a number for a value with no defined member;
            // GetAsEnum accepts both.
            dictionary[key] = (SettingString)value.ToString();
        }

        /// <summary>Sets a long setting value.</summary>
        /// <param name="key">The setting key.</param>
        /// <param name="value">The new setting value.</param>
        public void SetAsLong(string key, long value)
        {
            dictionary[key] = (SettingString)value.ToString(CultureInfo.InvariantCulture);
        }
        
        /// <summary>Sets a string setting value.</summary>
        /// <param name="key">The setting key.</param>
        /// <param name="value">The new setting value.</param>
        public void SetAsString(string key, string value)
        {
            // A null value is stored as a string setting holding null and is saved as JSON null.
            dictionary[key] = (SettingString)value;
        }

        /// <summary>Constructs an instance of SettingDictionary from disk in JSON format.</summary>
        /// <param name="pathAndFilename">The JSON file to load the settings from.</param>
        /// <returns>The dictionary object.</returns>
        public static ISettingDictionary FromFile(string pathAndFilename)
        {
            if (pathAndFilename == null)
            {
                throw new ArgumentNullException(nameof(pathAndFilename));
            }

            // Check the directory it exists
            // The full path gives a bare file name the current working directory as its folder.
            string fileDirectory = Path.GetDirectoryName(Path.GetFullPath(pathAndFilename)) ?? throw new InvalidOperationException($"Invalid directory name: '{pathAndFilename}'.");
            if (!Directory.Exists(fileDirectory))
            {
                // Create it
                Directory.CreateDirectory(fileDirectory);
            }
            
            // Check the file exists
            if (!File.Exists(pathAndFilename))
            {
                // Create it empty
                // If we don't do this then we can't write anything back to the file later
                File.Create(pathAndFilename).Dispose();
            }

            // Construct object from JSON
            using (StreamReader streamReader = new StreamReader(pathAndFilename))
            using (JsonTextReader jsonTextReader = new JsonTextReader(streamReader))
            {
                // Advance onto the first token; for an empty file there is none, the token type
                // stays None, and an empty dictionary is returned.
                jsonTextReader.Read();
                SettingDictionary settingDictionary = FromJsonTextReader(jsonTextReader);
                // Remembered so Save writes back to the same file.
                settingDictionary.pathAndFilename = pathAndFilename;
                return settingDictionary;
            }
        }

        /// <summary>
        /// Restores the instance from JSON by reading from the jsonTextReader.
        /// </summary>
        public static SettingDictionary FromJsonTextReader(JsonTextReader jsonTextReader)
        {
            SettingDictionary dictionary = new SettingDictionary();

            // None only happens when nothing could be read, i.e. an empty file; a top-level empty
            // object is handled by the normal path.
            if (jsonTextReader.TokenType == JsonToken.None)
            {
                return dictionary;
            }

            // We expect a StartObject when we come in
            if (jsonTextReader.TokenType != JsonToken.StartObject)
            {
                throw new InvalidOperationException("Expected JSON StartObject token.");
            }

            // Read each key/value pair
            while (jsonTextReader.Read() && jsonTextReader.TokenType != JsonToken.EndObject)
            {
                if (jsonTextReader.TokenType != JsonToken.PropertyName)
                {
                    throw new InvalidOperationException("Expected JSON PropertyName token.");
                }

                string key = (string)jsonTextReader.Value;
                // Step from the property name onto its value before dispatching on the value's
                // type.
                jsonTextReader.Read();
                switch (jsonTextReader.TokenType)
                {
                    case JsonToken.StartObject:
                        // Set overwrites, so a key repeated in the file keeps its last value
                        // instead of throwing as Add would.
                        dictionary.Set(key, FromJsonTextReader(jsonTextReader));
                        break;
                    case JsonToken.StartArray:
                        dictionary.Set(key, SettingCollection.FromJsonTextReader(jsonTextReader));
                        break;
                    case JsonToken.String:
                    case JsonToken.Null:
                        // Numbers and booleans in a hand-edited file are rejected below; values
                        // must be written as strings.
                        dictionary.Set(key, SettingString.FromJsonTextReader(jsonTextReader));
                        break;
                    default:
                        throw new InvalidOperationException("Expected JSON String, StartArray, or StartObject token.");
                }
            }
            
            return dictionary;
        }

        /// <summary>Sets the specified setting value.</summary>
        /// <param name="key">The key to use for the setting.</param>
        /// <param name="value">The value to set.</param>
        public void Set(string key, SettingBase value)
        {
            dictionary[key] = value;
        }
    }
}
