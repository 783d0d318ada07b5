/*
 * Alert action whose behaviour comes from script run by a ScriptEngine2, which the constructor
 * creates with System.Diagnostics.Process in its type list. Start, stop, perform and test each
 * bind the same host values before running the matching script entry with its arguments. These
 * values are the name, collector, host, alert, ping server, alert system, a template-rendering
 * function and the action itself. Start, stop and perform pass any exception to
 * TriggerContextException. The test call lets exceptions propagate and returns the script's result
 * as a string.
 */
using System;
using System.Diagnostics;
using System.Dynamic;
using System.Reflection;
using aka;
using Annotations;
using FileWatch;
using MetaUI;
using Seldevel.Model;
using Seldevel.Settings;

namespace Seldevel.Alerts.Actions
{
	[Obfuscation(ApplyToMembers = true)]
	public class ScriptedAlertAction: AlertAction
	{
		[Setting]
		public ExpandoObject Settings
		{
			get
			{
				return settings;
			}
			set
			{
				settings = value;
			}
		}

		/// <summary>
		/// Only the constructor sets this, through the private setter.
		/// </summary>
		[MetaSettingIgnore]
		public ScriptEngine2 Engine
		{
			get
			{
				return engine;
			}
			private set
			{
				engine = value;
			}
		}

		public override string TypeID
		{
			get
			{
				return Messages2.ScriptedAlertAction();
			}
		}

		public override string TypeName
		{
			get
			{
				return Messages2.ScriptedAlertActionName();
			}
		}

		public ScriptedAlertAction()
		{
			Engine = new ScriptEngine2(null, new Type[1] { typeof(Process) }, false);
		}

		public override void PerformAction(AlertRepeatMode state, bool didChange, ITraceEventArgs traceEventArgs)
		{
			try
			{
				// Values are bound again on every call, so the script sees the current name,
				// collector, host and alert.
				Engine.SetValue(Messages2.Name(), Name);
				Engine.SetValue(Messages2.Collector(), Collector);
				Engine.SetValue(Messages2.Host(), Host);
				Engine.SetValue(Messages2.Alert(), Alert);
				Engine.SetValue(Messages2.PingServer(), PingServer);
				Engine.SetValue(Messages2.AlertSystem(), AlertSystem);
				// Renders a template with the other three arguments fixed at null, null and false.
				Engine.SetValue(Messages2.RenderTemplate(), new Func<string, string>((template) => RenderTemplate(template, null, null, false)));
				Engine.SetValue(Messages2.Action(), this);
				// The script receives the repeat mode, whether the state changed, and the trace
				// event arguments.
				Engine.Execute(Messages2.OnPerformAction(), new object[]
				{
					state,
					didChange,
					traceEventArgs
				});
			}
			catch (Exception ex)
			{
				TriggerContextException(ex);
			}
		}

		public override string PerformTestAlert()
		{
			string result;

			Engine.SetValue(Messages2.Name(), Name);
			Engine.SetValue(Messages2.Collector(), Collector);
			Engine.SetValue(Messages2.Host(), Host);
			Engine.SetValue(Messages2.Alert(), Alert);
			Engine.SetValue(Messages2.PingServer(), PingServer);
			Engine.SetValue(Messages2.AlertSystem(), AlertSystem);
			Engine.SetValue(Messages2.RenderTemplate(), new Func<string, string>((template) => RenderTemplate(template, null, null, false)));
			Engine.SetValue(Messages2.Action(), this);
			// This entry point has no try/catch, unlike the others, so script errors reach the
			// caller.
			result = Engine.Execute(Messages2.OnTestAction(), new object[]
			{
				Alert,
				Collector,
				Host
			}).ToString();
			return result;
		}

		protected override void PerformStart()
		{
			try
			{
				Engine.SetValue(Messages2.Name(), Name);
				Engine.SetValue(Messages2.Collector(), Collector);
				Engine.SetValue(Messages2.Host(), Host);
				Engine.SetValue(Messages2.Alert(), Alert);
				Engine.SetValue(Messages2.PingServer(), PingServer);
				Engine.SetValue(Messages2.AlertSystem(), AlertSystem);
				Engine.SetValue(Messages2.RenderTemplate(), new Func<string, string>((template) => RenderTemplate(template, null, null, false)));
				Engine.SetValue(Messages2.Action(), this);
				// The start and stop scripts get no arguments.
				Engine.Execute(Messages2.OnStart(), new object[]
				{
				});
			}
			catch (Exception ex)
			{
				TriggerContextException(ex);
			}
		}

		protected override void PerformStop()
		{
			try
			{
				Engine.SetValue(Messages2.Name(), Name);
				Engine.SetValue(Messages2.Collector(), Collector);
				Engine.SetValue(Messages2.Host(), Host);
				Engine.SetValue(Messages2.Alert(), Alert);
				Engine.SetValue(Messages2.PingServer(), PingServer);
				Engine.SetValue(Messages2.AlertSystem(), AlertSystem);
				Engine.SetValue(Messages2.RenderTemplate(), new Func<string, string>((template) => RenderTemplate(template, null, null, false)));
				Engine.SetValue(Messages2.Action(), this);
				Engine.Execute(Messages2.OnStop(), new object[]
				{
				});
			}
			catch (Exception ex)
			{
				TriggerContextException(ex);
			}
		}

		private ExpandoObject settings;

		private ScriptEngine2 engine;
	}
}
