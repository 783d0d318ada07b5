using System;
using System.IO;
using Newtonsoft.Json.Linq;
using Seldevel.Persistence;

namespace AlertLog.Views
{
	/// <summary>
	/// The window layout of a squad's workspace. The layout file keeps one layout per squad, under the squad's id.
	/// </summary>
	public class WorkspaceState
	{
		public Guid SquadGuid { get; private set; }

		public JObject Layout { get; private set; }

		public static WorkspaceState Create(ISquad squad, JObject layout)
		{
			return new WorkspaceState { SquadGuid = squad?.Guid ?? Guid.Empty, Layout = layout };
		}

		/// <summary>Writes this layout into the file, in place of the squad's earlier one.</summary>
		public void Save(string path)
		{
			JObject workspaces = File.Exists(path) ? JObject.Parse(File.ReadAllText(path)) : new JObject();
			workspaces[SquadGuid.ToString()] = Layout;
			File.WriteAllText(path, workspaces.ToString());
		}

		/// <summary>The squad's layout in the file, or null when it has none or the file cannot be read.</summary>
		public static WorkspaceState FindForSquad(ISquad squad, string path, Action<Exception> onError)
		{
			try
			{
				if (!File.Exists(path))
				{
					return null;
				}
				var guid = squad?.Guid ?? Guid.Empty;
				return JObject.Parse(File.ReadAllText(path))[guid.ToString()] is JObject layout ? new WorkspaceState { SquadGuid = guid, Layout = layout } : null;
			}
			catch (Exception e)
			{
				onError(e);
				return null;
			}
		}
	}
}
