using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Jint;
using Jint.Native;

namespace FileWatch
{
    // A JavaScript engine (Jint) for the screen pages, the DOM pages and scripted alert actions: values set from C#,
    // scripts run, the scripts' functions called; .NET access to the assemblies of the types given.
    [Obfuscation(ApplyToMembers = true)]
    public class ScriptEngine2
    {
        // The platform the pages are told of when the client names none.
        public const string DefaultPlatform = "mac";

        // Where the argument pushed before an evaluation is found.
        public const string ArgumentName = "arg";

        private readonly Engine engine;
        private readonly Stack<string> arguments = new Stack<string>();

        public ScriptEngine2(Func<string, string> readScript, IEnumerable<Type> allowedTypes, bool debug)
        {
            engine = new Engine(cfg =>
            {
                cfg.AllowClr(allowedTypes.Select(t => t.GetTypeInfo().Assembly).Distinct().ToArray());
                cfg.DebugMode(debug);
            });
            if (readScript != null)
            {
                engine.SetValue("include", new Action<string>(path => Run(readScript(path), path)));
            }
        }

        // The name the scripts run are known by (in their errors) when Run is given none.
        public string SourceName { get; set; }

        public Engine GetNativeEngine()
        {
            return engine;
        }

        public void SetValue(string name, object value)
        {
            engine.SetValue(name, value);
        }

        // Runs script code (its functions stay defined for Execute).
        public void Run(string script, string source = null)
        {
            engine.Execute(script, source ?? SourceName ?? "script");
        }

        // As the app's pages name them (the page's document): a value, a script added, a script run.
        public void Add(string name, object value) => SetValue(name, value);

        public void Add(string script) => Run(script);

        public void Execute(string script) => Run(script);

        // Calls the script's function of that name, if it has one.
        public object Execute(string function, object[] args)
        {
            JsValue callee = engine.GetValue(function);
            if (!(callee is Jint.Native.Function.Function))
            {
                return null;
            }
            return engine.Invoke(callee, args).ToObject();
        }

        public void PushArgument(string argument)
        {
            arguments.Push(argument);
        }

        // Evaluates the expression with the last argument pushed (if any) as `arg`.
        public object Evaluate(string expression)
        {
            if (arguments.Count > 0)
            {
                engine.SetValue(ArgumentName, arguments.Pop());
            }
            return engine.Evaluate(expression).ToObject();
        }
    }
}
