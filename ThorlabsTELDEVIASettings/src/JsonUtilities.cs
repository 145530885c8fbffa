using System;
using System.IO;
using Newtonsoft.Json;

namespace Thorlabs.TELDEVIA.Settings
{
    /// <summary>Utility methods for working with the JSON file format.</summary>
    public static class JsonUtilities
    {
        /// <summary>Writes an object to a file in JSON format.</summary>
        /// <param name="objectToSave">The object to save.</param>
        /// <param name="filename">The file to save the object to.</param>
        public static void WriteObjectToFileInJson(object objectToSave, string filename)
        {
            // The filename is checked before the try so a null name surfaces as that check's own
            // exception rather than the wrapped one below.
            Core.Verify.IsNotNull(filename, nameof(filename));

            // Any failure inside, from creating the file or from serialising, is rethrown as
            // InvalidOperationException carrying only the original message; the original exception
            // is not attached as inner.
            try
            {
                // Open a text stream for writing to the specified filename.
                using (StreamWriter streamWriter = File.CreateText(filename))
                {
                    // Write the object to disk using the JSON serialiser.
                    var serializer = new JsonSerializer();
                    // File.CreateText truncates an existing file, so a serialiser failure part way
                    // through leaves a partial file behind.
                    serializer.Serialize(streamWriter, objectToSave);
                }
            }
            catch (Exception ex)
            {
                // Throw nice up-level exception containing the original message.
                throw new InvalidOperationException("Error writing object to disk as JSON: " + ex.Message);
            }
        }
    }
}
