/*
 * File utilities for saving downloaded bytes. It resolves the user's Downloads known folder
 * through shell32, falling back to a temp folder under the application base directory. It strips
 * characters not allowed in file names, picks an unused name by appending a counter, writes the
 * bytes, and can open the file with its associated program. It also looks up a MIME type from the
 * registry by extension.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using System.Text;
using System.Windows;
using RenveDex.Managers;
using RenveDex.Controls;

namespace RenveDex.Helpers
{
    public static class FileHelper
    {
        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        static extern int SHGetKnownFolderPath
        (
            [MarshalAs(UnmanagedType.LPStruct)] Guid rfid, uint dwFlags, IntPtr hToken, out string pszPath
        );

        private static readonly Guid Downloads = new Guid("374DE290-123F-4565-9164-39C4925E467B");
        public static string GetDownloadFolder()
        {
            string downloadPath;
            FileHelper.SHGetKnownFolderPath(FileHelper.Downloads, 0, IntPtr.Zero, out downloadPath);
            // A null path from the shell call falls back to the temp folder.
            downloadPath = downloadPath == null ? GetTempDirectory() : downloadPath;
            return downloadPath;
        }

        private static string GetTempDirectory()
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "temp");
        }


        public static string GetMimeType(string fileName)
        {
            string mimeType = "application/unknown";
            // The extension is lower-cased before lookup, so "Report.PDF" reads the .pdf key under
            // HKEY_CLASSES_ROOT; a missing key or Content Type value leaves application/unknown.
            string ext = Path.GetExtension(fileName).ToLower();
            RegistryKey regKey = Registry.ClassesRoot.OpenSubKey(ext);
            if (regKey != null && regKey.GetValue("Content Type") != null)
                mimeType = regKey.GetValue("Content Type").ToString();
            return mimeType;
        }

        public static string GetSanitizedFileName(string fullPath)
        {
            int tryCount = 1;
            var filenameWithoutEx = Path.GetFileNameWithoutExtension(fullPath);
            var ext = Path.GetExtension(fullPath);
            var directory = Path.GetDirectoryName(fullPath);
            var localFullPath = fullPath;
            // The counter is appended to the original base name each time, so if a.txt and
            // a(1).txt both exist the result is a(2).txt, not a(1)(1).txt.
            while(File.Exists(localFullPath))
            {
                var filename = string.Format("{0}({1})", filenameWithoutEx, tryCount++);
                localFullPath = Path.Combine(directory, filename + ext);
            }
            return localFullPath;
        }

        public static string SaveToDisk(string fileName, byte[] success, bool openByDefault = true)
        {
            // Invalid characters are stripped before the unused-name search, which then works on
            // the cleaned name.
            var fullPath = Path.Combine(GetDownloadFolder(), GetValidFileName(fileName));
            fullPath = GetSanitizedFileName(fullPath);
            try
            {
                File.WriteAllBytes(fullPath, success);
                if (openByDefault)
                {
                    OpenFile(fullPath);
                }
            }
            catch (Exception e)
            {
                LogManager.Instance.LogError("Error writing file..." + e.Message);
            }
            // The path is returned whether or not the write succeeded; write and open failures are
            // only logged.
            return fullPath;
        }

        public static void OpenFile(string filePath)
        {
            if (!File.Exists(filePath))
            {
                return;
            }

            ProcessStartHelper.StartProcess(filePath, "Error open file...", null);
        }
        
        static readonly char[] _invalidFileChars = Path.GetInvalidFileNameChars(); 
        /// <summary>
        /// Drops each character found in Path.GetInvalidFileNameChars and keeps the rest in order.
        /// For example, "a:b?.txt" (8 characters) becomes "ab.txt" (6), and both lengths are
        /// logged. Null gives an empty string.
        /// </summary>
        public static string GetValidFileName(string fileName)
        {
            if (fileName == null)
                return string.Empty;

            StringBuilder sb = new StringBuilder(fileName.Length);
            for(int i = 0; i < fileName.Length; i++)
            {
                if(!_invalidFileChars.Contains(fileName[i]))
                {
                    sb.Append(fileName[i]);
                }
            }
            LogManager.Instance.LogInfo(
                string.Format(
                    "Original file length: {0}; trimmed file length: {1}",
                    fileName.Length,
                    sb.Length),
                    false);
            return sb.ToString();
        }
    }
}
