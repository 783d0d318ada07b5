using System;
using System.Globalization;
using Events;

namespace Seldevel.Model
{
	/// <summary>
	/// Measures the drawn width of a column's text (the grid's text cells).
	/// </summary>
	public interface ITextMeasurer
	{
		float MeasureWidth(ColumnDef def, string text);
	}

	/// <summary>
	/// A column of the trace grid or of a summary: the statistic or field it shows (its name), its header texts, width and
	/// alignment, and the text a row (one hop, or one target of a summary) shows in it.
	/// </summary>
	[System.Reflection.Obfuscation(ApplyToMembers = true)]
	public class ColumnDef
	{
		private readonly Func<RouteHostEntry, string> text;

		public string Name { get; set; }
		public string Caption { get; set; }
		public string MenuCaption { get; set; }
		public string Hint { get; set; }
		public string Type { get; set; }
		public float Width { get; set; }
		public float SizeAbility { get; set; }
		public bool Visible { get; set; } = true;
		public bool CanChangeVisible { get; set; } = true;
		public ColumnAlignment Align { get; set; }
		public GridType GridType { get; set; } = GridType.SingleTarget | GridType.Summary;
		public ITextMeasurer TextMeasurer { get; set; }

		public ColumnDef(string name, string menuCaption, float width, ColumnAlignment align, Func<RouteHostEntry, string> text)
		{
			Name = name;
			Caption = name;
			MenuCaption = menuCaption;
			Hint = menuCaption;
			Type = align == ColumnAlignment.Right ? "number" : "text";
			Width = width;
			Align = align;
			this.text = text;
		}

		public virtual string GetDisplayText(RouteHostEntry row)
		{
			return row == null ? string.Empty : text(row);
		}

		public ColumnDef Clone()
		{
			return (ColumnDef)MemberwiseClone();
		}

		/// <summary>
		/// A latency in whole milliseconds; "-" when there is none.
		/// </summary>
		public static string FormatLatency(float latency)
		{
			return float.IsNaN(latency) ? aka.Messages2.aJ() : Math.Round(latency).ToString(CultureInfo.CurrentCulture);
		}
	}

	/// <summary>
	/// The latency graph of each row, drawn rather than written.
	/// </summary>
	public class GraphColumnDef : ColumnDef
	{
		public GraphColumnDef(string name, string menuCaption, float width) : base(name, menuCaption, width, ColumnAlignment.Left, row => string.Empty)
		{
			Type = "graph";
			SizeAbility = 1f;
			CanChangeVisible = false;
		}
	}

	/// <summary>
	/// The hop number, on a pill coloured by the hop's latency.
	/// </summary>
	public class IdColumnDef : ColumnDef
	{
		public IdColumnDef(string name, string menuCaption, float width, Func<RouteHostEntry, string> text) : base(name, menuCaption, width, ColumnAlignment.Center, text)
		{
			CanChangeVisible = false;
		}
	}

	/// <summary>
	/// The row's IP address; its cell follows the target's address as it is resolved again.
	/// </summary>
	public class IkColumnDef : ColumnDef
	{
		public IkColumnDef(string name, string menuCaption, float width, Func<RouteHostEntry, string> text) : base(name, menuCaption, width, ColumnAlignment.Left, text)
		{
		}
	}

	/// <summary>
	/// A short text in a fixed-width font, cut at its end.
	/// </summary>
	public class CompactColumnDef : ColumnDef
	{
		public CompactColumnDef(string name, string menuCaption, float width, Func<RouteHostEntry, string> text) : base(name, menuCaption, width, ColumnAlignment.Left, text)
		{
		}
	}

	/// <summary>
	/// A text column whose text is measured against its width by its cell, so it is written again when resized.
	/// </summary>
	public class ColumnDefExtended : ColumnDef
	{
		public bool RedrawOnResize => true;

		public ColumnDefExtended(string name, string menuCaption, float width, Func<RouteHostEntry, string> text) : base(name, menuCaption, width, ColumnAlignment.Left, text)
		{
			SizeAbility = 0.5f;
		}
	}
}
