using System;
using System.Threading.Tasks;

namespace SelfHostedWebAPI
{
    /// <summary>
    /// Runs a task without waiting for it; its exception goes to the handler.
    /// </summary>
    public static class FireAndForget
    {
        public static async void Run(Task task, Action<Exception> exHandler)
        {
            try
            {
                await task;
            }
            catch (Exception ex)
            {
                exHandler(ex);
            }
        }
    }
}
