/*
 * Holds audio alert preferences: an on/off switch, and a float volume and a sound file for each of
 * lost packets and good, warning and critical latency. It also holds a stream URL, a pitch shift
 * sensitivity, an int expected latency and a lost-packet vibrate switch.
 */
using MagHubShared;

namespace Seldevel.Model
{
    public interface IAudioSettings
    {
        bool PlayAudioAlerts{get;set;}
        float VolumeLostPacket { get; set; }
        float VolumeGoodLatency { get; set; }
        float VolumeWarningLatency { get; set; }
        float VolumeCriticalLatency { get; set; }
        string AudioFileGood { get; set; }
        string AudioFileWarning { get; set; }
        string AudioFileCritical { get; set; }
        string AudioFileLostPacket { get; set; }
        string AudioStreamUrl { get; set; }
        float PitchShiftSensitivity { get; set; }
        int ExpectedLatency { get; set; }
        bool VibrateLostPacket { get; set; }
    }
}
