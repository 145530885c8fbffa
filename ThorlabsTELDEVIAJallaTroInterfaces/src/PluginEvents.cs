/*
 * A process-wide static hub passes messages between hosts and plugins in both directions. Each
 * Plugin_* method raises a Host_* event that hosts subscribe to, and each Host_* method raises a
 * Plugin_* event that plugins subscribe to. All raising methods except Plugin_HostAnnouncePresence
 * pass the IPluginHost_v1 concerned, so handlers shared by several hosts can tell them apart. Each
 * raising method first checks for subscribers and does nothing if there are none. Handlers run
 * synchronously on the caller's thread, in subscription order.
 */
namespace Thorlabs.TELDEVIA.JallaTroInterfaces
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;

    public static class PluginEvents
    {
        /// <summary>
        /// Hosts subscribe to the Host_* events, and only the Plugin_* methods below raise them. A
        /// static event keeps every subscriber reachable, so a closed host or plugin has to
        /// unsubscribe before it can be garbage collected.
        /// </summary>
        public static event Action<IPluginHost_v1, bool> Host_EnableTDIAutoFocus;

        public static event Action Host_HostAnnouncePresence;

        public static event Action<IPluginHost_v1, bool> Host_HostEnabledEvent;

        public static event Action<IPluginHost_v1, Bitmap> Host_OverlayFromPluginEvent;

        public static event Action<IPluginHost_v1> Host_PerformSnapshotEvent;

        public static event Action<IPluginHost_v1, Form> Host_PluginClosingEvent;

        public static event Action<IPluginHost_v1> Host_RepaintDisplayEvent;

        public static event Action<IPluginHost_v1> Host_ResetClickCounterPointsEvent;
        
        public static event Action<IPluginHost_v1, string> Host_SaveSnapshotEvent;
        
        public static event Action<IPluginHost_v1, string> Host_StartRecordingEvent;
        
        public static event Action<IPluginHost_v1> Host_StartVideoEvent;
        
        public static event Action<IPluginHost_v1> Host_StopRecordingEvent;
        
        public static event Action<IPluginHost_v1> Host_StopVideoEvent;
        
        /// <summary>
        /// Plugins subscribe to the Plugin_* events, and only the Host_* methods below raise them.
        /// </summary>
        public static event Action<IPluginHost_v1, bool> Plugin_HostNotifyPresence;

        public static event Action<IPluginHost_v1, KeyEventArgs> Plugin_KeyDown;

        public static event Action<IPluginHost_v1, MouseEventArgs> Plugin_MouseDown;
        
        public static event Action<IPluginHost_v1, MouseEventArgs> Plugin_MouseMove;
        
        public static event Action<IPluginHost_v1, MouseEventArgs> Plugin_MouseUp;
        
        public static event Action<IPluginHost_v1, Bitmap, uint> Plugin_ReceiveBitmapUpdates;
        
        public static event Action<IPluginHost_v1, ImageData> Plugin_ReceiveDataUpdates;
        
        public static event Action<IPluginHost_v1, uint> Plugin_ReceiveFrameUpdates;
        
        public static event Action<IPluginHost_v1> Plugin_RecordingCancelled;

        public static event Action<IPluginHost_v1> Plugin_SingleImageSaveCancelled;

        /// <summary>
        /// Input events are forwarded unchanged, so a handler that sets e.Handled or reads
        /// e.KeyCode works on the same KeyEventArgs the host passed in. An exception thrown by a
        /// handler reaches the host and stops the later handlers.
        /// </summary>
        public static void Host_KeyDown(IPluginHost_v1 pluginHost_v1, KeyEventArgs e)
        {
            if (Plugin_KeyDown != null)
            {
                Plugin_KeyDown(pluginHost_v1, e);
            }
        }

        public static void Host_MouseDown(IPluginHost_v1 pluginHost_v1, MouseEventArgs e)
        {
            if (Plugin_MouseDown != null)
            {
                Plugin_MouseDown(pluginHost_v1, e);
            }
        }

        public static void Host_MouseMove(IPluginHost_v1 pluginHost_v1, MouseEventArgs e)
        {
            if (Plugin_MouseMove != null)
            {
                Plugin_MouseMove(pluginHost_v1, e);
            }
        }

        public static void Host_MouseUp(IPluginHost_v1 pluginHost_v1, MouseEventArgs e)
        {
            if (Plugin_MouseUp != null)
            {
                Plugin_MouseUp(pluginHost_v1, e);
            }
        }

        public static void Host_NotifyPresence(IPluginHost_v1 pluginHost_v1, bool isPresent)
        {
            if (Plugin_HostNotifyPresence != null)
            {
                Plugin_HostNotifyPresence(pluginHost_v1, isPresent);
            }
        }

        /// <summary>
        /// Returns true when at least one handler is attached to Plugin_ReceiveDataUpdates, so a
        /// caller can test this before building an ImageData for Host_UpdateData.
        /// </summary>
        public static bool Host_PluginsListeningToUpdateData()
        {
            return (Plugin_ReceiveDataUpdates != null);
        }

        public static void Host_RecordingCancelled(IPluginHost_v1 pluginHost_v1)
        {
            if (Plugin_RecordingCancelled != null)
            {
                Plugin_RecordingCancelled(pluginHost_v1);
            }
        }

        public static void Host_SingleImageSaveCancelled(IPluginHost_v1 pluginHost_v1)
        {
            if (Plugin_SingleImageSaveCancelled != null)
            {
                Plugin_SingleImageSaveCancelled(pluginHost_v1);
            }
        }

        public static void Host_UpdateBitmap(IPluginHost_v1 pluginHost_v1, Bitmap bitmap, uint frameNumber)
        {
            if (Plugin_ReceiveBitmapUpdates != null)
            {
                // One copy of the bitmap is made per call, and the same copy goes to every
                // handler, so the caller may change or dispose its own bitmap afterwards. No copy
                // is made when nobody subscribes.
                Plugin_ReceiveBitmapUpdates(pluginHost_v1, new Bitmap(bitmap), frameNumber);
            }
        }

        public static void Host_UpdateData(IPluginHost_v1 pluginHost_v1, ImageData imageData)
        {
            if (Plugin_ReceiveDataUpdates != null)
            {
                // Unlike the bitmap path, this passes the ImageData itself, so all handlers share
                // one object, including any 2D array that its UShort2D getter caches.
                Plugin_ReceiveDataUpdates(pluginHost_v1, imageData);
            }
        }

        public static void Host_UpdateFrame(IPluginHost_v1 pluginHost_v1, uint frameNumber)
        {
            if (Plugin_ReceiveFrameUpdates != null)
            {
                Plugin_ReceiveFrameUpdates(pluginHost_v1, frameNumber);
            }
        }

        public static void Plugin_EnableHost(IPluginHost_v1 pluginHost_v1, bool enable)
        {
            if (Host_HostEnabledEvent != null)
            {
                Host_HostEnabledEvent(pluginHost_v1, enable);
            }
        }

        public static void Plugin_EnableTDIAF(IPluginHost_v1 pluginHost_v1, bool enabled)
        {
            if (Host_EnableTDIAutoFocus != null)
            {
                Host_EnableTDIAutoFocus(pluginHost_v1, enabled);
            }
        }

        /// <summary>
        /// Takes no host argument, so every Host_HostAnnouncePresence handler is called whichever
        /// host it belongs to.
        /// </summary>
        public static void Plugin_HostAnnouncePresence()
        {
            if (Host_HostAnnouncePresence != null)
            {
                Host_HostAnnouncePresence();
            }
        }

        public static void Plugin_OverlayFromPlugin(IPluginHost_v1 pluginHost_v1, Bitmap bitmap)
        {
            if (Host_OverlayFromPluginEvent != null)
            {
                // A null bitmap is passed on as null. Otherwise handlers get a new copy, and the
                // plugin keeps its own bitmap.
                Host_OverlayFromPluginEvent(pluginHost_v1, (bitmap != null) ? new Bitmap(bitmap) : null);
            }
        }

        public static void Plugin_PerformSnapshotEvent(IPluginHost_v1 pluginHost_v1)
        {
            if (Host_PerformSnapshotEvent != null)
            {
                Host_PerformSnapshotEvent(pluginHost_v1);
            }
        }

        /// <summary>
        /// sender is passed as is, not copied, so handlers receive the plugin's own Form.
        /// </summary>
        public static void Plugin_PluginClosing(IPluginHost_v1 pluginHost_v1, Form sender)
        {
            if (Host_PluginClosingEvent != null)
            {
                Host_PluginClosingEvent(pluginHost_v1, sender);
            }
        }

        public static void Plugin_RepaintDisplay(IPluginHost_v1 pluginHost_v1)
        {
            if (Host_RepaintDisplayEvent != null)
            {
                Host_RepaintDisplayEvent(pluginHost_v1);
            }
        }

        public static void Plugin_ResetClickCounterPoints(IPluginHost_v1 pluginHost_v1)
        {
            if (Host_ResetClickCounterPointsEvent != null)
            {
                Host_ResetClickCounterPointsEvent(pluginHost_v1);
            }
        }

        public static void Plugin_SaveSnapshot(IPluginHost_v1 pluginHost_v1, string savePath)
        {
            if (Host_SaveSnapshotEvent != null)
            {
                // savePath reaches the Host_SaveSnapshotEvent handlers unchanged; nothing here
                // checks it.
                Host_SaveSnapshotEvent(pluginHost_v1, savePath);
            }
        }

        public static void Plugin_StartRecording(IPluginHost_v1 pluginHost_v1, string savePath)
        {
            if (Host_StartRecordingEvent != null)
            {
                // As with Plugin_SaveSnapshot, savePath reaches the handlers unchanged.
                Host_StartRecordingEvent(pluginHost_v1, savePath);
            }
        }

        public static void Plugin_StartVideo(IPluginHost_v1 pluginHost_v1)
        {
            if (Host_StartVideoEvent != null)
            {
                Host_StartVideoEvent(pluginHost_v1);
            }
        }

        public static void Plugin_StopRecording(IPluginHost_v1 pluginHost_v1)
        {
            if (Host_StopRecordingEvent != null)
            {
                Host_StopRecordingEvent(pluginHost_v1);
            }
        }

        public static void Plugin_StopVideo(IPluginHost_v1 pluginHost_v1)
        {
            if (Host_StopVideoEvent != null)
            {
                Host_StopVideoEvent(pluginHost_v1);
            }
        }
    }
}
