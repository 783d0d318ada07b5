/*
 * Carries display thresholds for latency views: a scale, warning and critical latency levels, a
 * packet-loss percentage and whether packet loss is graphed. It is either created empty and filled
 * through its setters, or built from a DisplaySettings, whose members map to shorter names here.
 */
using System.ComponentModel.DataAnnotations;
using Seldevel.Settings;

namespace SharedWebAPI.Models
{
    [System.Reflection.Obfuscation(ApplyToMembers = true)]
    public class DisplaySettingsDTO
    {
        private int scale;
        public int Scale
        {
            get
            {
                return this.scale;
            }
            set
            {
                this.scale = value;
            }
        }

        private int warn;
        public int Warn
        {
            get
            {
                return this.warn;
            }
            set
            {
                this.warn = value;
            }
        }

        private int bad;
        public int Bad
        {
            get
            {
                return this.bad;
            }
            set
            {
                this.bad = value;
            }
        }

        private float packetLossPc;
        public float PacketLossPc
        {
            get
            {
                return this.packetLossPc;
            }
            set
            {
                this.packetLossPc = value;
            }
        }

        private bool graphPacketLoss;
        public bool GraphPacketLoss
        {
            get
            {
                return this.graphPacketLoss;
            }
            set
            {
                this.graphPacketLoss = value;
            }
        }

        public DisplaySettingsDTO()
        {

        }

        /// <summary>
        /// Maps ScaleSampleTimesMS to Scale, LatencyLevelWarn to Warn, LatencyLevelCritical to Bad,
        /// LostPacketPc to PacketLossPc and GraphPacketLoss across unchanged. displaySettings must
        /// not be null. Nothing checks that Warn is below Bad.
        /// </summary>
        public DisplaySettingsDTO(DisplaySettings displaySettings)
        {
            this.Scale = displaySettings.ScaleSampleTimesMS;
            this.Warn = displaySettings.LatencyLevelWarn;
            this.Bad = displaySettings.LatencyLevelCritical;
            this.PacketLossPc = displaySettings.LostPacketPc;
            this.GraphPacketLoss = displaySettings.GraphPacketLoss;
        }
    }
}
