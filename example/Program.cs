/*
 * Loads the settings, quarantines each item and runs the remaining arguments as commands. Item
 * paths are taken relative to the input file's folder unless they are absolute, while
 * OUTPUT-FOLDER is relative to the working directory.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace BackupServices.Example
{
	/// <summary>
	/// dotnet run --project example -- INPUT.json OUTPUT-FOLDER [COMMAND [ARGS]]...
	/// </summary>
	public static class Program
	{
		public static void Main(string[] args)
		{
			var inputFile = Path.GetFullPath(args[0]);
			var settings = JsonSerializer.Deserialize<HostSettings>(File.ReadAllText(inputFile));
			var host = new BackupHost(settings, args[1], Console.Out);
			foreach (var item in settings.Items)
				host.Quarantine(Path.Combine(Path.GetDirectoryName(inputFile), item.File), item.Fields);
			host.Run(args.Skip(2).ToList());
		}
	}
}
