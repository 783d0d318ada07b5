using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Seldevel.Common
{
	// One JSON file holding several SerializableSettings, each under its Name.
	[Obfuscation(ApplyToMembers = true)]
	public class SettingsFile
	{
		public const string DefaultFileName = "settings.json";

		private readonly string _path;
		private readonly SerializableSettings[] _settings;

		// the values that could not be read (the others are read all the same)
		public event Action<List<Exception>> ParsingExceptionsOccured;

		public SettingsFile(string directory, string fileName, SerializableSettings[] settings)
		{
			_path = Path.Combine(directory, fileName);
			_settings = settings;
		}

		public void Load()
		{
			if (!File.Exists(_path))
				return;

			var errors = new List<Exception>();
			var readSettings = new JsonSerializerSettings
			{
				Error = (sender, e) =>
				{
					errors.Add(e.ErrorContext.Error);
					e.ErrorContext.Handled = true;
				}
			};

			JObject file = null;
			try
			{
				file = JObject.Parse(File.ReadAllText(_path));
			}
			catch (JsonException ex)
			{
				errors.Add(ex);
			}

			foreach (var settings in _settings)
			{
				var json = file?[settings.Name] as JObject;
				if (json != null)
				{
					JsonConvert.PopulateObject(json.ToString(), settings, readSettings);
					settings.Initialize();
				}
			}

			if (errors.Count > 0)
				ParsingExceptionsOccured?.Invoke(errors);
		}

		public void Save()
		{
			var file = new JObject();
			foreach (var settings in _settings)
			{
				file.Add(settings.Name, settings.SerializeAsJObject());
			}
			File.WriteAllText(_path, file.ToString(Formatting.Indented));
		}
	}
}
