using System.IO;

namespace Ui
{
	public enum ResultKind
	{
		Pending = 0,
		Cancelled = 1,
		Failed = 2,
		Succeeded = 3,
		Closed = 4
	}

	public interface IContentStore
	{
		byte[] ReadBytes(string path);
		string ReadString(string content);
		Stream OpenRead(string content);
	}

	public delegate void ContextHandler<T>(T sender) where T : IControlHost;

	public interface IControlHost
	{
		event ContextHandler<IControlHost> Activated;

		event ContextHandler<IControlHost> Closed;

		AppKit.NSControl Control { get; }
	}
}
