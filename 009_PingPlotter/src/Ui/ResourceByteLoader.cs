using System.IO;

namespace Ui
{
    public class ResourceByteLoader : B.ResourceHandlerBase
    {
        public ResourceByteLoader() : base()
        {
        }

        public static readonly string ResourceBasePath = Path.Combine(Foundation.NSBundle.MainBundle.ResourceUrl.Path, App.Platform.StringTable.cE ());

        public override byte[] LoadBytes(string path)
        {
            B.ResourceRequest request = new B.ResourceRequest();
            request.dV = path;
            request.dW = false;
            A(request);
            
            B.ResourceResult result = new B.ResourceResult();
            result.dU = path;
            result.du = request.dW ? request.dv : ScreenResources.Resources.GetBytes(TrimLeadingSeparators(path), true);
            A(result);

            return result.du;
        }

        private string TrimLeadingSeparators(string path)
        {
            path = path.TrimStart(new char[] { '\\', '/' });
            return path;
        }
    }
}
