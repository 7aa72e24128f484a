/*
 * Uploads crash reports to the crash service in two steps that share the static crashObject. At
 * crash time, SaveToFile calls Init to build a log (header plus exception trace) and the user id,
 * and writes them as JSON. Later, SendFileToHockey reads that JSON back into crashObject. SendData
 * then posts it together with the matching dump file and the collected client logs.
 * StackTraceToString turns exception chains and aggregates into a single text, with the innermost
 * cause first.
 */
using System;
using System.CodeDom;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Text;
using RenveDex.Managers;
using RenveDex.Models;
using RestSharp;
using System.IO;
using System.Diagnostics;

namespace RenveDex.Helpers
{
	/// <summary>
	/// Helper class for handling crash send to hockey
	/// </summary>
	public class HockeyAppHelper
	{
		/// <summary>
		/// The URL is built once, when the type is first used, from the configured app id.
		/// </summary>
		private static readonly string HockeyUrl = String.Format("https://rink.hockeyapp.net/api/2/apps/{0}/crashes/upload", ConfigManager.AppSettings.HockeyAppId);
		private const int MAXLOGFILESIZE = 10000000;
		/// <summary>
		/// Written by Init and SendFileToHockey and read by SendData; concurrent callers share it.
		/// </summary>
		private static CrashObject crashObject;

		public static void Init(Exception ex, string description)
		{
			LogManager.Instance.LogInfo("HockeyAppHelper: Init");
			var log = new StringBuilder();
			log.Append(CrashLogInformation.CreateString());
			log.AppendLine();
			log.Append(StackTraceToString(ex));

			LogManager.Instance.LogInfo("HockeyAppHelper: Creating new Crashobject");
			crashObject = new CrashObject()
			{
				Log = log.ToString(),
				Description = description
			};

			Profile user = UserManager.Instance.GetUser();
			// Without a signed-in user, a fixed placeholder string is sent as the user id.
			crashObject.UserID = user == null ? "No user logged in" : user.Id.ToString();
		}

		/// <summary>
		/// Saves an instance of the CrashObject as json to a file
		/// </summary>
		/// <param name="ex"> Expection </param>
        /// <param name="description"> Optional explanation </param>
		public static void SaveToFile(Exception ex, string description, string fileName)
		{
			LogManager.Instance.LogInfo(String.Format("SaveToFile: File name: {0} ", fileName));
			Init(ex, description);

			// FileMode.Create overwrites any file that already has this name.
			using (FileStream fs = new FileStream(fileName, FileMode.Create))
			{
				LogManager.Instance.LogInfo("SaveToFile: Serializing...");
				var serializer = new DataContractJsonSerializer(typeof(CrashObject));
				serializer.WriteObject(fs, crashObject);
			}
		}

		/// <summary>
		/// Helper function for sending the a json file  with CrashObject to hockey
		/// </summary>
		/// <param name="fileName">The json filename</param>
		public static void SendFileToHockey(string fileName)
		{
			LogManager.Instance.LogInfo(string.Format("SendFileToHockey: File name: {0} ", fileName));
			using (FileStream fs = new FileStream(fileName, FileMode.Open))
			{
				// A null result from the cast makes SendData return without posting.
				crashObject = new DataContractJsonSerializer(typeof(CrashObject)).ReadObject(fs) as CrashObject;
				LogManager.Instance.LogInfo("SendFileToHockey: About to send data to hockey...");
				SendData(fileName);
			}
		}

