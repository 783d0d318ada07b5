using System.Reflection;
using System.Threading;
using Archive;
using Remoting;

namespace Seldevel.Model
{
	/// <summary>
	/// The progress of a long load or save, which a client follows and may cancel; found again by its loader id.
	/// </summary>
	[Obfuscation(ApplyToMembers = true)]
	public class ProgressInfo : RemotableService, IProgressInfo
	{
		public event ProgressChangedHandler ProgressChanged;

		public CancellationTokenSource CancelTokenSource { get; } = new CancellationTokenSource();

		public string LoaderID
		{
			get { return ContractID; }
		}

		public ProgressInfo(IServerTransport transport = null) : base(transport, nameof(ProgressInfo))
		{
		}

		public void Cancel()
		{
			CancelTokenSource.Cancel();
		}

		public void UpdateProgress(float progressPercent, string statusMessage)
		{
			ProgressChanged?.Invoke(new ProgressChangedEventArgs { ProgressPercent = progressPercent, StatusMessage = statusMessage });
		}
	}

	[Obfuscation(ApplyToMembers = true)]
	[ConstructClass(ConstructType.PoolObject)]
	public class ProgressChangedEventArgs : IProgressChangedEventArgs
	{
		public float ProgressPercent { get; set; }
		public string StatusMessage { get; set; }
	}
}
