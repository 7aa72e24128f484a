/*
 * Checks the registry for the framework state the app needs. The check passes when the 4.x Full
 * setup key has a Release value, or when the named update's key exists under the path for the
 * system's bitness.
 */
using RenveDex.Managers;
using Microsoft.Win32;

namespace RenveDex.Helpers
{
	public class NetFXHelper
	{
		private static string PCLPATCHNAME = "KB2468871";
		private static string REG32BITCLI = @"SOFTWARE\Microsoft\Updates\Microsoft .NET Framework 4 Client Profile\KB2468871\";
		private static string REG32BITEXT = @"SOFTWARE\Microsoft\Updates\Microsoft .NET Framework 4 Extended\KB2468871\";
		private static string REG64BITCLI = @"SOFTWARE\wow6432node\Microsoft\Updates\Microsoft .NET Framework 4 Client Profile\KB2468871\";
		private static string REG64BITEXT = @"SOFTWARE\wow6432node\Microsoft\Updates\Microsoft .NET Framework 4 Extended\KB2468871\";
    
		public static bool CheckIfPCLUpdateInstalled()
		{
			// Because of short-circuiting, the update keys are read only when no Release value was
			// found.
			return IsNet45PlusInstalled() || IsKBInstalled();
		}

		private static bool IsKBInstalled()
		{
			bool installed = false;

			try
			{
				if (SystemHelper.Instance.Is64BitSystem())
				{
					// On 64-bit systems, only the wow6432node paths are checked. A registry error
					// is logged and treated as not installed.
					if (Registry.LocalMachine.OpenSubKey(REG64BITEXT) != null || Registry.LocalMachine.OpenSubKey(REG64BITCLI) != null)
					{
						installed = true;
					}
				}
				else
				{
					if (Registry.LocalMachine.OpenSubKey(REG32BITEXT) != null || Registry.LocalMachine.OpenSubKey(REG32BITCLI) != null)
					{
						installed = true;
					}	
				}
			}
			catch (System.Exception e)
			{
				LogManager.Instance.LogError("Registry lookup caused an exception: " + e.Message);
			}
			LogManager.Instance.LogInfo("KB installed?: " + installed);
			return installed;
		}

		private static bool IsNet45PlusInstalled()
		{
			bool installed = false;

			LogManager.Instance.LogInfo("Checking if .net 4.5+ is installed");
			// This reads the 32-bit registry view. Unlike IsKBInstalled, it catches no exceptions,
			// so registry errors reach the caller.
			using (RegistryKey ndpKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32).OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full\"))
			{
				int releaseKey = ndpKey != null ? System.Convert.ToInt32(ndpKey.GetValue("Release", -1)) : -1;
				
				LogManager.Instance.LogInfo("ReleaseKey: " + releaseKey);
				// Any Release value counts as installed; only a missing key or value (-1) does
				// not.
				if (releaseKey != -1)
				{
					installed = true;
				}
			}
			LogManager.Instance.LogInfo(".net 4.5+ installed?: " + installed);
			return installed;
		}
	}
}
