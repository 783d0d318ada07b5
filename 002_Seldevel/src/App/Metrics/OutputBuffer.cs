using System;
using System.Globalization;
using System.Reflection;
using System.Text;

namespace App.Metrics
{
    // What a screen page's scripts write: the page's HTML.
    [Obfuscation(ApplyToMembers = true)]
    public class OutputBuffer
    {
        private readonly StringBuilder text = new StringBuilder();

        public void Write(object value)
        {
            text.Append(Convert.ToString(value, CultureInfo.InvariantCulture));
        }

        public override string ToString()
        {
            return text.ToString();
        }
    }
}
