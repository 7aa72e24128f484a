/*
 * Finds the dump and dump-archive folders next to the running assembly and deletes old files from
 * them.
 */
using System;
using System.Linq;
using System.IO;
using System.Reflection;

namespace RenveDex.Helpers
{
	internal class DumpFilesHelper
	{
		public static string GetDumpFolder()
		{
			return Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "dumpfiles");
		}

		public static string GetDumpArchiveFolder()
		{
			return Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "dumparchives");
		}

		/// <summary>
		/// Both folders must exist, or EnumerateFiles throws DirectoryNotFoundException. Only
		/// top-level files are checked, by UTC creation time: dumps are deleted after 60 days and
		/// archives after 14.
		/// </summary>
		public static void RemoveOlderDumps()
		{
			DateTime now = DateTime.UtcNow;
			var di = new DirectoryInfo(GetDumpFolder());
			foreach (var fileInfo in di.EnumerateFiles("*", SearchOption.TopDirectoryOnly).Where(info => now - info.CreationTimeUtc > TimeSpan.FromDays(60)))
			{
				fileInfo.Delete();
			}

			DirectoryInfo archiveDir = new DirectoryInfo(GetDumpArchiveFolder());
			foreach (var fileInfo in archiveDir.EnumerateFiles("*", SearchOption.TopDirectoryOnly).Where(info => now - info.CreationTimeUtc > TimeSpan.FromDays(14)))
			{
				fileInfo.Delete();
			}
		}
	}
}
