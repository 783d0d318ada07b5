using System.Reflection;
using System.Threading.Tasks;
using Remoting;

namespace ScreenService {
    /// <summary>
    /// Client side proxy for the ScreenServer. This class should not have any real logic in it,
    /// it simply routes requests that are forwarded through the remote-proxy system
    /// </summary>
	[ObfuscationAttribute(ApplyToMembers = true)]
    public class RemoteScreenService : Remotable, IScreenService {
        /// <summary>
        /// The contract ID and transport go to Remotable, which carries every call below.
        /// </summary>
        public RemoteScreenService(string contractID, IClientTransport transport) :
            base(contractID, transport) { }

        public async Task<IScreenResponse> GetPageAsync(IScreenRequest request) {
            // The lambda only names the member. The async variant reuses the GetPage name, so the
            // server runs the same GetPage for both.
            return await this.DoRemoteFunctionAsync<IScreenResponse>(this.GetMemberName(o => o.GetPage(request)), request);
        }

        public IScreenResponse GetPage(IScreenRequest request) {
            return this.DoRemoteFunction<IScreenResponse>(this.GetMemberName(o => o.GetPage(request)), request);
        }

        /// <summary>
        /// DoAction is sent under its own name; on ScreenServer it renders the page just as GetPage
        /// does.
        /// </summary>
        public IScreenResponse DoAction(IScreenRequest request) {
            return this.DoRemoteFunction<IScreenResponse>(this.GetMemberName(o => o.DoAction(request)), request);
        }

        public byte[] GetBinaryResource(string resourceName) {
            return this.DoRemoteFunction<byte[]>(this.GetMemberName(o => o.GetBinaryResource(resourceName)), resourceName);
        }

        public string GetStringResource(string resourceName) {
            return this.DoRemoteFunction<string>(this.GetMemberName(o => o.GetStringResource(resourceName)), resourceName);
        }
    };
}
