using System;

namespace Seldevel.ExceptionManagement
{
    /// <summary>
    /// Stands for no exception in the bundle of a support ticket the user writes (feedback): the bundle carries the system
    /// report alone, and the ticket dialog shows no exception tab for it.
    /// </summary>
    public class EmptySupportException : Exception
    {
        public EmptySupportException() : base("Support request")
        {
        }
    }
}
