namespace AppUi
{
	using System.Runtime.InteropServices;
	using Foundation;
	using App.Platform;


	public static class AppRelauncher
	{
		[DllImport("/usr/lib/libc.dylib", EntryPoint = "exit")]
		extern static void Exit(int exit_code);
		
		/// <summary>
		/// Starts the new instance before calling libc exit, because this process can launch
		/// nothing once it has exited.
		/// </summary>
		public static void Relaunch()
		{
			var info = new NSTask {
				LaunchPath = StringTable.GetString433(),
				Arguments = new[] {
					StringTable.GetString434(),
					StringTable.GetString435() + NSBundle.MainBundle.BundlePath + StringTable.cY()
				},
			};
			
			info.Launch();
			
			Exit(0);
		}
		public static void Terminate()
		{
			// Before the app closes, forcefully exit just to make sure some hang in cleanup
			// will not leave the process hanging.
			Exit(0);
		}
	}
}
