using System.Net;

namespace SharedWebAPI.Models
{
    public static class UrlExtensions
    {
        /// <summary>
        /// An id as the web interface put it in a URL, decoded.
        /// </summary>
        public static string DecodeFromUrl(this string text)
        {
            return WebUtility.UrlDecode(text);
        }
    }
}
