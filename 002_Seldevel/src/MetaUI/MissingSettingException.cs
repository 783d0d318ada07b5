/*
 * Exception with the three usual constructors: no arguments, a message, or a message plus an inner
 * exception passed to the base.
 */
using System;
using System.Reflection;

namespace MetaUI
{
  [Obfuscation(ApplyToMembers = true)]
  public class MissingSettingException : Exception
  {
    public MissingSettingException()
    {
    }
    public MissingSettingException(string message)
      : base(message)
    {
    }
    public MissingSettingException(string message, Exception inner)
      : base(message, inner)
    {
    }
  }
}
