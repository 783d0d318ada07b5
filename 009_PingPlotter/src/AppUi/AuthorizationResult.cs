/*
 * Obtains macOS administrator authorization, uses it to launch a program with elevated rights, and
 * returns the launch status together with the authorization object. RequestAuthorization blocks on
 * a user prompt and on waiting for the child, so the async variant runs it on the thread pool;
 * IsRunningAsRoot checks the effective user id.
 */
namespace AppUi
{
	using System;
	using System.Threading.Tasks;
	using global::Security;
	using Mono.Unix.Native;
	using App.Platform;


	public class AuthorizationResult
	{
		private Security.Authorization authorization;
		private AuthorizationStatus status;

		public Security.Authorization Authorization
		{
			get => authorization;
			set => authorization = value;
		}

		public AuthorizationStatus Status
		{
			get => status;
			set => status = value;
		}
	}
	
	public static class PrivilegeHelper
	{
		public static AuthorizationResult RequestAuthorization()
		{
			// InteractionAllowed lets the system show a password prompt, and PreAuthorize with
			// ExtendRights obtains the rights up front.
			var authorization = global::Security.Authorization.Create(Security.AuthorizationFlags.InteractionAllowed | Security.AuthorizationFlags.ExtendRights | Security.AuthorizationFlags.PreAuthorize);
			
			var status = (AuthorizationStatus)authorization.ExecuteWithPrivileges(StringTable.GetString427(), Security.AuthorizationFlags.Defaults, new[] { StringTable.GetString428() });
			
			int childExitCode;
			// Waits for a child process to exit so the launched program is reaped; its exit code
			// is not used.
			Syscall.wait(out childExitCode);
			
			return new AuthorizationResult {Authorization = authorization, Status = status};
		}
		
		public static async Task<AuthorizationResult> RequestAuthorizationAsync()
		{
			return await Task.Run(RequestAuthorization);
		}
		
		public static bool IsRunningAsRoot()
		{
			try
			{
				// An effective uid of 0 means root privileges, even when the real user is someone
				// else.
				return Syscall.geteuid() == 0;
			}
			catch (Exception)
			{
				// geteuid() should not throw any exception.
				// This is just a sanity measure.

				return false;
			}
		}
	}
}
