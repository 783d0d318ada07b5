/*
 * Carries two independent flags, MagnetoEnabled and SentinelEnabled, both false until set; each
 * property only reads and writes its own field.
 */
using System.Reflection;
using Remoting;

namespace Seldevel.Controller
{
    [ObfuscationAttribute(ApplyToMembers = true)]
    [ConstructClass(ConstructType.PoolObject)]
    public class CloudConnectConfigChangedArgs : ICloudConnectConfigChangedArgs
    {
        private bool magnetoEnabled;

        private bool sentinelEnabled;

        public bool MagnetoEnabled
        {
            get
            {
                return magnetoEnabled;
            }
            set
            {
                magnetoEnabled = value;
            }
        }

        public bool SentinelEnabled
        {
            get
            {
                return sentinelEnabled;
            }
            set
            {
                sentinelEnabled = value;
            }
        }
    }
}
