/*
 * SettingCollection keeps an ordered list of settings, passes the standard list operations
 * straight to an inner List, and converts the list to and from a JSON array. ToJSONString asks
 * each item for its own JSON text and embeds it unchanged, so nested dictionaries, collections and
 * strings each serialise themselves. FromJsonTextReader reverses this: the caller must leave the
 * reader on the array's StartArray token, and each element is handed, by token type, to
 * SettingDictionary, to this method recursively, or to SettingString.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Thorlabs.TELDEVIA.CoreInterfaces;

namespace Thorlabs.TELDEVIA.Settings
{
    /// <summary>
    /// A IList based container class which holds serialisable settings.
    /// Can be serialised to and restored from JSON format which is human-readable.
    /// </summary>
    public class SettingCollection : SettingBase, ISettingCollection
    {
        /// <summary>
        /// The only state: insertion order here is the element order written to and read from JSON.
        /// </summary>
        private readonly List<ISetting> list = new List<ISetting>();

        /// <inheritdoc cref="ICollection{Thorlabs.TELDEVIA.CoreInterfaces.ISetting}.Add(Thorlabs.TELDEVIA.CoreInterfaces.ISetting)" />
        public void Add(ISetting item)
        {
            list.Add(item);
        }

        /// <inheritdoc cref="ICollection{Thorlabs.TELDEVIA.CoreInterfaces.ISetting}.Clear()" />
        public void Clear()
        {
            list.Clear();
        }

        /// <inheritdoc cref="ICollection{Thorlabs.TELDEVIA.CoreInterfaces.ISetting}.Contains(Thorlabs.TELDEVIA.CoreInterfaces.ISetting)" />
        public bool Contains(ISetting item)
        {
            return list.Contains(item);
        }

        /// <inheritdoc cref="ICollection{Thorlabs.TELDEVIA.CoreInterfaces.ISetting}.CopyTo(Thorlabs.TELDEVIA.CoreInterfaces.ISetting[], int)" />
        public void CopyTo(ISetting[] array, int arrayIndex)
        {
            list.CopyTo(array, arrayIndex);
        }

        /// <inheritdoc cref="ICollection{Thorlabs.TELDEVIA.CoreInterfaces.ISetting}.Count" />
        public int Count => list.Count;

        /// <inheritdoc cref="ICollection{Thorlabs.TELDEVIA.CoreInterfaces.ISetting}.IsReadOnly" />
        public bool IsReadOnly => false;

        /// <inheritdoc cref="ICollection{Thorlabs.TELDEVIA.CoreInterfaces.ISetting}.Remove(Thorlabs.TELDEVIA.CoreInterfaces.ISetting)" />
        public bool Remove(ISetting item)
        {
            return list.Remove(item);
        }

        /// <inheritdoc cref="IEnumerable.GetEnumerator()" />
        IEnumerator IEnumerable.GetEnumerator()
        {
            // The non-generic enumerator reuses the generic one, so both walk the same list.
            return GetEnumerator();
        }

        /// <inheritdoc cref="IEnumerable{Thorlabs.TELDEVIA.CoreInterfaces.ISetting}.GetEnumerator()" />
        public IEnumerator<ISetting> GetEnumerator()
        {
            return list.GetEnumerator();
        }

        /// <inheritdoc cref="IList{Thorlabs.TELDEVIA.CoreInterfaces.ISetting}.IndexOf(Thorlabs.TELDEVIA.CoreInterfaces.ISetting)" />
        public int IndexOf(ISetting item)
        {
            return list.IndexOf(item);
        }

        /// <inheritdoc cref="IList{Thorlabs.TELDEVIA.CoreInterfaces.ISetting}.Insert(int, Thorlabs.TELDEVIA.CoreInterfaces.ISetting)" />
        public void Insert(int index, ISetting item)
        {
            list.Insert(index, item);
        }

        /// <inheritdoc cref="IList{Thorlabs.TELDEVIA.CoreInterfaces.ISetting}.this" />
        public ISetting this[int index]
        {
            // Indexes outside 0 to Count-1 throw ArgumentOutOfRangeException from the List, and so
            // does setting at Count; use Add or Insert to grow.
            get => list[index];
            set => list[index] = value;
        }
        
        /// <inheritdoc cref="IList{Thorlabs.TELDEVIA.CoreInterfaces.ISetting}.RemoveAt(int)" />
        public void RemoveAt(int index)
        {
            list.RemoveAt(index);
        }

        /// <inheritdoc cref="SettingBase.ToJSONString" />
        public override string ToJSONString()
        {
            using (StringWriter stringWriter = new StringWriter())
            using (JsonTextWriter jsonTextWriter = new JsonTextWriter(stringWriter) { Formatting = Formatting.Indented })
            {
                // Save as an array
                jsonTextWriter.WriteStartArray();
                
                // Write each item
                foreach (ISetting value in this.list)
                {
                    // The item's text is inserted unescaped and unparsed, so each item must return
                    // a complete JSON value; a null entry makes this line throw
                    // NullReferenceException.
                    jsonTextWriter.WriteRawValue(value.ToJSONString());
                }

                // Closes the array opened above; an empty list gives just the two brackets.
                jsonTextWriter.WriteEnd();

                return stringWriter.ToString();
            }
        }

        /// <summary>Adds an item.</summary>
        /// <param name="value">The item to add.</param>
        public void Add(SettingBase value)
        {
            list.Add(value);
        }

        /// <summary>
        /// Restores the instance from JSON by reading from the jsonTextReader.
        /// </summary>
        public static SettingCollection FromJsonTextReader(JsonTextReader jsonTextReader)
        {
            // Precondition: the caller has already read the StartArray token; a reader still
            // before it fails here.
            if (jsonTextReader.TokenType != JsonToken.StartArray)
            {
                throw new InvalidOperationException("Expected JSON StartArray token.");
            }

            SettingCollection collection = new SettingCollection();

            // Each nested reader returns while sitting on its own closing token, so the next Read
            // here moves past it. For ["a", ["b"]], the inner call stops on the inner EndArray and
            // this loop then stops on the outer one. If input ends first, Read returns false and
            // the partial collection is returned without error.
            while (jsonTextReader.Read() && jsonTextReader.TokenType != JsonToken.EndArray)
            {
                switch (jsonTextReader.TokenType)
                {
                    case JsonToken.StartObject:
                        // SettingDictionary.FromJsonTextReader leaves the reader on the object's
                        // EndObject token.
                        collection.Add(SettingDictionary.FromJsonTextReader(jsonTextReader));
                        break;
                    case JsonToken.StartArray:
                        collection.Add(FromJsonTextReader(jsonTextReader));
                        break;
                    case JsonToken.String:
                        // Only string elements are kept as values; a JSON null, number or boolean
                        // element reaches the default branch and throws.
                        collection.Add((SettingString)(string)jsonTextReader.Value);
                        break;
                    default:
                        throw new InvalidOperationException("Expected JSON String, StartArray, or StartObject token.");
                }
            }

            return collection;
        }
    }
}
