/*
 * Holds a token string, a content ID and a dictionary of named parameters as plain get/set
 * properties; the setters store values as given, including null.
 */
using System.Collections.Generic;
using System.Reflection;

namespace Seldevel.Alerts.Actions
{
	[Obfuscation(ApplyToMembers = true)]
	public class AttachToken
	{
		public string Token
		{
			get
			{
				return this.token;
			}
			set
			{
				this.token = value;
			}
		}

		public string ContentId
		{
			get
			{
				return this.contentId;
			}
			set
			{
				this.contentId = value;
			}
		}

		public Dictionary<string, object> Params
		{
			get
			{
				return this.param;
			}
			set
			{
				this.param = value;
			}
		}

		private string token;

		private string contentId;

		private Dictionary<string, object> param;
	}
}
