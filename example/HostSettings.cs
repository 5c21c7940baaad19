/*
 * Describes the JSON input that Program reads with System.Text.Json's default options, so keys
 * must match these property names exactly, including case.
 */
using System.Collections.Generic;
using BackupServices.Utilities;
using Configuration.SecurityForExchange.Backup;

namespace BackupServices.Example
{
	/// <summary>
	/// The example's input: the host's settings and the items to quarantine.
	/// </summary>
	public sealed class HostSettings
	{
		public BackupConfigurationSubset Backup { get; set; }
		public SendForAnalysisSettings SendForAnalysis { get; set; }
		public SendClaimNotSpamForAnalysisSettings SendClaimNotSpamForAnalysis { get; set; }
		public string NotificationsSenderAddress { get; set; }
		public string ReplayDirectory { get; set; }
		public uint MaxDeletionsPerSecond { get; set; }
		/// <summary>
		/// Items defaults to empty, so a file without "Items" quarantines nothing. An explicit null
		/// makes Program's loop throw.
		/// </summary>
		public List<HostItem> Items { get; set; } = new List<HostItem>();
	}

	public sealed class HostItem
	{
		public string File { get; set; }
		public Dictionary<string, string> Fields { get; set; }
	}
}
