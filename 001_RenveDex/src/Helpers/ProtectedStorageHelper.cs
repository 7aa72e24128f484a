/*
 * Keeps several user settings in protected form inside ConfigManager.AppSettings, passing each
 * value through CryptoHelper.Protect on write and CryptoHelper.Unprotect on read. Every setter
 * calls Save at once, so each assignment writes the whole settings object. AuthToken,
 * ProxyUserName, ActiveConversations and UserName also move a plain legacy field into its
 * protected counterpart on first read: the plain value is copied, protected, cleared and saved,
 * and the copy is returned. Password, ProxyPassword and Session keep protected text in one field
 * and have no such move.
 */
namespace RenveDex.Helpers
{
    using RenveDex.Managers;

    public class ProtectedStorageHelper
    {
        public static string AuthToken
        {
            get
            {
                // The protected field wins whenever it holds text; the plain field is read only
                // while the protected one is empty.
                if (string.IsNullOrEmpty(ConfigManager.AppSettings.ProtectedAuthToken))
                {
                    if (!string.IsNullOrEmpty(ConfigManager.AppSettings.AuthToken))
                    {
                        // Copied before the field is cleared so this first read still returns the
                        // original value; a stored plain "abc" is returned as "abc" while only its
                        // protected form stays in the settings.
                        string authToken = ConfigManager.AppSettings.AuthToken;
                        ConfigManager.AppSettings.ProtectedAuthToken = CryptoHelper.Protect(ConfigManager.AppSettings.AuthToken);
                        // Clearing the plain field and saving keeps the move from running twice;
                        // later reads take the Unprotect branch below.
                        ConfigManager.AppSettings.AuthToken = "";
                        ConfigManager.AppSettings.Save();
                        return authToken;
                    }
                    // Both fields empty means nothing was stored, and an empty string, not null,
                    // is returned.
                    return "";
                }
                return CryptoHelper.Unprotect(ConfigManager.AppSettings.ProtectedAuthToken);
            }
            set
            {
                // Null becomes an empty string before protection, unlike the ProxyPassword,
                // ProxyUserName, ActiveConversations and UserName setters, which pass the value on
                // unchanged.
                if (value == null)
                {
                    value = "";
                }
                ConfigManager.AppSettings.ProtectedAuthToken = CryptoHelper.Protect(value);
                ConfigManager.AppSettings.Save();
            }
        }

        public static string Password
        {
            get
            {
                // The field itself holds the protected text; an empty field reads back as an empty
                // string.
                if (!string.IsNullOrEmpty(ConfigManager.AppSettings.Password))
                {
                    return CryptoHelper.Unprotect(ConfigManager.AppSettings.Password);
                }
                return string.Empty;
            }
            set
            {
                ConfigManager.AppSettings.Password = CryptoHelper.Protect(value);
                ConfigManager.AppSettings.Save();
            }
        }

        public static string ProxyPassword
        {
            get
            {
                string proxyPassword = ConfigManager.AppSettings.ProxyPassword;
                if (string.IsNullOrEmpty(proxyPassword))
                {
                    // Unlike the other getters here, an empty stored value yields null;
                    // ProxyHelper.ProxyPassword turns that null into an empty string.
                    return null;
                }
                return CryptoHelper.Unprotect(proxyPassword);
            }
            set
            {
                ConfigManager.AppSettings.ProxyPassword = CryptoHelper.Protect(value);
                ConfigManager.AppSettings.Save();
            }
        }

        public static string ProxyUserName
        {
            get
            {
                if (string.IsNullOrEmpty(ConfigManager.AppSettings.ProtectedProxyUserName))
                {
                    if (!string.IsNullOrEmpty(ConfigManager.AppSettings.ProxyUserName))
                    {
                        string proxyUserName = ConfigManager.AppSettings.ProxyUserName;
                        ConfigManager.AppSettings.ProtectedProxyUserName = CryptoHelper.Protect(ConfigManager.AppSettings.ProxyUserName);
                        ConfigManager.AppSettings.ProxyUserName = "";
                        ConfigManager.AppSettings.Save();
                        return proxyUserName;
                    }
                    return "";
                }
                return CryptoHelper.Unprotect(ConfigManager.AppSettings.ProtectedProxyUserName);
            }
            set
            {
                ConfigManager.AppSettings.ProtectedProxyUserName = CryptoHelper.Protect(value);
                ConfigManager.AppSettings.Save();
            }
        }

        public static string Session
        {
            get
            {
                if (string.IsNullOrEmpty(ConfigManager.AppSettings.Session))
                {
                    return string.Empty;
                }
                return CryptoHelper.Unprotect(ConfigManager.AppSettings.Session);
            }
            set
            {
                if (value == null)
                {
                    value = "";
                }
                ConfigManager.AppSettings.Session = CryptoHelper.Protect(value);
                ConfigManager.AppSettings.Save();
            }
        }

        public static string ActiveConversations
        {
            get
            {
                if (string.IsNullOrEmpty(ConfigManager.AppSettings.ProtectedActiveConversations))
                {
                    if (!string.IsNullOrEmpty(ConfigManager.AppSettings.ActiveConversations))
                    {
                        string activeConversations = ConfigManager.AppSettings.ActiveConversations;
                        ConfigManager.AppSettings.ProtectedActiveConversations = CryptoHelper.Protect(ConfigManager.AppSettings.ActiveConversations);
                        ConfigManager.AppSettings.ActiveConversations = "";
                        ConfigManager.AppSettings.Save();
                        return activeConversations;
                    }
                    return "";
                }
                return CryptoHelper.Unprotect(ConfigManager.AppSettings.ProtectedActiveConversations);
            }
            set
            {
                ConfigManager.AppSettings.ProtectedActiveConversations = CryptoHelper.Protect(value);
                ConfigManager.AppSettings.Save();
            }
        }

        public static string UserName
        {
            get
            {
                if (string.IsNullOrEmpty(ConfigManager.AppSettings.ProtectedUserName))
                {
                    if (!string.IsNullOrEmpty(ConfigManager.AppSettings.UserName))
                    {
                        string userName = ConfigManager.AppSettings.UserName;
                        ConfigManager.AppSettings.ProtectedUserName = CryptoHelper.Protect(ConfigManager.AppSettings.UserName);
                        ConfigManager.AppSettings.UserName = "";
                        ConfigManager.AppSettings.Save();
                        return userName;
                    }
                    return "";
                }
                return CryptoHelper.Unprotect(ConfigManager.AppSettings.ProtectedUserName);
            }
            set
            {
                ConfigManager.AppSettings.ProtectedUserName = CryptoHelper.Protect(value);
                ConfigManager.AppSettings.Save();
            }
        }
    }
}
