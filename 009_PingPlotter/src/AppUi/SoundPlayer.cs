/*
 * Plays audio files through AVAudioPlayer and keeps a reference to the latest player so Stop2 can
 * halt it. Each player gets its own delegate, which disposes the player when playback finishes.
 * The delegate clears the shared reference only if no newer player has replaced it.
 */
using System;
using AVFoundation;
using Foundation;

namespace AppUi
{
    public class SoundPlayer
    {
        private AVFoundation.AVAudioPlayer _Player;

        public SoundPlayer()
        {
        }

        public void Play(string filePath)
        {
            NSUrl sound = NSUrl.FromFilename(filePath);

            // A new player is created for every call, so each sound has its own player and finish
            // handler.
            AVAudioPlayer player = AVFoundation.AVAudioPlayer.FromUrl(sound);

            // Overwrites any earlier reference; AlertSound calls Stop before each Play so the old
            // sound does not keep running untracked.
            _Player = player;

            PlaybackDelegate playbackDelegate = new PlaybackDelegate();

            playbackDelegate.AddFinishedHandler(delegate
            {
                player.Dispose();

                // If Play ran again before this sound finished, _Player already points to the
                // newer player and is left alone.
                if(_Player == player)
                {
                    _Player = null;
                }
            });

            // The delegate is attached before Play so the finish callback is in place for the
            // whole playback.
            player.Delegate = playbackDelegate;

            player.Play();
        }

        public void Stop2()
        {
            try
            {
                // Stop errors are swallowed; with no current player, nothing is called.
                _Player?.Stop();
            }
            catch {}
        }
        
        private class PlaybackDelegate : AVAudioPlayerDelegate
        {
            private Action _FinishedPlaying;
            /// <summary>
            /// Same compare-and-swap retry loop as the handler lists elsewhere, so concurrent adds
            /// are not lost.
            /// </summary>
            public void AddFinishedHandler(Action action)
            {
                Action initialHandler = _FinishedPlaying;

                Action assumedHandler;

                do
                {
                    assumedHandler = initialHandler;
                    Action newHandler = (Action)System.Delegate.Combine(assumedHandler, action);
                    initialHandler = System.Threading.Interlocked.CompareExchange<Action>(ref _FinishedPlaying, newHandler, assumedHandler);
                }
                while (initialHandler != assumedHandler);
            }
            public void RemoveFinishedHandler(Action action)
            {

                Action initialHandler = _FinishedPlaying;

                Action assumedHandler;

                do
                {
                    assumedHandler = initialHandler;
                    Action newHandler = (Action)System.Delegate.Remove(assumedHandler, action);
                    initialHandler = System.Threading.Interlocked.CompareExchange<Action>(ref _FinishedPlaying, newHandler, assumedHandler);
                }
                while (initialHandler != assumedHandler);
            }
            /// <summary>
            /// Runs the handlers added for this player when playback ends; flag is not used.
            /// </summary>
            public override void FinishedPlaying(AVAudioPlayer player, bool flag)
            {
                _FinishedPlaying();
            }
        }
    }
}
