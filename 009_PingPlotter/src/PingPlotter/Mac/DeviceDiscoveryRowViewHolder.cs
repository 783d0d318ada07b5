using AppKit;
using DeviceDiscovery;
using Seldevel.NetworkDiscovery;

namespace PingPlotter.Mac
{
	/// <summary>A row of the local devices table: its device and a text cell for each column, by the column's <see cref="DeviceInfoColumnType"/>.</summary>
	public class DeviceDiscoveryRowViewHolder
	{
		// The columns in the order of DeviceInfo.GetColumnTexts.
		private static readonly DeviceInfoColumnType[] TextColumns =
		{
			DeviceInfoColumnType.IP, DeviceInfoColumnType.MacAddr, DeviceInfoColumnType.MacVender, DeviceInfoColumnType.Protocols,
			DeviceInfoColumnType.Descriptions, DeviceInfoColumnType.Hostname, DeviceInfoColumnType.PingLatency
		};

		public DeviceInfo Device { get; private set; }

		public NSTextField[] Cells { get; } = new NSTextField[TextColumns.Length];

		public DeviceDiscoveryRowViewHolder()
		{
			for (int i = 0; i < Cells.Length; i++)
			{
				Cells[i] = new NSTextField { Selectable = false, Editable = false, DrawsBackground = false, Bordered = false };
			}
		}

		public void UpdateDevice(DeviceInfo device)
		{
			Device = device;
			int i = 0;
			foreach (string text in device.GetColumnTexts())
			{
				Cells[(int)TextColumns[i++]].StringValue = text;
			}
		}
	}
}
