/*
 * Base fixture for the example's end-to-end tests. Each test instance gets its own temporary
 * folder and a copy of the sample settings it may change before calling Start, which builds a
 * BackupHost over that folder and captures what it writes in Output. Run clears that capture
 * before each command, so it returns only that command's lines. The helpers put items or bare
 * metadata into the store, read back files the host wrote, and decode mail attachments. Dispose
 * removes the folder and everything in it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.RegularExpressions;
using BackupServices.Example;
using Enterprise.Backup.MetadataStore;

namespace BackupServices.Tests
{
	/// <summary>
	/// The example's wiring on its sample settings, in a folder of its own.
	/// </summary>
	public abstract class ExampleRun : IDisposable
	{
		/// <summary>
		/// Climbs five levels from the test binaries to the example folder, so it depends on the
		/// build output layout.
		/// </summary>
		protected static readonly string SampleFolder = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../../example"));
		/// <summary>
		/// xUnit creates a new class instance for each test, so no two tests share this folder.
		/// </summary>
		protected readonly string Folder = Directory.CreateTempSubdirectory().FullName;
		protected readonly StringWriter Output = new StringWriter();
		protected readonly HostSettings Settings = JsonSerializer.Deserialize<HostSettings>(File.ReadAllText(Path.Combine(SampleFolder, "sample.json")));
		protected BackupHost Host;

		/// <summary>
		/// Starts the host as Program does; with the sample, its three items are quarantined.
		/// </summary>
		protected BackupHost Start(bool withSampleItems = true)
		{
			Directory.CreateDirectory(Path.Combine(Folder, "replay"));
			Host = new BackupHost(Settings, Folder, Output);
			// Start(false) leaves the store empty, so items a test adds get ids from 1; with the
			// sample's three items they get ids from 4.
			foreach (var item in withSampleItems ? Settings.Items : new List<HostItem>())
				Host.Quarantine(Path.Combine(SampleFolder, item.File), item.Fields);
			return Host;
		}

		protected string Run(params string[] words)
		{
			// Without clearing, each Run would also return the lines of earlier commands.
			Output.GetStringBuilder().Clear();
			Host.Run(words);
			return Output.ToString();
		}

		protected long QuarantineBytes(int size, int daysOld)
		{
			var file = Path.Combine(Folder, Guid.NewGuid().ToString("N"));
			File.WriteAllBytes(file, new byte[size]);
			// TimeAdded is written in round-trip ("o") format, set back daysOld days, so age
			// limits can be tested; the result is the id the host assigns.
			return Host.Quarantine(file, new Dictionary<string, string> { { "ObjectName", "blob" }, { "TimeAdded", DateTime.UtcNow.AddDays(-daysOld).ToString("o") } });
		}

		/// <summary>
		/// An item of another installation, or of this one when installationId is null.
		/// </summary>
		protected void InsertMetadata(ulong size, int daysOld, Guid? installationId = null)
		{
			var metadata = new Metadata();
			// Needs Start first, since the default installation is the running host's.
			metadata["InstallationId"] = installationId ?? Host.InstanceId;
			metadata["StoreObjectId"] = Guid.NewGuid();
			metadata["Size"] = size;
			metadata["TimeAdded"] = DateTime.UtcNow.AddDays(-daysOld);
			Host.MetadataStore.InsertMetadata(metadata, () => { }, false);
		}

		/// <summary>
		/// Directory.GetFiles gives no set order, so callers use Single or sort what they get.
		/// </summary>
		protected string[] Files(string folder) => Directory.GetFiles(Path.Combine(Folder, folder)).Select(File.ReadAllText).ToArray();

		protected static Dictionary<string, byte[]> Attachments(string mail)
		{
			// The base64 group ends at the first character outside the alphabet and line breaks;
			// the breaks are removed before decoding. Two attachments with the same name would
			// make ToDictionary throw.
			return Regex.Matches(mail, @"name=(\S+)\r\nContent-Transfer-Encoding: base64\r\nContent-Disposition: attachment\r\n\r\n([A-Za-z0-9+/=\r\n]+)")
				.ToDictionary(match => match.Groups[1].Value, match => Convert.FromBase64String(match.Groups[2].Value.Replace("\r\n", "")));
		}

		public void Dispose() => Directory.Delete(Folder, true);
	}
}
