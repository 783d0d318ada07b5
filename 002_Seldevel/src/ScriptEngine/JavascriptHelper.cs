/*
 * Instance wrapper whose two methods forward TimeSpan display formatting and string parsing
 * unchanged to the static TimeSpanParser.
 */
using System;
using System.Reflection;

using Seldevel.Utils;

namespace ScriptEngine
{
  [Obfuscation(ApplyToMembers = true)]
  public class JavascriptHelper
  {
    public string TimeSpanToDisplay(TimeSpan timeSpan)
    {
      return TimeSpanParser.TimeSpanToDisplay(timeSpan);
    }

    public TimeSpan TimeSpanFromString(string timeString)
    {
      return TimeSpanParser.TimeSpanFromString(timeString);
    }
  }
}
