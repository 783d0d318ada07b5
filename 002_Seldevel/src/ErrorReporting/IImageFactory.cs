/*
 * Creates a renderable image for a CollectorSession, completing asynchronously.
 */
using System.Threading.Tasks;
using Annotations;

namespace ErrorReporting
{
    public interface IImageFactory
    {
        Task<IRenderableImage> CreateImageAsync(CollectorSession session);
    }
}
