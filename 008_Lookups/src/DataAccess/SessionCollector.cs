using System;

namespace DataAccess
{
	public class SessionCollector : ISessionCollector
	{
		private readonly Action<Exception> errorHandler;
		private readonly SessionStore store;
		private readonly Connections connections;

		public SessionCollector(Action<Exception> errorHandler, SessionStore store, Connections connections)
		{
			this.errorHandler = errorHandler;
			this.store = store;
			this.connections = connections;
		}
	}
}
