using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using App.Platform;
using AppShell;
using c;
using Newtonsoft.Json.Linq;
using NLog;

namespace AlertLog.Views
{
	/// <summary>Handles version checks.</summary>
	public class UpdateClient
	{
		/// <summary>
		///     Fetches version check results.
		/// </summary>
		/// <param name="sendDiagnostics">If set to true an additional flag is sent with the request.</param>
		/// <returns>A Json string filled with version check results.</returns>
		public static async Task<string> FetchVersionInfoAsync(bool sendDiagnostics = false)
		{
			using (HttpClient client = FileWatch.HttpClientFactory.CreateHttpClient(StringTable.CachedString916()))
			{
				// An Authorization header is added only when the debug override supplies the first
				// value. A missing second value falls back to StringTable.M().
				if (DebugLogging.a()?.Value<string>(StringTable.CachedString917()) != null)
				{
					string username = DebugLogging.a().Value<string>(StringTable.CachedString917()) ?? StringTable.M();
					string password = DebugLogging.a().Value<string>(StringTable.CachedString918()) ?? StringTable.M();
					// Encoding.ASCII turns any non-ASCII character in the credentials into '?'.
					string authInfo = Convert.ToBase64String(Encoding.ASCII.GetBytes(string.Format(StringTable.CachedString919(), username, password)));
					client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue(StringTable.CachedString920(), authInfo);
				}

				// An endpoint from the debug override takes precedence over cR.LE.
				string endpoint = DebugLogging.a()?.Value<string>(StringTable.CachedString921()) ?? cR.LE;
				List<KeyValuePair<string, string>> contentToSend = new List<KeyValuePair<string, string>>();
				contentToSend.Add(new KeyValuePair<string, string>(StringTable.CachedString922(), UserProfile.A().a().c()));

				if (sendDiagnostics)
				{
					contentToSend.Add(new KeyValuePair<string, string>(StringTable.CachedString923(), StringTable.br()));
				}

				// The 8-second cancellation covers only the POST; ReadAsStringAsync receives no
				// token.
				CancellationTokenSource cts = new CancellationTokenSource();
				cts.CancelAfter(TimeSpan.FromMilliseconds(8000));

				try
				{
					// PostAsync does not throw on error status codes, so an error response body is
					// returned like any other.
					HttpResponseMessage response = await client.PostAsync(endpoint, new FormUrlEncodedContent(contentToSend), cts.Token);
					string responseText = await response.Content.ReadAsStringAsync();
					return responseText;
				}
				catch
				{
					// ignored
				}
			}

			// This is reached only when the request or read threw; callers get StringTable.M()
			// instead of an exception.
			return StringTable.M();
		}

		/// <summary>
		///     Generates text that contains the contents of the ScriptResult so technicians know what went wrong.
		/// </summary>
		/// <param name="scriptResult">The script run results to elaborate on.</param>
		/// <param name="plotterName">The name of the plotter the version check was run on.</param>
		/// <returns>A string contianing appropriate details from the results of a version check.</returns>
		public static string BuildReport(D.DiagnosticInfo scriptResult, string plotterName)
		{
			StringBuilder builder = new StringBuilder();

			try
			{
				LogInfo(StringTable.GetString461());

				// These lines appear only when scriptResult.A() is true; the line at 390 is always
				// added.
				if (scriptResult.A())
				{
					builder.AppendLine(StringTable.GetString462());
					builder.AppendLine(StringTable.GetString463() + plotterName + StringTable.cY());
					builder.AppendLine(StringTable.GetString464());
				}

				builder.AppendLine(StringTable.GetString465());

				if (scriptResult.A())
				{
					builder.AppendLine(StringTable.GetString466());
				}
			}
			catch (Exception ex)
			{
				LogInfo(StringTable.GetString467() + ex.Message);
			}

			// If an exception stopped the build part-way, whatever was appended before it is still
			// returned.
			return builder.ToString();
		}

		/// <summary>Logs an informational message.</summary>
		/// <param name="message">Contents to log.</param>
		public static void LogInfo(string message)
		{
			Logger logger = AppHost.LogFactory.GetLogger(StringTable.GetString468());
			logger.Info(StringTable.GetString469() + message);
		}
	}
}
