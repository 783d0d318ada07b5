// Stand-in for the macOS AVFoundation framework: an audio player that plays nothing and reports at once that it finished.
using System;
using Foundation;

namespace AVFoundation
{
    public class AVAudioPlayer : NSObject
    {
        public static AVAudioPlayer FromUrl(NSUrl url) => new AVAudioPlayer();

        public AVAudioPlayerDelegate Delegate { get; set; }

        public bool Play()
        {
            Delegate?.FinishedPlaying(this, true);
            return true;
        }

        public void Stop()
        {
        }
    }

    public class AVAudioPlayerDelegate : NSObject
    {
        public virtual void FinishedPlaying(AVAudioPlayer player, bool flag)
        {
        }
    }
}
