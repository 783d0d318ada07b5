using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Text;
using ErrorReporting;
using Newtonsoft.Json;
using Remoting;

namespace Seldevel.ExceptionManagement
{
	/// <summary>
	/// An exception with what a support ticket needs about it: traces, data, system state and attachments.
	/// </summary>
	[Obfuscation(ApplyToMembers = true)]
	[ConstructClass(ConstructType.JSONDeserializeConstructor)]
	[HasSurrogateType(typeof(JsonSurrogate<ExceptionBundle>))]
	public class ExceptionBundle
	{
		public string Id { get; set; }

		/// <summary>Id of this bundle as sent to the cloud.</summary>
		public long CloudID { get; set; }

		public DateTime DateTimeOccured { get; set; }

		public string FullTypeName { get; set; }

		public string ShortDisplayMessage { get; set; }

		public List<string> OriginalExceptionStackTraces { get; set; } = new List<string>();

		/// <summary>The Data of each exception in the chain, outermost first.</summary>
		public List<Dictionary<string, string>> ExceptionData { get; set; } = new List<Dictionary<string, string>>();

		public List<string> SystemState { get; set; }

		public List<string> SystemRunnningProcesses { get; set; }

		public Dictionary<string, string[]> ThreadStackTraces { get; set; }

		public byte[] Screenshot { get; set; }

		public byte[] ZippedMasterFile { get; set; }

		public ExceptionBundle ClientBoundaryExceptionBundle { get; set; }

		public bool WasServiceBoundaryException { get; set; }

		public string SerializedSettings { get; set; }

		public string WebLog { get; set; }

		public string CloudConnectInfo { get; set; }

		public ExceptionBundle()
		{
		}

		public ExceptionBundle(Exception exception)
		{
			exception = exception.FirstNonIgnorableException();
			Id = Guid.NewGuid().ToString();
			DateTimeOccured = DateTime.UtcNow;
			FullTypeName = exception.GetType().FullName;
			ShortDisplayMessage = exception.Message;
			for (Exception current = exception; current != null; current = current.InnerException)
			{
				OriginalExceptionStackTraces.Add(current.GetType().FullName + ": " + current.Message + Environment.NewLine + current.StackTrace);
				ExceptionData.Add(current.Data.Cast<DictionaryEntry>().ToDictionary(entry => entry.Key.ToString(), entry => entry.Value?.ToString()));
			}
		}

		/// <summary>The system report as Label=value lines, and its running applications.</summary>
		public void SetSystemState(C.SystemReportBase report)
		{
			SystemState = report.BuildReport().Select(line => line.Key + "=" + line.Value).ToList();
			SystemRunnningProcesses = report.RunningApplications;
		}

		public bool IsExceptionType<T>() where T : Exception
		{
			return FullTypeName == typeof(T).FullName;
		}

		public string ToJson(Formatting formatting)
		{
			return JsonConvert.SerializeObject(this, formatting);
		}

		/// <summary>The bundle as JSON in a zip archive, for attaching to a ticket.</summary>
		public byte[] ToZip()
		{
			using (var buffer = new MemoryStream())
			{
				using (var archive = new ZipArchive(buffer, ZipArchiveMode.Create, true))
				using (var writer = new StreamWriter(archive.CreateEntry(Id + ".json").Open(), Encoding.UTF8))
				{
					writer.Write(ToJson(Formatting.Indented));
				}
				return buffer.ToArray();
			}
		}
	}
}
