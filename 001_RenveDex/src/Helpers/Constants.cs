/*
 * Holds application-wide values: byte-size limits, push capability header names, dump and log
 * folder and extension names, mention list caps, upload-blocked extensions, and two localized
 * strings taken from resources.
 */
using Microsoft.Win32;
using RenveDex.Helpers;
using RenveDex.Models;

namespace RenveDex.Helpers
{
    /// <summary>
    /// Contains global const values for Evmevo.
    /// </summary>
    static public class Constants
    {
        public const int BYTES_UNIT = 1024;
        /// <summary>
        /// 52428800 is 50 × BYTES_UNIT × BYTES_UNIT.
        /// </summary>
        public const int MAX_FILE_SIZE = 52428800;
        /// <summary>
        /// 3145728 is 3 × BYTES_UNIT × BYTES_UNIT.
        /// </summary>
        public const int MAX_LOG_SIZE = 3145728;
        public const string PUSH_CAPABILITIES_JUG_HEADER_NAME = "X-Push-Capabilities";
        public const string PUSH_CAPABILITIES_RELAY_HEADER_NAME = "capabilities";

        public const string DUMPFOLDER = "dumpfiles";
        public const string DUMPARCFOLDER = "dumparchives";
        public const string BACKUPDOWNLOADFOLDER = "temp";
        public const string DUMPFILEEXT = "dmp";
        public const string COMPRESSEDDUMPFILEEXT = "dmp.gz";
        public const string HOCKEYLOGEXT = "halog";

        public const int MAX_ALL_MENTION_SIZE = 50;
        public const int MAX_PRESENT_MENTION_SIZE = 50;

        /// <summary>
        /// Entries are upper-case with a leading dot, the form Path.GetExtension gives after
        /// ToUpper.
        /// </summary>
        public static readonly string[] UPLOAD_BLACKLIST = {
                                                               ".EXE", ".BAT", ".CMD"
                                                           };

        /// <summary>
        /// Static fields rather than const, so each resource string is read once, when the class is
        /// first initialized, not on every access.
        /// </summary>
        public static string SAMEASSYSTEM = Properties.Resources.Constants_SAMEASSYSTEM;

        public static string NOWEBCAMDETECTED = Properties.Resources.Constants_NOWEBCAMDETECTED;
    }
}
