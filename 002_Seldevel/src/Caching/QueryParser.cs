using System.Collections.Specialized;
using System.Web;

namespace Caching
{
    public static class QueryParser
    {
        /// <summary>
        /// The decoded name/value pairs of a URL query ("?a=1&amp;b=2" or "a=1&amp;b=2").
        /// </summary>
        public static NameValueCollection Parse(string query)
        {
            return HttpUtility.ParseQueryString(query ?? string.Empty);
        }
    }
}
