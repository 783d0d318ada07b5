/*
 * Empty marker interface that packet generator settings classes implement; it adds no members.
 */
using System.Reflection;

namespace Seldevel.PacketGenerator
{
  [
    Obfuscation( ApplyToMembers = true )
  ]
  public interface IPacketGeneratorSettings
  {

  }
}
