using System;

namespace Seldevel.ExceptionManagement
{
    /// <summary>
    /// The app's main thread stopped answering.
    /// </summary>
    public class UIFrozenException : Exception
    {
        public UIFrozenException() : base("The application stopped responding.")
        {
        }
    }
}
