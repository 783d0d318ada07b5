/*
 * Runs a resolver delegate on a thread-pool task and lets callers attach success, failure and
 * finally callbacks that fire once the resolver calls Resolve or Reject. Callbacks added before
 * that are queued, and callbacks added after it run at once against the stored value or exception.
 * Resolve feeds each success callback the last non-null value returned, and switches to Reject if
 * a callback throws. Both paths then run the finally action and clear the queues.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace Seldevel.Utils {
	public class Promise {
		/// <summary>
		/// Promise内部状态
		/// </summary>
		enum PromiseStatus {
			Pending,//初始化
			Resolved,//已成功
			Rejected,//已失败
		}

		/// <summary>
		/// 成功的回调队列
		/// </summary>
		private Queue<Func<System.Object, System.Object>> queueResolveCallbacks = new Queue<Func<System.Object, System.Object>>();

		/// <summary>
		/// 失败回调列队
		/// </summary>
		private Queue<Action<Exception>> queueRejectCallbacks = new Queue<Action<Exception>>();

		/// <summary>
		/// 结束回调
		/// </summary>
		private Action finallyAction;

		/// <summary>
		/// 任务是否成功执行，是否执行成功回调
		/// </summary>
		private PromiseStatus Status;

		/// <summary>
		/// 成功回调值
		/// </summary>
		private object ResolvedValue;

		/// <summary>
		/// 失败回调的异常
		/// </summary>
		private Exception RejectedException;

		/// <summary>
		/// 成功回调的锁
		/// </summary>
		private object resolveLock = new object();

		/// <summary>
		/// 失败回调的锁
		/// </summary>
		private object rejectLock = new object();

		private readonly TaskCompletionSource<object> _taskCompletionSource = new TaskCompletionSource<object>();

		private readonly Task _task;

		public Promise(Action<Action<System.Object>, Action<Exception>> resolver) {
			// The resolver and any callbacks it triggers run on a pool thread, and an exception
			// thrown by the resolver becomes a rejection.
			_task = Task.Run(() => {
				try {
					resolver(Resolve, Reject);
				} catch (Exception exception) {
					Reject(exception);
				}
			});
		}

		/// <summary>
		/// Promise成功的回调
		/// </summary>
		/// <param name="onResolved"></param>
		public Promise then(Func<System.Object, Object> onResolved) {
			//多线程可能调用同一个任务的then，所以需要锁住队列
			lock (resolveLock) {
				if (Status == PromiseStatus.Resolved) {
					//当Promise任务已经执行成功，将调用onResolved
					try {
						// Gets the first resolved value, not values returned by earlier queued
						// callbacks, and its own return value is dropped.
						onResolved(ResolvedValue);
					} catch (Exception exception) {
						Reject(exception);
					}
				} else {
					queueResolveCallbacks.Enqueue(onResolved);
				}
			}

			return this;
		}

		/// <summary>
		/// Promise失败回调
		/// </summary>
		/// <param name="onRejected"></param>
		public Promise @catch(Action<Exception> onRejected) {
			//调用了catch()方法，将回调函数加入失败队列；多线程条件下可能调用同一Promise的catch()，所以这里加锁
			lock (rejectLock) {
				if (Status == PromiseStatus.Rejected) {
					// Unlike then, an exception thrown by this handler is not caught here.
					onRejected(RejectedException);
				} else {
					queueRejectCallbacks.Enqueue(onRejected);
				}
			}

			return this;
		}

		/// <summary>
		/// then操作队列执行完毕后最后执行finallyAction
		/// </summary>
		/// <param name="onFinally"></param>
		public void @finally(Action onFinally) {
			// Only one finally action is kept, so a later call replaces the earlier one.
			this.finallyAction = onFinally;
		}

		/// <summary>
		/// 标记promise为成功
		/// </summary>
		/// <param name="value">结果值，会传给then()方法中的onResolved方法</param>
		public void Resolve(System.Object value) {
			//记录任务执行结果，当promise任务执行状态改变后调用then，不必再次执行任务
			ResolvedValue = value;
			Status = PromiseStatus.Resolved;
			// SetResult throws if the task already completed, so a second Resolve fails here
			// before any callbacks run.
			_taskCompletionSource.SetResult(value);
			//当then()的添加比promise任务状态变化先执行时，promise任务状态结束后将之前的then回调执行
			lock (resolveLock) {
				while (queueResolveCallbacks.Count > 0) {
					var cb = queueResolveCallbacks.Dequeue();
					object r;
					try {
						r = cb.Invoke(value);
					} catch (Exception exception) {
						// The remaining success callbacks are skipped. Reject runs the finally
						// action and clears it, so the check below finds it null.
						Reject(exception);
						break;
					}
					// For example, if the first callback returns 5 and the second returns null,
					// the third still receives 5.
					if (r != null) {
						//如果回调返回值，赋值给value留给下次回调使用
						value = r;
					}
				}
			}

			if (finallyAction != null) {
				finallyAction();
			}

			//操作完成后清空所有队列
			ClearQueues();
		}

		public void Reject(Exception ex) {
			//记录异常结果，当promise任务执行状态改变后调用catch，不必再次执行任务
			Status = PromiseStatus.Rejected;
			RejectedException = ex;
			// Leaves the task unchanged if SetResult already ran, as when a success callback
			// throws.
			_taskCompletionSource.TrySetException(ex);

			//由于可能出现异常，而then操作的是之前返回的Promise，所以多个promise的异常尽量统一到当前一个promise中
			lock (rejectLock) {
				while (queueRejectCallbacks.Count > 0) {
					var cb = queueRejectCallbacks.Dequeue();
					try {
						// A throwing handler ends the loop, and the exception leaves Reject before
						// the finally action and the clearing run.
						cb(ex);
					} catch (Exception exception) {
						//异常向后传递给最后catch捕获一下，传递异常类型AggregateException
						throw new AggregateException(exception.Message, exception, ex);
					}
				}
			}

			if (finallyAction != null) {
				finallyAction();
			}

			//操作完成后清空所有队列
			ClearQueues();
		}

		public Task<object> GetTask() {
			return _taskCompletionSource.Task;
		}

		private void ClearQueues() {
			queueResolveCallbacks.Clear();
			queueRejectCallbacks.Clear();
			finallyAction = null;
		}
	}
}
