using NGraphics;

namespace SelfHostedWebAPI.Services
{
    [System.Reflection.ObfuscationAttribute(ApplyToMembers = true)]
    public delegate IImageCanvas CanvasCreationDelegate(Size size);
}
