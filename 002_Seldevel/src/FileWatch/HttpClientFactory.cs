using System.Net.Http;

namespace FileWatch
{
    /// <summary>
    /// Makes the platform's HTTP clients for a named use.
    /// </summary>
    public interface IHttpClientFactory
    {
        HttpClient CreateHttpClient(string name);
    }

    /// <summary>
    /// Where the program gets its HTTP clients: from the factory the host program set, else plain ones.
    /// </summary>
    public static class HttpClientFactory
    {
        static IHttpClientFactory platformFactory;

        public static void SetPlatformFactory(IHttpClientFactory factory)
        {
            platformFactory = factory;
        }

        public static HttpClient CreateHttpClient(string name)
        {
            return platformFactory?.CreateHttpClient(name) ?? new HttpClient();
        }
    }
}
