using System.Collections.Generic;
using Newtonsoft.Json;

namespace DataAccess
{
	public class SquadMetadata
	{
		private readonly List<string> _profileManagerGUIs = new List<string>();

		public List<string> Tags => _profileManagerGUIs;

		private string _idLocalAddresses;

		public string Label
		{
			get => _idLocalAddresses;
			set => _idLocalAddresses = value;
		}

		private bool _idIgnoreFailedAdapters;

		public bool IsLocked
		{
			get => _idIgnoreFailedAdapters;
			set => _idIgnoreFailedAdapters = value;
		}
	}
}
