namespace AlertLog.Views
{
	/// <summary>Holds the details of a published version.</summary>
	[Newtonsoft.Json.JsonObject(Newtonsoft.Json.MemberSerialization.Fields)]
	public class VersionInfo
	{
		/// <summary>The version number.</summary>
		private string version;

		/// <summary>The build identifier.</summary>
		private string build;

		/// <summary>The version name.</summary>
		private string name;

		/// <summary>The download address.</summary>
		private string url;

		/// <summary>The release notes.</summary>
		private string notes;

		/// <summary>The hash identifying the release.</summary>
		private string sha;

		/// <summary>The release title.</summary>
		private string title;

		/// <summary>The release channel.</summary>
		private string channel;

		/// <summary>The publish time as unix time.</summary>
		private long publishedUnix;

		/// <summary>Initializes a new instance of the <see cref="VersionInfo" /> class.</summary>
		public VersionInfo()
		{
		}

		/// <summary>Gets the version number.</summary>
		public string Version()
		{
			// The class serializes by fields, so JSON keys are the field names and these methods
			// are ignored. Renaming a field stops it reading from responses already cached in
			// settings.
			return version;
		}

		/// <summary>Sets the version number.</summary>
		public void SetVersion(string value)
		{
			version = value;
		}

		/// <summary>Gets the build identifier.</summary>
		public string Build()
		{
			return build;
		}

		/// <summary>Sets the build identifier.</summary>
		public void SetBuild(string value)
		{
			build = value;
		}

		/// <summary>Gets the version name.</summary>
		public string Name()
		{
			return name;
		}

		/// <summary>Sets the version name.</summary>
		public void SetName(string value)
		{
			name = value;
		}

		/// <summary>Gets the download address.</summary>
		public string Url()
		{
			return url;
		}

		/// <summary>Sets the download address.</summary>
		public void SetUrl(string value)
		{
			url = value;
		}

		/// <summary>Gets the release notes.</summary>
		public string Notes()
		{
			return notes;
		}

		/// <summary>Sets the release notes.</summary>
		public void SetNotes(string value)
		{
			notes = value;
		}

		/// <summary>Gets the release hash.</summary>
		public string Sha()
		{
			// The hash is the only member compared when deciding whether a newer release exists.
			return sha;
		}

		/// <summary>Sets the release hash.</summary>
		public void SetSha(string value)
		{
			sha = value;
		}

		/// <summary>Gets the release title.</summary>
		public string Title()
		{
			return title;
		}

		/// <summary>Sets the release title.</summary>
		public void SetTitle(string value)
		{
			title = value;
		}

		/// <summary>Gets the release channel.</summary>
		public string Channel()
		{
			return channel;
		}

		/// <summary>Sets the release channel.</summary>
		public void SetChannel(string value)
		{
			channel = value;
		}

		/// <summary>Gets the publish time as unix time.</summary>
		public long PublishedUnix()
		{
			// This is a count in Unix time; a caller multiplies a value like this by 1000 before
			// converting it.
			return publishedUnix;
		}

		/// <summary>Sets the publish time as unix time.</summary>
		public void SetPublishedUnix(long value)
		{
			publishedUnix = value;
		}
	}
}
