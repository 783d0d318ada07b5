using System;

namespace Seldevel.ExceptionManagement
{
    /// <summary>
    /// The user interface stopped answering: reported with the frozen process's id in its data.
    /// </summary>
    public class UIFrozenException : Exception
    {
    }
}
