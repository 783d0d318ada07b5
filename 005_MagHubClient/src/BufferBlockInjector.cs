using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace MagHubClient
{
	/// <summary>
	/// Lets callers wait for an incoming message while the inbox queue hands its messages on. The queue asks
	/// <see cref="ReleaseAwaitersAndPossiblyHandle"/> about each message: the waiters it matches get it, and it is
	/// taken out of the queue unless all of them only peek.
	/// </summary>
	public class BufferBlockInjector
	{
		private class Awaiter
		{
			public Func<object, bool> Matches;
			public bool PeekOnly;
			public Action<object> Release;
		}

		private readonly List<Awaiter> _awaiters = new List<Awaiter>();

		public Task<TMsgType> WaitForResponse<TMsgType>(Func<TMsgType, bool> expectedMsgPredicate = null, bool peekOnly = false, CancellationToken cancellationToken = default)
		{
			var response = new TaskCompletionSource<TMsgType>(TaskCreationOptions.RunContinuationsAsynchronously);
			var awaiter = new Awaiter
			{
				Matches = msg => msg is TMsgType m && (expectedMsgPredicate == null || expectedMsgPredicate(m)),
				PeekOnly = peekOnly,
				Release = msg => response.TrySetResult((TMsgType)msg)
			};
			lock (_awaiters)
				_awaiters.Add(awaiter);

			cancellationToken.Register(() =>
			{
				lock (_awaiters)
					_awaiters.Remove(awaiter);
				response.TrySetCanceled(cancellationToken);
			});
			return response.Task;
		}

		public bool ReleaseAwaitersAndPossiblyHandle(object msg)
		{
			Awaiter[] matched;
			lock (_awaiters)
			{
				matched = _awaiters.Where(a => a.Matches(msg)).ToArray();
				foreach (var awaiter in matched)
					_awaiters.Remove(awaiter);
			}

			foreach (var awaiter in matched)
				awaiter.Release(msg);
			return matched.Any(a => !a.PeekOnly);
		}
	}
}
