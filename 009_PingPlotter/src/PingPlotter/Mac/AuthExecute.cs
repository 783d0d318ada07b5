using System;
using System.Linq;
using System.Reflection;
using Mono.Unix.Native;
using Security;
using static App.Platform.StringTable;

namespace PingPlotter.Mac
{
    [Obfuscation(ApplyToMembers = true)]
    public class AuthExecuteStatusException : Exception
    {
        public AuthorizationStatus Status { get; private set; }

        public AuthExecuteStatusException(AuthorizationStatus status, string command) : base(String.Format(GetString380(),
            status,
            command))
        {
            Status = status;
        }
    }

    [Obfuscation(ApplyToMembers = true)]
    public class AuthExecuteBadReturnCodeException : Exception
    {
        public int ReturnCode { get; private set; }

        public AuthExecuteBadReturnCodeException(int returnCode, string command) : base(String.Format(GetString381(),
            returnCode,
            command))
        {
            ReturnCode = returnCode;
        }
    }
}

namespace AppUi
{
    internal static class AuthorizationExtensions
    {
        /// <summary>
        /// Runs the given executable with args with elevated privileges.
        /// If it fails you will get:
        ///  * AuthExecuteStatusException if the status returned is not errAuthorizationSuccess
        ///  * AuthExecuteBadReturnCodeException if the return code of the executable is non-zero
        ///  * OperationCanceledException if the user cancels the auth dialog
        /// On success it returns the status code from the executable.
        /// </summary>
        /// <param name="commandLine">The command.</param>
        /// <param name="waitFor">if set to <c>true</c> [wait for].</param>
        /// <returns></returns>
        public static int ExecuteCommandLine(this Authorization authorization, string commandLine, bool waitFor = true)
        {
            // Splits on single spaces only, so an argument containing a space cannot be passed,
            // and repeated spaces produce empty arguments.
            var split = commandLine.Split(' ');
            var command = split[0];
            var args = split.Skip(1).ToArray();
            return ExecuteAndWait(authorization, command, args, waitFor);
        }

        /// <summary>
        /// Always waits, so a failing exit status throws.
        /// </summary>
        public static int ExecuteWithArguments(this Authorization authorization, string command, params string[] args)
        {
            return ExecuteAndWait(authorization, command, args, true);
        }

        public static int ExecuteAndWait(this Authorization authorization, string command, string[] args, bool waitFor = true)
        {
            var status = (AuthorizationStatus)authorization.ExecuteWithPrivileges(command, AuthorizationFlags.Defaults, args);
            // Checked before the general failure test so a dismissed auth dialog surfaces as
            // OperationCanceledException rather than a status exception.
            if (status == AuthorizationStatus.Canceled)
                throw new OperationCanceledException();
            
            if (status != AuthorizationStatus.Success)
                throw new PingPlotter.Mac.AuthExecuteStatusException(status, string.Join(Space(), new[] {command}.Concat(args)));

            int i;
            // Blocks until a child process exits and reaps it, even when waitFor is false; waitFor
            // only decides whether a failure throws.
            var wait_pid = Syscall.wait(out i);
            var result = Syscall.WEXITSTATUS(i);
            // Throws if wait found no child (-1), the tool did not exit normally, or its exit
            // status is non-zero.
            if (waitFor && (wait_pid == -1 || !Syscall.WIFEXITED(i) || Syscall.WEXITSTATUS(i) > 0))
                throw new PingPlotter.Mac.AuthExecuteBadReturnCodeException(result, string.Join(Space(), new[] {command}.Concat(args)));

            return result;
        }
    }
}
