/*
 * An HTTP request surface with authorization state. Basic credentials or an auth token can be set
 * and unset, and Init takes a session token. Execute comes in four overloads, with or without a
 * base Uri, sending either a parameter dictionary or a typed request body. method and
 * requestBodyType are plain ints. Results arrive through success with a string, or through failure
 * with an int code and a string.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Windows;
using System.Windows.Controls;

namespace RenveDex.Managers
{
    public interface IRestRequestManager
    {
        void SetBasicAuthCredentials(string userName, string password);

        void UnsetBasicAuthCredentials();

        void Init(string sessionToken);
        void SetAuthToken(string token, Uri uriEndpoint = null);

        void UnsetAuthToken();

        void Execute(
            string resourceUrl,
            int method,
            IDictionary<string, string> headers,
            IDictionary<string, object> urlSegmentParameters,
            IDictionary<string, object> httpParams,
            Action<string> success,
            Action<int, string> failure);

        void Execute(
            Uri url,
            string resourceUrl,
            int method,
            IDictionary<string, string> headers,
            IDictionary<string, object> urlSegmentParameters,
            IDictionary<string, object> httpParams,
            Action<string> success,
            Action<int, string> failure);

        /// <summary>
        /// This overload sends requestBody as a single string, with requestBodyType giving its
        /// kind, instead of an httpParams dictionary.
        /// </summary>
        void Execute(
            string resourceUrl,
            int method, IDictionary<string, string> headers,
            IDictionary<string, object> urlSegmentParameters,
            int requestBodyType,
            string requestBody,
            Action<string> success,
            Action<int, string> failure);

        void Execute(
            Uri url,
            string resourceUrl,
            int method,
            IDictionary<string, string> headers,
            IDictionary<string, object> urlSegmentParameters,
            int requestBodyType,
            string requestBody,
            Action<string> success,
            Action<int, string> failure);

        /// <summary>
        /// Takes only a path and method, with no headers, URL segments or parameters.
        /// </summary>
        void ExecuteDirect(
            string resourceUrl,
            int method,
            Action<string> success,
            Action<int, string> failure);

        /// <summary>
        /// process receives two longs and a double. interval defaults to TimeSpan.Zero through
        /// default(TimeSpan), and the returned IDisposable is the caller's handle on the download.
        /// </summary>
        IDisposable DownloadData(Uri resourceUrl, Action<long, long, double> process, Action<byte[]> success, Action<bool, Exception> error, TimeSpan interval = default(TimeSpan));

        IDisposable DownloadFile(Uri resourceUrl, string filePath, Action<long, long, double> process, Action<bool> success, Action<bool, Exception> error, TimeSpan interval = default(TimeSpan));

        void ClearCookies();

        System.Net.CookieContainer CookieContainer { get; }

        string AuthToken { get; }
    }
}
