/*
 * Turns the configured environment into text. The name is lowercased and put into a format string.
 * For example, Staging gives "-staging" from GetEnvironmentSuffix and "staging." from
 * GetCurrentEnvironment.
 */
using System;
using RenveDex.Managers;

namespace RenveDex.Helpers
{
	public static class EnvironmentHelper
	{
		public static string GetEnvironmentSuffix()
		{
			return Format("-{0}");
		}

		public static string GetCurrentEnvironment()
		{
			return Format("{0}.");
		}

		public static string Format(string format, bool emptyIfProd = true)
		{
			ConfigManager.Environment env = ConfigManager.GetEnvironment();
			switch (env)
			{
				case ConfigManager.Environment.Staging:
				case ConfigManager.Environment.Integration:
				case ConfigManager.Environment.Development:
					return String.Format(format, env.ToString().ToLower());
				case ConfigManager.Environment.Production:
					// Production gives "" unless emptyIfProd is false. An environment value not
					// listed here also gives "".
					return emptyIfProd ? String.Empty : String.Format(format, env.ToString().ToLower());
				default:
					return String.Empty;
			}
		}

		/// <summary>
		/// IPCHelper compares start-argument links against this scheme, so a build only accepts
		/// links with its own environment's scheme.
		/// </summary>
		public static string GetProtocolScheme()
		{
			ConfigManager.Environment env = ConfigManager.GetEnvironment();
			switch (env)
			{
				case ConfigManager.Environment.Staging:
				case ConfigManager.Environment.Integration:
				case ConfigManager.Environment.Development:
					return "chime-debug";
				case ConfigManager.Environment.Production:
					return "chime";
				default:
					return "unknown";
			}
		}
	}
}
