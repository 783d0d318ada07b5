/*
 * Bundles a message text with a RunState type and an array of string arguments, each stored as
 * given with no checks.
 */
using System.Reflection;
using Caching;
using Remoting;

namespace Seldevel.Controller
{
    [ObfuscationAttribute(ApplyToMembers = true)]
    [ConstructClass(ConstructType.PoolObject)]
    public class CloudConnectMessageArgs : ICloudConnectMessageArgs
    {
        private string message;

        private RunState type;

        private string[] args;

        public string Message
        {
            get
            {
                return message;
            }
            set
            {
                message = value;
            }
        }

        public RunState Type
        {
            get
            {
                return type;
            }
            set
            {
                type = value;
            }
        }

        public string[] Args
        {
            get
            {
                // Returns the stored array itself, so changes a caller makes to its elements are
                // seen by every other holder.
                return args;
            }
            set
            {
                args = value;
            }
        }
    }
}
