/*
 * Sends libtiff's error and warning callbacks to the program's MessageReporter instead of
 * libtiff's default output. Each of the four overrides formats the libtiff message and puts an
 * Error or Warning heading in front of it. The heading names the reporting method when libtiff
 * supplies one. The same text is passed as both report arguments. TiffLoaderLibTiff's constructor
 * installs an instance through the static Tiff.SetErrorHandler.
 */
using BitMiracle.LibTiff.Classic;
using Thorlabs.TELDEVIA.Core;
using Thorlabs.TELDEVIA.CoreInterfaces;

namespace Thorlabs.TELDEVIA.LibTiffUtilities
{
    /// <summary>
    /// This Custom LibTiffErrorHandler changes the error reporting behavior of libtiff: errors and warnings
    /// are passed to the message reporter instead of libtiff's default handling.
    /// </summary>
    class LibTiffErrorHandler : TiffErrorHandler
    {
        public override void ErrorHandler(Tiff tif, string method, string format, params object[] args)
        {
            // The text comes from composite formatting. For example, format "{0} bad" with args
            // "tag" gives "tag bad". With method "ReadScanline" the report reads "Error! Method:
            // ReadScanline", a newline, then "tag bad".
            var messages = string.Format(format, args);
            string diagnosis = (method != null ? "Error! Method: " + method + "\n" : "Error!\n") + messages;
            
            MessageReporter.ReportMessage(null, diagnosis, diagnosis, MessageTypeHint.Error);
        }

        public override void ErrorHandlerExt(Tiff tif, object clientData, string method, string format, params object[] args)
        {
            var messages = string.Format(format, args);

            // The Ext overrides never read tif or clientData. They only add a line saying the
            // client data was ignored.
            string diagnosis = (method != null ? "Error! Method: " + method + "\n" : "Error!\n") + messages + "\nIgnoring client data.";

            MessageReporter.ReportMessage(null, diagnosis, diagnosis, MessageTypeHint.Error);
        }

        public override void WarningHandler(Tiff tif, string method, string format, params object[] args)
        {
            string diagnosis = (method != null ? "Warning! Method: " + method + "\n" : "Warning!\n") + string.Format(format, args);

            MessageReporter.ReportMessage(null, diagnosis, diagnosis, MessageTypeHint.Error);
        }

        public override void WarningHandlerExt(Tiff tif, object clientData, string method, string format, params object[] args)
        {
            string diagnosis = (method != null ? "Warning! Method: " + method + "\n" : "Warning!\n") + string.Format(format, args) + "\nIgnoring client data.";

            MessageReporter.ReportMessage(null, diagnosis, diagnosis, MessageTypeHint.Error);
        }
    }
}
