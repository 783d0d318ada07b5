using System;
using System.ComponentModel.DataAnnotations;
using System.Reflection;

namespace FileWatch
{
    public static class c
    {
        /// <summary>
        /// An enum value's name from its [Display] attribute, else its own name.
        /// </summary>
        public static string a(Enum value)
        {
            var field = value.GetType().GetField(value.ToString());
            return field?.GetCustomAttribute<DisplayAttribute>()?.Name ?? value.ToString();
        }
    }
}