		/// <summary>
		/// Sends the data in the CrashObject to Hockey
		/// </summary>
		/// <param name="fullDumpFilePath">The dump file associated with the CrashObject</param>
		public static void SendData(string fullDumpFilePath)
		{
          	if (crashObject == null)
			{
				return;
			}

			string body = "";
			body += "raw=" + Uri.EscapeDataString(crashObject.Log);
			if(crashObject.UserID != null)
			{
				body += "&userID=" + Uri.EscapeDataString(crashObject.UserID);
			}
			if(crashObject.Contact!=null)
			{
				body += "&contact=" + Uri.EscapeDataString(crashObject.Contact);	
			}
			if(crashObject.Description != null)
			{
				body += "&description=" + Uri.EscapeDataString(ChimeTraceListener.Sanitize(crashObject.Description));	
			}

			LogManager.Instance.LogInfo("SendData: Creating request");

			RestClient restClient = new RestClient(HockeyUrl);
			restClient.Proxy = ProxyHelper.GetWebProxy(new Uri(HockeyUrl));

			RestRequest httppost = new RestRequest(Method.POST);
          	// The log is sanitized before upload. The description file is sent as it was entered,
          	// and an empty file is sent when there is none.
          	httppost.AddFile("log", Encoding.UTF8.GetBytes(ChimeTraceListener.Sanitize(crashObject.Log)), "crash.log");
          	httppost.AddFile("description", Encoding.UTF8.GetBytes(crashObject.Description ?? string.Empty), "description.txt");
		
			// The dump is looked up next to the JSON with the compressed form first: "a.json"
			// tries "a.dmp.gz" and then "a.dmp". If neither exists, no dump is attached.
			string dump = Path.ChangeExtension(fullDumpFilePath, "dmp.gz");
			if (!File.Exists(dump))
			{
				dump = Path.ChangeExtension(fullDumpFilePath, "dmp");
			}
			
			LogManager.Instance.LogInfo("SendData: Check if the dump file exists...");
          	if(File.Exists(dump))
			{
				LogManager.Instance.LogInfo("SendData: File exists.");
				httppost.AddFile("attachment0", File.ReadAllBytes(dump), Path.GetFileName(dump) ??
				                                                         ("DumpFile.dmp." + Path.GetExtension(dump)));
			}

			LogManager.Instance.LogInfo("SendData: Collecting logs");
			// If no logs are collected (null), the upload goes ahead without this attachment.
			byte[] logs = LogHelper.CollectClientLog();
			if(logs != null)
			{
				LogManager.Instance.LogInfo("SendData: Attaching logs to request");
             	httppost.AddFile("attachment1", logs, "Logfile.log.gz");
             }
              
             httppost.AddParameter("userID", crashObject.UserID);
			LogManager.Instance.LogInfo("SendData: About to exectute request");
			// Execute blocks until the upload finishes. Transport failures come back as
			// ResponseStatus.Error instead of being thrown, and they are only logged.
			IRestResponse response = restClient.Execute(httppost);
			string responseMessage = response.ResponseStatus.ToString();
			if(response.ResponseStatus == ResponseStatus.Error && response.ErrorException != null)
			{
				responseMessage = String.Format("{0} {1}", responseMessage, response.ErrorException.Message);
			}
			LogManager.Instance.LogInfo(String.Format("SendData: Rest response. {0}", responseMessage));
		}

		/// <summary>
		/// Causes come first and the top exception last. If A wraps B and B wraps C, the output is
		/// "Caused by C", then "Caused by B", then A with its trace. An AggregateException instead
		/// lists each inner exception with its index.
		/// </summary>
		public static string StackTraceToString(Exception ex)
		{
			StringBuilder builder = new StringBuilder();

			if (ex is AggregateException)
			{
				HandleAggregateException(ex as AggregateException, builder);
			}
			else
			{
				HandleInnerExceptionHierarchy(ex.InnerException, builder);
			}

			builder.Append(ex.GetType() + ": ");
			builder.Append(String.IsNullOrEmpty(ex.Message) ? "No reason" : ex.Message);
			builder.AppendLine();
			builder.AppendLine(String.IsNullOrEmpty(ex.StackTrace) ? "  at unknown location" : ex.StackTrace);

			return builder.ToString().Trim();
		}

		private static void HandleInnerExceptionHierarchy(Exception inner, StringBuilder builder)
		{
			// The walk stops at the first cause with no stack trace (never thrown), and anything
			// beneath it is dropped.
			if (inner == null || String.IsNullOrEmpty(inner.StackTrace))
			{
				return;
			}

			// The recursion runs before anything is appended, which puts the deepest cause at the
			// top.
			HandleInnerExceptionHierarchy(inner.InnerException, builder);
			builder.AppendLine("Caused by " + inner.GetType() + ": " + inner.Message);
			builder.AppendLine(inner.StackTrace);
		}

		private static void HandleAggregateException(AggregateException ex, StringBuilder builder)
		{
			int aggExceptionCount = 0;
			foreach (var e in ex.InnerExceptions)
			{
				// Each entry's own causes come just before it. Entries are numbered from 0 in
				// InnerExceptions order.
				HandleInnerExceptionHierarchy(e.InnerException, builder);

				builder.AppendLine();
				builder.AppendLine("Aggregated Exception [" + aggExceptionCount++ + "]: " + e.GetType() + ": " + e.Message);
				builder.AppendLine(String.IsNullOrEmpty(e.StackTrace) ? "  at unknown location" : e.StackTrace);
			}
		}
	}
}
