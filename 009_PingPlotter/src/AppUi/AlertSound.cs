/*
 * Plays an alert sound file through one lazily created player shared by every call. A path that
 * does not exist is retried under the resource base directory. Any sound already playing is
 * stopped before the new one starts, and a file that is still missing produces a modal alert
 * instead of playback.
 */
using System;
using System.IO;
using App.Platform;
using AppKit;
using Ui;

namespace AppUi
{
    public static class AlertSound
    {
        public static void Play(string filePath)
        {
            if (!File.Exists(filePath))
            {
                // The combined path is not checked here; Exists below decides between playback and
                // the alert.
                filePath = Path.Combine(ResourceByteLoader.ResourceBasePath, filePath);
            }
       
            // Stopping first keeps at most one alert sound playing from the shared player.
            Stop();

            if(Exists(filePath))
            {
                _BeepState.Value.Play(filePath);
            }
            else 
            {
                FileNotFound(filePath);
            }
        }

        public static void Stop()
        {
            _BeepState.Value.Stop2();
        }

        private static bool Exists(string filePath)
        {
            return File.Exists(filePath);
        }

        private static void FileNotFound(string filePath)
        {
            string message = StringTable.GetString423() + filePath + StringTable.bR();

            NSAlert alert = new NSAlert()
            {
                MessageText = StringTable.GetString424(),
                InformativeText = message
            };

            alert.RunModal();
        }

        static Lazy<SoundPlayer> _BeepState = new Lazy<SoundPlayer>(() => new SoundPlayer());
    }
}
