/*
 * Declares the states a dialog result can take, an interface for reading stored content as bytes,
 * text or a stream, and a host exposing an AppKit control with activated and closed handlers.
 */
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
		void AddActivatedHandler(ContextHandler<IControlHost> handler);
		void RemoveActivatedHandler(ContextHandler<IControlHost> handler);

		void AddClosedHandler(ContextHandler<IControlHost> handler);
		void RemoveClosedHandler(ContextHandler<IControlHost> handler);

		AppKit.NSControl GetControl();
	}
}
