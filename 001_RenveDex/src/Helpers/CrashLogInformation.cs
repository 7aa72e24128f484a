/*
 * Builds the plain-text header that starts each crash log: one "Name: value" line each for the
 * package, the version, the OS, the Windows version, the UTC time and the product id. A line is
 * left out when its value is null or whitespace, but the date line is always written. ProductID is
 * a static field that callers set; it is not read from anywhere in this code.
 */
using System;
using System.Text;
using RenveDex.Managers;
using RenveDex.Properties;
using Microsoft.Win32;

namespace RenveDex.Helpers
{
	public class CrashLogInformation
	{
		public static string ProductID;

		public static string PackageName
		{
			// This is the namespace of the running WPF Application subclass, so
			// Application.Current must exist when it is read.
			get { return System.Windows.Application.Current.GetType().Namespace; }
		}

		public static string Version
		{
			get { return SystemHelper.AppVersion; }
		}

		public static string OperatingSystem
		{
			get { return "Windows"; }
		}

		public static string Windows
		{
			get
			{
				try
				{
					// If the key is missing, OpenSubKey returns null and the next line throws. Any
					// such exception is swallowed, and the Environment.OSVersion text is used
					// instead.
					using (RegistryKey rk = Registry.LocalMachine.OpenSubKey("Software\\Microsoft\\Windows NT\\CurrentVersion"))
					{
						return rk.GetValue("CurrentVersion") + "." + rk.GetValue("CurrentBuild") + ".0";
					}
				}
				catch
				{
				}

				return Environment.OSVersion.Version + " " + Environment.OSVersion.ServicePack;
			}
		}

		public static string CreateString()
		{
			StringBuilder sb = new StringBuilder();
			if (!string.IsNullOrWhiteSpace(PackageName))
			{
				sb.AppendFormat("Package: {0}\n", PackageName);
			}
			if (!string.IsNullOrWhiteSpace(Version))
			{
				sb.AppendFormat("Version: {0}\n", Version);
			}
			if (!string.IsNullOrWhiteSpace(OperatingSystem))
			{
				sb.AppendFormat("OS: {0}\n", OperatingSystem);
			}
			if(!string.IsNullOrWhiteSpace(Windows))
			{
				sb.AppendFormat("Windows: {0}\n", Windows);
			}
			// The "o" round-trip format gives an ISO 8601 UTC stamp that ends in "Z".
			sb.AppendFormat("Date: {0}\n", DateTime.UtcNow.ToString("o"));
			if(!string.IsNullOrWhiteSpace(ProductID))
			{
				sb.AppendFormat("Product-ID: {0}\n", ProductID);
			}

			return sb.ToString();
		}
	}
}
