/*
 * Gathers machine and environment services behind one interface: device token, idle time, .NET and
 * Outlook checks, plugin install and status, trusted sites, jump list, capability flags and
 * hardware details. Several members come in pairs: Init and Release, Block and
 * ReleaseSystemActionWhenIdleTimeout, AddTrustedSite and RemoveTrustedSite, and InitJumpList and
 * ClearJumpList. GetSystemIdleMS returns an unsigned 32-bit millisecond count.
 */
using System;
using System.Collections.Generic;
using RenveDex.Models;

namespace RenveDex.Helpers
{
    public interface ISystemHelper
    {
        void Init();

        void Release();

        string GetDeviceToken();

        UInt32 GetSystemIdleMS();

        string UserAgent { get; }

        void BlockSystemActionWhenIdleTimeout();

        void ReleaseSystemActionWhenIdleTimeout();

        bool IsDotNetInstalled(int majorVersion, int minorVersion, bool client);

        /// <summary>
        /// The .NET version name and release number come back through out parameters, and the
        /// release number is null when it is unknown.
        /// </summary>
        bool IsNet45PlusInstalled(out string versionName, out int? releaseNumber);

        bool IsOutlookInstalled();

        bool IsPluginInstalled();

        bool IsPluginLoaded();

        void AddTrustedSite();

        //On successful install, return true else false
        bool InstallOutlookPlugin(bool installFromSetting = false);

        void RemoveTrustedSite();


        void InitJumpList();

        void ClearJumpList();

        int GetClientPushCapabilities();

        int GetClientCapabilities();

        string GetHardwareInformation(HardwareKeyEnum key);

        List<KeyValuePair<string, string>> GetHardwareMetrics();

        bool Is64BitSystem();

        bool IsPluginUpToDate();

        void CleanupSpellCheckDictionaries();

        string GetInstalledPluginVersion();

        ClientMetaData GetClientMetaData();

        string GetClientConfigJson();
        bool IsWindows10 { get; }
    }
}
