/*
 * Serves pages: GetPage and DoAction both turn an IScreenRequest into an IScreenResponse, and
 * named resources come back as bytes or as a string.
 */
using System.Reflection;

namespace ScreenService
{
    [Obfuscation(ApplyToMembers = true)]
    public interface IScreenService
    {
        IScreenResponse GetPage(IScreenRequest request);

        IScreenResponse DoAction(IScreenRequest request);

        byte[] GetBinaryResource(string resourceName);

        string GetStringResource(string resourceName);
    }
}
