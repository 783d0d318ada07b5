using System;
using System.Collections.Generic;
using System.Linq;
using ErrorReporting;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Remoting;

namespace Seldevel.Model
{
	/// <summary>
	/// The statistics of one host over a time range, by statistic definition.
	/// </summary>
	[System.Reflection.Obfuscation(ApplyToMembers = true)]
	[ConstructClass(ConstructType.PoolObject)]
	public class StatsHolder : IRouteHostStat
	{
		private Dictionary<int, object> values = new Dictionary<int, object>();

		public int HostID { get; set; }
		public DateTime RangeStart { get; set; }
		public DateTime RangeEnd { get; set; }
		public StatDefinitionList StatDefs { get; set; }

		// The values as JSON; read back, each is converted to the type it is asked for (GetValue).
		public string SerializedValues
		{
			get => JsonConvert.SerializeObject(values);
			set => values = JsonConvert.DeserializeObject<Dictionary<int, JToken>>(value).ToDictionary(entry => entry.Key, entry => (object)entry.Value);
		}

		public T GetValue<T>(ColumnToken<T> columnType, T defaultValue = default(T))
		{
			return columnType == null ? defaultValue : GetValue(columnType.Definition, defaultValue);
		}

		public T GetValue<T>(IHostStatDef columnType, T defaultValue = default(T))
		{
			if (columnType != null && values.TryGetValue(columnType.StatDefID, out object value) && (value is T || value is JToken))
				return value is JToken token ? token.ToObject<T>() : (T)value;
			return defaultValue;
		}

		public void SetValue<T>(ColumnToken<T> columnType, T value)
		{
			if (columnType != null)
				SetValue(columnType.Definition, value);
		}

		public void SetValue(IHostStatDef columnType, object value)
		{
			values[columnType.StatDefID] = value;
		}

		public void ClearStats()
		{
			values.Clear();
		}

		public StatsHolder Clone()
		{
			StatsHolder clone = (StatsHolder)MemberwiseClone();
			clone.values = new Dictionary<int, object>(values);
			return clone;
		}
	}
}
