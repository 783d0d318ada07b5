/*
 * Downloads license bytes for a key and an ILicense asynchronously; timeout is -1 when the caller
 * leaves it out.
 */
using System.Threading.Tasks;
using Seldevel.Licensing;

namespace ErrorReporting
{
    public interface ILicenseDownloader
    {
        Task<byte[]> DownloadLicenseAsync(string key, ILicense license, int timeout = -1);
    }
}
