/*
 * Reads the process's command-line arguments into one shared CommandLineOptions object, built on
 * first access to Instance with a case-insensitive fluent parser. Create registers each switch
 * with its default, wraps the value after --targetdir in double quotes, parses, and prints any
 * parse errors without failing.
 */
using System;
using System.Reflection;
using Fclp;
using Foundation;

namespace PingPlotter.Mac
{
    [Obfuscation(ApplyToMembers = true)]
    [Preserve(AllMembers = true)]
    public class CommandLineOptions
    {
        /// <summary>
        /// Lazy runs Create only when Instance is first read, and every later read returns that
        /// same object.
        /// </summary>
        private static Lazy<CommandLineOptions> _instance = new Lazy<CommandLineOptions>(CommandLineOptions.Create);

        public bool ServiceMode { get; set; }
        public bool LocalServiceMode { get; set; }
		public string AppDataPath { get; set; }
        public bool InstallService { get; set; }
		public string InstallTarget { get; set; }
		public string HandleFrozenException { get; set; }

		public static CommandLineOptions Instance
        {
            get
            {
                return _instance.Value;
            }
		}

        private static CommandLineOptions Create()
        {
            var options = new FluentCommandLineParser<CommandLineOptions> 
            {
                IsCaseSensitive = false
            };

			options.Setup(arg => arg.ServiceMode)
			       .As("servicemode")
			       .SetDefault(false);

			options.Setup(arg => arg.LocalServiceMode)
			       .As("localservicemode")
			       .SetDefault(false);

            options.Setup(arg => arg.AppDataPath)
            .As("appdata")
            .SetDefault(null)
            .WithDescription("Base dir path that will contain the tfsmt data and configuration. Default is user profile");

			options.Setup(arg => arg.InstallTarget)
				   .As("targetdir");

			options.Setup(arg => arg.InstallService)
		   .As("installservice")
		   .SetDefault(false);

			options.Setup(arg => arg.HandleFrozenException).As("handlefrozenmap").SetDefault(null);

			string[] args = NSProcessInfo.ProcessInfo.Arguments;

			// The bound i < args.Length - 1 ensures a value follows, so a trailing --targetdir is
			// left untouched. Example: "--targetdir", "/Apps/X" becomes "--targetdir",
			// "\"/Apps/X\"". This match is case-sensitive, unlike the parser.
			for (int i = 0; i < args.Length; ++i)
			{
				if (args[i] == "--targetdir" && i < args.Length - 1)
				{
					args[i + 1] = "\"" + args[i + 1] + "\"";
				}
			}

			 var result = options.Parse(args);

            // Errors are only printed; the object is still returned.
            if (result.HasErrors)
            {
                Console.WriteLine("ERROR WHILE PARSING ARGS: " + result.ErrorText);
            }

            var settings = options.Object;
            return settings;
        }
    }
}
