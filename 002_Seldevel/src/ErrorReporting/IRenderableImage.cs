/*
 * Extends the NGraphics IImage with an antialiasing switch and loading of image data from a
 * Stream.
 */
using System.IO;
using NGraphics;

namespace ErrorReporting
{
    public interface IRenderableImage : IImage
    {
        void SetAntialias(bool enabled);

        void LoadImage(Stream stream);
    }
}
