// Stand-in for the AppLimit.NetSparkle updater: a small working replacement of the members this project calls.
// Sparkle reads the appcast at its URL (RSS items whose <enclosure> carries url, sparkle:version and
// sparkle:dsaSignature), compares the newest item's version with the installed version of the reference assembly
// (the entry assembly when no loaded assembly has that name), and NetSparkleCheckAndInstall checks a downloaded
// file's DSA signature against the XML public key file NetSparkle_DSA.pub beside that assembly. There is no window,
// update loop or installer here; with ShowDiagnosticWindow the diagnostic lines go to Trace.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Security.Cryptography;
using System.Xml;
using System.Xml.Linq;

namespace AppLimit.NetSparkle
{
    public class Sparkle : IDisposable
    {
        private static readonly XNamespace SparkleNamespace = "http://www.andymatuschak.org/xml-namespaces/sparkle";
        private readonly string appcastUrl;
        private readonly string referenceAssembly;

        public Sparkle(string appcastUrl, string referenceAssembly)
        {
            this.appcastUrl = appcastUrl;
            this.referenceAssembly = referenceAssembly;
        }

        public bool ShowDiagnosticWindow { get; set; }
        public bool EnableServiceMode { get; set; }
        public bool EnableSilentMode { get; set; }
        public WebProxy Proxy { get; set; }

        public NetSparkleConfiguration GetApplicationConfig()
        {
            var assembly = ReferenceAssembly();
            return assembly == null ? null : new NetSparkleConfiguration(assembly.GetName().Version.ToString());
        }

        // latestVersion is the appcast item with the highest version, or null when the appcast cannot be read.
        public bool IsUpdateRequired(NetSparkleConfiguration config, out NetSparkleAppCastItem latestVersion)
        {
            latestVersion = null;
            try
            {
                latestVersion = ReadAppCast()
                    .Where(item => Version.TryParse(item.Version, out _))
                    .OrderByDescending(item => Version.Parse(item.Version))
                    .FirstOrDefault();
            }
            catch (Exception e) when (e is WebException || e is XmlException || e is IOException || e is UriFormatException)
            {
                ReportDiagnostic("Could not read the appcast " + appcastUrl + ": " + e.Message);
                return false;
            }
            if (latestVersion == null)
                return false;
            bool required = Version.Parse(latestVersion.Version) > Version.Parse(config.InstalledVersion);
            ReportDiagnostic("Installed " + config.InstalledVersion + ", appcast " + latestVersion.Version + ", update required: " + required);
            return required;
        }

        // Nothing is scheduled and no window is open, so there is nothing to release.
        public void Dispose() { }

        internal Assembly ReferenceAssembly()
        {
            return AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == referenceAssembly)
                ?? Assembly.GetEntryAssembly();
        }

        internal void ReportDiagnostic(string text)
        {
            if (ShowDiagnosticWindow)
                Trace.WriteLine("NetSparkle: " + text);
        }

        private List<NetSparkleAppCastItem> ReadAppCast()
        {
            var request = WebRequest.Create(appcastUrl);
            if (Proxy != null)
                request.Proxy = Proxy;
            XDocument appcast;
            using (var response = request.GetResponse())
            using (var stream = response.GetResponseStream())
                appcast = XDocument.Load(stream);
            return appcast.Descendants("item")
                .Select(item => item.Element("enclosure"))
                .Where(enclosure => enclosure != null)
                .Select(enclosure => new NetSparkleAppCastItem
                {
                    Version = (string)enclosure.Attribute(SparkleNamespace + "version"),
                    DownloadLink = (string)enclosure.Attribute("url"),
                    DSASignature = (string)enclosure.Attribute(SparkleNamespace + "dsaSignature")
                })
                .ToList();
        }
    }

    public class NetSparkleConfiguration
    {
        internal NetSparkleConfiguration(string installedVersion)
        {
            InstalledVersion = installedVersion;
        }

        public string InstalledVersion { get; }
    }

    public class NetSparkleAppCastItem
    {
        public string Version { get; set; }
        public string DownloadLink { get; set; }
        public string DSASignature { get; set; }
    }

    public static class NetSparkleCheckAndInstall
    {
        private const string PublicKeyFileName = "NetSparkle_DSA.pub";

        // True only when the item carries a signature and the file verifies against the public key.
        public static bool CheckDSA(Sparkle sparkle, NetSparkleAppCastItem item, string fileName)
        {
            var assembly = sparkle.ReferenceAssembly();
            var keyFile = assembly == null ? null : Path.Combine(Path.GetDirectoryName(assembly.Location), PublicKeyFileName);
            if (keyFile == null || !File.Exists(keyFile) || string.IsNullOrEmpty(item?.DSASignature) || !File.Exists(fileName))
            {
                sparkle.ReportDiagnostic("No public key, signature or file to check for " + fileName);
                return false;
            }
            try
            {
                using (var dsa = new DSACryptoServiceProvider())
                using (var file = File.OpenRead(fileName))
                {
                    dsa.FromXmlString(File.ReadAllText(keyFile));
                    bool valid = dsa.VerifyData(file, Convert.FromBase64String(item.DSASignature), HashAlgorithmName.SHA1);
                    sparkle.ReportDiagnostic("DSA signature of " + fileName + (valid ? " is valid" : " is not valid"));
                    return valid;
                }
            }
            catch (Exception e) when (e is FormatException || e is CryptographicException || e is XmlException)
            {
                sparkle.ReportDiagnostic("DSA check of " + fileName + " failed: " + e.Message);
                return false;
            }
        }
    }
}
