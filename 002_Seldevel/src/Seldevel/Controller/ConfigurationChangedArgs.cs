/*
 * Holds a collector ID together with a configuration ID and name, all plain strings stored as
 * given. Nothing ties ConfigurationName to ConfigurationID, so a caller must set both to keep them
 * consistent.
 */
using System.Reflection;
using Remoting;

namespace Seldevel.Controller
{
    [ObfuscationAttribute(ApplyToMembers = true)]
    [ConstructClass(ConstructType.PoolObject)]
    public class ConfigurationChangedArgs : IConfigurationChangedArgs
    {
        private string collectorId;

        private string configurationId;

        private string configurationName;

        public string CollectorID
        {
            get
            {
                return collectorId;
            }
            set
            {
                collectorId = value;
            }
        }

        public string ConfigurationID
        {
            get
            {
                return configurationId;
            }
            set
            {
                configurationId = value;
            }
        }

        public string ConfigurationName
        {
            get
            {
                return configurationName;
            }
            set
            {
                configurationName = value;
            }
        }
    }
}
