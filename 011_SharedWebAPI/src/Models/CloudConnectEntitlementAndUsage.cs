/*
 * Holds two trace counts, the number in use and the number allowed, as plain get/set properties.
 * Nothing checks the values, so ActiveTraces can exceed EntitledTraces and either count can be
 * negative.
 */
using System.ComponentModel.DataAnnotations;

namespace SharedWebAPI.Models
{
    [System.Reflection.Obfuscation(ApplyToMembers = true)]
    public class CloudConnectEntitlementAndUsage
    {

        private int activeTraces;
        public int ActiveTraces
        {
            get
            {
                return this.activeTraces;
            }
            set
            {
                this.activeTraces = value;
            }
        }

        private int entitledTraces;
        public int EntitledTraces
        {
            get
            {
                return this.entitledTraces;
            }
            set
            {
                this.entitledTraces = value;
            }
        }
    }
}
