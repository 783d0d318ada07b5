using System;

namespace DataAccess
{
	public class SessionHasNotBeenPersistedException : Exception
	{
		public SessionHasNotBeenPersistedException(string message) : base(message)
		{
		}
	}
}
