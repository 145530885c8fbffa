using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace Thorlabs.TELDEVIA.Core
{
    /// <summary>
    /// Checks that throw InvalidOperationException, naming what failed, when they do not hold.
    /// </summary>
    public static class Verify
    {
        public static void IsNull(object value, string name)
        {
            if (value != null)
            {
                throw new InvalidOperationException($"'{name}' was expected to be null.");
            }
        }

        public static void IsNotNull(object value, string name)
        {
            if (value == null)
            {
                throw new InvalidOperationException($"'{name}' must not be null.");
            }
        }

        public static void IsTrue(bool condition, string message)
        {
            if (!condition)
            {
                throw new InvalidOperationException(message);
            }
        }
    }

    public static class Debugging
    {
        /// <summary>
        /// Breaks into a debugger only when one is attached; otherwise does nothing.
        /// </summary>
        public static void Break()
        {
            if (Debugger.IsAttached)
            {
                Debugger.Break();
            }
        }
    }

    /// <summary>
    /// An error with a message for the user and an optional detail message for diagnosis.
    /// </summary>
    public class GeneralException : Exception
    {
        public GeneralException(string message, string privateMessage)
            : base(message)
        {
            this.PrivateMessageOrNull = privateMessage;
        }

        public string PrivateMessageOrNull { get; }
    }

    public static class BitmapUtilities
    {
        /// <summary>
        /// Saves the bitmap as a JPEG file; written through a stream so the path goes through
        /// managed file IO.
        /// </summary>
        public static void SaveJpgBitmap(string path, Bitmap bitmap)
        {
            using (var stream = new FileStream(path, FileMode.Create, FileAccess.Write))
            {
                bitmap.Save(stream, ImageFormat.Jpeg);
            }
        }
    }

    /// <summary>
    /// A pool of arrays: GetArray hands back a released array of the asked length when one is
    /// held, else a new one; at most capacity released arrays are kept.
    /// </summary>
    public class ReusableArrays<T>
    {
        private readonly int capacity;
        private readonly List<T[]> released = new List<T[]>();

        public ReusableArrays(int capacity, string name)
        {
            this.capacity = capacity;
        }

        public T[] GetArray(int length)
        {
            lock (this.released)
            {
                int index = this.released.FindIndex(array => array.Length == length);
                if (index >= 0)
                {
                    T[] array = this.released[index];
                    this.released.RemoveAt(index);
                    return array;
                }
            }
            return new T[length];
        }

        public void ReleaseArray(T[] array)
        {
            lock (this.released)
            {
                if (array != null && this.released.Count < this.capacity && !this.released.Contains(array))
                {
                    this.released.Add(array);
                }
            }
        }
    }
}
