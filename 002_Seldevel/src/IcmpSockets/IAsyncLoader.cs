/*
 * Narrows IImageFactory to a typed image; since this method hides rather than overrides the base
 * one, an implementation supplies both the Task<IRenderableImage> and the Task<TImage> form.
 */
using System.Threading.Tasks;
using Annotations;
using ErrorReporting;

namespace IcmpSockets
{
    public interface IAsyncLoader<TImage> : IImageFactory where TImage : IRenderableImage
    {
        new Task<TImage> CreateImageAsync(CollectorSession session);
    }
}
