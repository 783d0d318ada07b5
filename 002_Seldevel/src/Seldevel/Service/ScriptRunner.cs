using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using App.Metrics;
using FileWatch;
using Newtonsoft.Json;

namespace Seldevel.Service
{
    // Runs a screen page: an HTML template whose <% script %> blocks run and whose <%= expression %> blocks write their
    // value where they stand; the arguments are the scripts' variables, `output` what they write to.
    [Obfuscation(ApplyToMembers = true)]
    public class ScriptRunner
    {
        private const string OutputName = "output";

        private readonly OutputBuffer output = new OutputBuffer();

        public ScriptEngine2 Engine { get; }

        public ScriptRunner(bool debugEnabled)
        {
            Engine = new ScriptEngine2(null, new Type[0], debugEnabled);
            Engine.SetValue(OutputName, output);
        }

        public OutputBuffer GetOutput()
        {
            return output;
        }

        public string RunTemplate(string pageName, string template, Dictionary<string, object> args, ResourceLoader loader)
        {
            foreach (KeyValuePair<string, object> arg in args)
            {
                Engine.SetValue(arg.Key, arg.Value);
            }
            Engine.Run(Compile(template ?? string.Empty), pageName);
            return output.ToString();
        }

        private static string Compile(string template)
        {
            StringBuilder script = new StringBuilder();
            int at = 0;
            while (at < template.Length)
            {
                int open = template.IndexOf("<%", at);
                int close = open < 0 ? -1 : template.IndexOf("%>", open + 2);
                if (close < 0)
                {
                    open = close = template.Length;
                }
                script.Append(OutputName).Append(".Write(").Append(JsonConvert.ToString(template.Substring(at, open - at))).Append(");\n");
                if (open < template.Length)
                {
                    string code = template.Substring(open + 2, close - open - 2);
                    script.Append(code.StartsWith("=") ? OutputName + ".Write(" + code.Substring(1) + ");\n" : code + "\n");
                }
                at = Math.Min(close + 2, template.Length);
            }
            return script.ToString();
        }
    }
}
