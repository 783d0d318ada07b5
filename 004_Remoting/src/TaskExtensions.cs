using System.Threading.Tasks;

namespace Utils
{
    public static class TaskExtensions
    {
        /// <summary>
        /// The result of a finished Task&lt;T&gt; held as a plain Task.
        /// </summary>
        public static object GetResult(this Task task)
        {
            return task.GetType().GetProperty(nameof(Task<object>.Result))?.GetValue(task);
        }
    }
}
