/*
 * Changes scheduling for the current process and thread through native macOS calls. SetRealtime
 * applies a Mach task policy to the whole task, ResetPriority sets the calling pthread to
 * round-robin with priority 0, and GetPriority reads back the calling thread's policy and
 * priority. When the native call returns nonzero, each method throws an Exception with the error
 * number and its strerror text.
 */
namespace AppUi
{
	using System;
	using System.Runtime.InteropServices;
	using App.Platform;


	public static class ThreadScheduler
	{
		private enum TaskPolicyKind : int
		{
			Invalid = -1,
			None = 0,
			Realtime = 1,
			Standard = 2,
			Background = 3,
			Timeshare = 4,
		}
		[StructLayout(LayoutKind.Sequential)]
		private struct TaskPolicyData
		{
			public TaskPolicyKind Policy;
		}
		/// <summary>
		/// These values are passed straight to the pthread calls as the policy argument, so they
		/// must stay equal to the platform's SCHED_OTHER, SCHED_RR and SCHED_FIFO constants.
		/// </summary>
		public enum SchedulePolicy : int
		{
			Other = 1,
			Fifo = 4,
			RoundRobin = 2,
		}
		/// <summary>
		/// Laid out like the native sched_param: an int priority followed by opaque space the
		/// native code may fill.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		private struct SchedParamData
		{
			public int Priority; // sched_priority
			public int Reserved; // _opaque
		}
		
		[DllImport("/usr/lib/libSystem.dylib", EntryPoint="strerror", SetLastError=true)]
		private static extern IntPtr StrError(int errno);
		private static string ErrorMessage(int errno)
		{
			var errMsgPtr = StrError(errno);
			// strerror returns a pointer to a C string, which is copied here into a managed
			// string.
			return Marshal.PtrToStringAuto(errMsgPtr);
		}
		[DllImport("/System/Library/Frameworks/Foundation.framework/Foundation", EntryPoint="mach_task_self", SetLastError=true)]
		private static extern IntPtr MachTaskSelf();
		[DllImport("/System/Library/Frameworks/Foundation.framework/Foundation", EntryPoint="task_policy_set", SetLastError=true)]
		private static extern int TaskPolicySet(IntPtr task, int flavor, ref TaskPolicyData info, int count);


		public static void SetRealtime()
		{
			var task_self = MachTaskSelf();
			TaskPolicyData tpds = default;
			tpds.Policy = TaskPolicyKind.Realtime;
			
			var r = TaskPolicySet(task_self, 1, ref tpds, 1);
			
			if (r != 0)
			{
				// Reads the error number recorded because the import sets SetLastError.
				var ern = Marshal.GetLastWin32Error();
				throw new Exception(string.Format(StringTable.GetString436(), ern, ErrorMessage(ern)));
			}
		}


		[DllImport("/usr/lib/libSystem.dylib", EntryPoint="pthread_self", SetLastError=true)]
		private static extern IntPtr PthreadSelf();
		[DllImport("/usr/lib/libSystem.dylib", EntryPoint="pthread_setschedparam", SetLastError=true)]
		private static extern int PthreadSetSchedParam(IntPtr thread, SchedulePolicy policy, ref SchedParamData param);
		[DllImport("/usr/lib/libSystem.dylib", EntryPoint="pthread_getschedparam", SetLastError=true)]
		private static extern int PthreadGetSchedParam(IntPtr thread, ref SchedulePolicy policy, ref SchedParamData param);


		public static void ResetPriority()
		{
			var thread_self = PthreadSelf();
			// A default struct passes priority 0 to pthread_setschedparam.
			SchedParamData param = default;

			var r = PthreadSetSchedParam(thread_self, SchedulePolicy.RoundRobin, ref param);
			
			if (r != 0)
			{
				var ern = Marshal.GetLastWin32Error();
				throw new Exception(string.Format(StringTable.GetString436(), ern, ErrorMessage(ern)));
			}
		}
		
		public static void GetPriority(out SchedulePolicy policy, out int priority)
		{
			var thread_self = PthreadSelf();
			SchedParamData param = default;
			SchedulePolicy p = default;

			var r = PthreadGetSchedParam(thread_self, ref p, ref param);
			
			if (r != 0)
			{
				var ern = Marshal.GetLastWin32Error();
				throw new Exception(string.Format(StringTable.GetString436(), ern, ErrorMessage(ern)));
			}
			
			policy = p;
			// Only the priority field is reported; the opaque field is ignored.
			priority = param.Priority;
		}
	}
}
