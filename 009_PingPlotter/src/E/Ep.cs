using System;
using Events;
using FileWatch;
using Newtonsoft.Json.Linq;
using Seldevel.Model;

namespace E
{
	/// <summary>
	/// A custom column of a package: its name, caption and width from the package's column file, and its script, whose
	/// function "getValue" gives a row's text from the row.
	/// </summary>
	public class Ep : ColumnDef
	{
		private readonly ScriptEngine2 engine = new ScriptEngine2(null, new Type[0], false);

		public Ep(JObject bundle) : base(bundle.Value<string>("name"), bundle.Value<string>("caption") ?? bundle.Value<string>("name"), bundle.Value<float?>("width") ?? 100, ColumnAlignment.Left, null)
		{
			engine.Run(bundle.Value<string>("script"), Name);
		}

		public override string GetDisplayText(RouteHostEntry row)
		{
			if (row == null)
				return string.Empty;
			lock (engine)
				return engine.Execute("getValue", new object[] { row })?.ToString() ?? string.Empty;
		}
	}
}
