// Replacement for the maker's telemetry client (BelviLix.Telemetry.Library); its server can't be had.
// Events are queued and written on Close as lines of a file under the temp folder
// (%TEMP%\BelviLixTelemetry\<client id>.log): one line per event, its name and its fields.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace BelviLix.Telemetry.Library
{
	public enum EnvironmentId
	{
		Production,
		PRODUCTION = Production,
	}

	public static class LibraryMain
	{
		public static void Init()
		{
			Directory.CreateDirectory(TelemetryClient.Folder);
		}
	}

	public class TelemetryClient
	{
		internal static string Folder { get { return Path.Combine(Path.GetTempPath(), "BelviLixTelemetry"); } }

		private readonly string m_clientId;
		private readonly EnvironmentId m_environment;
		private readonly List<string> m_queue = new List<string>();

		private TelemetryClient(string clientId, EnvironmentId environment)
		{
			m_clientId = clientId;
			m_environment = environment;
		}

		/// <summary>The key and the two batch limits are what the real client sends to its server; they are kept out of the file.</summary>
		public static TelemetryClient Create(string clientId, string clientSecret, EnvironmentId environment, int maxBatchSize, int maxQueueSize)
		{
			return new TelemetryClient(clientId, environment);
		}

		public void AddEvent<T>(string eventName, T telemetryEvent)
		{
			IEnumerable<string> fields = typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance)
				.Select(p => p.Name + "=" + p.GetValue(telemetryEvent, null));
			m_queue.Add(DateTime.UtcNow.ToString("s") + " " + m_environment + " " + eventName + " " + string.Join("; ", fields));
		}

		public void Close()
		{
			Directory.CreateDirectory(Folder);
			File.AppendAllLines(Path.Combine(Folder, m_clientId + ".log"), m_queue);
			m_queue.Clear();
		}
	}
}
