/*
 * Sends HTTP requests through RestSharp and reports each result either to a success callback with
 * the response body or to a failure callback with a code and text. Every Execute overload follows
 * the same path: CreateRestClient, then SetupRequest or SetupDirectRequest to set the base URL,
 * auth, user agent, headers and URL segments, then query or form parameters or a body, then
 * DoExecuteRequest. DoExecuteRequest retries once after a token refresh when it gets a 401, and
 * the inner send logs the response, classifies it and records metrics. A shared instance holds the
 * cookie container, which SetAuthToken fills with the token cookie and which each send attaches to
 * its client.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using CalnoVel.Properties;
using System.Net;
using RenveDex.Helpers;
using RestSharp;
using RestSharp.Authenticators;
using CalnoVel.Models;
using System.Diagnostics;
using Newtonsoft.Json.Linq;
using System.Collections;
using CalnoVel.Models.Repositories;
using Endpoint = RenveDex.Managers.Endpoint;
using Credentials = RenveDex.Managers.Credentials;

namespace CalnoVel.Managers
{
    public class RestRequestManager : IRestRequestManager
    {
        /// <summary>
        /// Integer method codes accepted by every Execute overload; GetRequestMethod maps them to
        /// RestSharp methods and rejects any other value.
        /// </summary>
        public const int METHOD_GET = 1;
        public const int METHOD_POST = 2;
        public const int METHOD_PUT = 3;
        public const int METHOD_DELETE = 4;

        /// <summary>
        /// The method codes above by name, as the repositories pass them.
        /// </summary>
        public enum HTTPVerb { HTTPVerbGet = METHOD_GET, HTTPVerbPost = METHOD_POST, HTTPVerbPut = METHOD_PUT, HTTPVerbDelete = METHOD_DELETE }

        /// <summary>
        /// Body type codes for the overloads that take a body; they are cast straight to
        /// DataFormat, so 0 and 1 must stay equal to that enum's Json and Xml members.
        /// </summary>
        public const int REQUEST_TYPE_JSON = 0;
        public const int REQUEST_TYPE_XML = 1;

        /// <summary>
        /// Shared instance behind Instance; tests replace it with SetMock, and ResetMock makes the
        /// next read build and Init a fresh manager.
        /// </summary>
        private static IRestRequestManager _instance;
        /// <summary>
        /// When set, CreateRestClient hands out this one client for every request instead of a new
        /// RestClient, so base URL, proxy and cookies are reassigned on the same object for each
        /// call.
        /// </summary>
        private static IRestClient _mockRestClient;
        /// <summary>
        /// Read at send time by DoExecuteRequestWithTokenRetry, not when the request is built, so a
        /// container replaced between a 401 and its retry is the one the retry sends.
        /// </summary>
        public CookieContainer CookieContainer{ get; set; }

        public static IRestRequestManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    // Created lazily on first read and initialised before it is stored.
                    _instance = new RestRequestManager().Init();
                }

                return _instance;
            }
        }

        public static void SetMock(IRestRequestManager mock)
        {
            _instance = mock;
        }

        public static void ResetMock()
        {
            _instance = null;
        }

        public static void SetMockRestClient(IRestClient mock)
        {
            _mockRestClient = mock;
        }

        public static void ResetMockRestClient()
        {
            _mockRestClient = null;
        }

        /// <summary>
        /// Cookie name read from settings once per instance; SetAuthToken and UnsetAuthToken both
        /// match cookies on it.
        /// </summary>
        private readonly string tokenCookieName = Settings.Default.TokenCookieName;

        // Setting the default connection limit to a higher number tha t the default 2.
        // Allowing more connections improves throughput but opens up the client to
        // 4xx rejections and various resiliency or rate limiting mechanisms on the server.
        // Do not tune further without analysis.
        // Ref: https://msdn.microsoft.com/en-us/library/system.net.servicepointmanager.defaultconnectionlimit.aspx
        public RestRequestManager Init()
        {
            // ServicePointManager.DefaultConnectionLimit is process-wide, so this limit also
            // applies to any other HTTP traffic in the process.
            ServicePointManager.DefaultConnectionLimit = 20;

            // Base URL used by every overload that takes no Uri and by ExecuteDirect.
            DefaultUrl = new Uri(Settings.Default.RelayUrl);
            return this;
        }

        public Uri DefaultUrl { get; set; }

        public string AuthToken
        {
            // Read from CredentialsManager on every access, so it reflects whatever credentials
            // are currently saved there.
            get { return CredentialsManager.Instance.GetCredentials().Token; }
        }

        /// <summary>
        /// Basic-auth pair; CreateRequest attaches an authenticator only when both are non-null,
        /// and the ExecuteDirect path never uses them.
        /// </summary>
        private string _userName = null;
        private string _password = null;

        public void SetBasicAuthCredentials(string userName, string password)
        {
            _userName = userName;
            _password = password;
        }

        public void UnsetBasicAuthCredentials()
        {
            _userName = null;
            _password = null;
        }

        public void SetAuthToken(string token)
        {
            // A new container replaces the old one, so every cookie set before this call, token or
            // otherwise, is dropped.
            var cookieContainer = new CookieContainer();

            Uri uri;
            // Adds the token cookie for each Endpoint value that EndpointManager can resolve;
            // endpoints that resolve to null get no cookie.
            foreach (Endpoint ep in Enum.GetValues(typeof (Endpoint)))
            {
                uri = EndpointManager.Instance.GetUri(ep);
                if (uri != null)
                    cookieContainer.Add(uri, new Cookie {Name = tokenCookieName, Value = token});
            }


            CookieContainer = cookieContainer;

            JwtTokenDecoder.LogDecodedToken(LogManager.Instance, token);
            // The credentials object is disposed as soon as SaveCredentials returns.
            using (var credentials = new Credentials(token))
            {
                CredentialsManager.Instance.SaveCredentials(credentials);
            }
        }

        public void UnsetAuthToken()
        {
            // Blanks the token cookie's value rather than removing it, and only among the cookies
            // GetCookies returns for the relay URL; cookies held only for other endpoint URIs are
            // left as they are.
            var container = CookieContainer;

            if (container != null)
            {
                CookieCollection cookies = container.GetCookies(new Uri(Settings.Default.RelayUrl));
                foreach (Cookie cookie in cookies)
                {
                    if (tokenCookieName.Equals(cookie.Name))
                    {
                        cookie.Value = String.Empty;
                    }
                }
            }
        }

        public void ClearCookies()
        {
            // Drops every cookie, including the token cookie, by swapping in an empty container.
            CookieContainer = new CookieContainer();
        }

        public IRestClient CreateRestClient()
        {
            if (_mockRestClient != null)
            {
                return _mockRestClient;
            }

            return new RestClient();
        }

        public void Execute(string resourceUrl, int method,
            IDictionary<string, string> headers,
            IDictionary<string, object> urlSegmentParameters,
            IDictionary<string, object> httpParams,
            Action<string> success, Action<int, string> failure)
        {
            // Delegates with DefaultUrl; httpParams become query or form parameters rather than a
            // request body.
            Execute(DefaultUrl, resourceUrl, method, headers,
                urlSegmentParameters,
                httpParams, success, failure);
        }

        public void Execute(Uri url, string resourceUrl, int method,
            IDictionary<string, string> headers,
            IDictionary<string, object> urlSegmentParameters,
            IDictionary<string, object> httpParams,
            Action<string> success, Action<int, string> failure)
        {
            var client = CreateRestClient();
            var request = SetupRequest(url, client, method, resourceUrl, headers, urlSegmentParameters);
            // Entries are added as GetOrPost parameters, so RestSharp puts them in the query
            // string for GET and in a form body for methods that carry one.
            SetRequestParameters(request, httpParams);
            DoExecuteRequest(client, request, success, failure);
        }

        public void ExecuteDirect(string resourceUrl, int method, Action<string> success, Action<int, string> failure)
        {
            var client = CreateRestClient();
            var request = SetupDirectRequest(client, method, resourceUrl);
            DoExecuteRequest(client, request, success, failure);
        }

        /// <summary>
        /// Builds a bare request on DefaultUrl: no basic auth, no Accept or extra headers and no
        /// URL segments, only the user agent when one is known.
        /// </summary>
        private IRestRequest SetupDirectRequest(IRestClient client, int method, string resourceUrl)
        {
            client.BaseUrl = DefaultUrl;
            if (UserAgent != null)
            {
                client.UserAgent = UserAgent;
            }

            var request = new RestRequest(GetRequestMethod(method))
            {
                Resource = resourceUrl,
            };
            return request;
        }

        /// <summary>
        /// Read from SystemHelper on each request; when it is null the client keeps RestSharp's
        /// default user agent.
        /// </summary>
        public string UserAgent => SystemHelper.Instance.UserAgent;

        public void Execute(string resourceUrl, int method,
            IDictionary<string, string> headers,
            IDictionary<string, object> urlSegmentParameters,
            int requestBodyType, string requestBody,
            Action<string> success, Action<int, string> failure)
        {
            Execute(DefaultUrl, resourceUrl, method, headers, urlSegmentParameters, requestBodyType, requestBody, success, failure);
        }

        public void Execute(Uri url, String resourceUrl, int method,
            IDictionary<string, string> headers,
            IDictionary<string, object> urlSegmentParameters,
            int requestBodyType, string requestBody,
            Action<string> success, Action<int, string> failure)
        {
            var client = CreateRestClient();
            var request = SetupRequest(url, client, method, resourceUrl, headers, urlSegmentParameters);

            // This check runs after the request is built but before anything is sent, so an
            // unknown body type throws synchronously and neither callback runs.
            if (requestBodyType != REQUEST_TYPE_JSON
                && requestBodyType != REQUEST_TYPE_XML)
            {
                throw new ArgumentException("Unknown request body type: " + requestBodyType);
            }

            SetRequestBody(request, (DataFormat) requestBodyType, requestBody);
            DoExecuteRequest(client, request, success, failure);
        }

        private IRestRequest SetupRequest(Uri url, IRestClient client, int method, string resourceUrl,
            IDictionary<string, string> headers,
            IDictionary<string, object> urlSegmentParameters)
        {
            // The client's base URL is set here on every call, and the request's Resource is
            // appended to it.
            client.BaseUrl = url;
            return CreateRequest(client, method, resourceUrl,
                headers,
                urlSegmentParameters);
        }

        private IRestRequest CreateRequest(IRestClient client, int method, String resourceUrl,
            IDictionary<string, string> headers,
            IDictionary<string, object> urlSegmentParameters)
        {
            if (_userName != null && _password != null)
            {
                client.Authenticator = new HttpBasicAuthenticator(_userName, _password);
            }
            if (UserAgent != null)
            {
                client.UserAgent = UserAgent;
            }

            // GetRequestMethod throws ArgumentException for codes outside 1 to 4, so a bad method
            // code also fails synchronously before any send.
            var request = new RestRequest(GetRequestMethod(method));
            request.Resource = resourceUrl;

            SetRequestHeaders(request, headers);
            // UrlSegment parameters fill {name} placeholders in Resource: resource /profiles/{id}
            // with id = 42 becomes /profiles/42.
            SetURLSegmentParameters(request, urlSegmentParameters);

            return request;
        }

        private void DoExecuteRequest(IRestClient client, IRestRequest request, Action<string> success,
            Action<int, string> failure)
        {
            // Wraps failure so that a 401 triggers Token.Refresh and one more send; the retry gets
            // the caller's original failure, so a second 401 is reported directly instead of
            // refreshing again. A request whose Resource is exactly /tokens skips the refresh, so
            // a 401 from the token resource itself is reported rather than refreshed.
            DoExecuteRequestWithTokenRetry(client, request, success, (statusCode, content) =>
            {
                if (statusCode == 401 && !String.Equals(request.Resource, "/tokens")) // Unauthorized
                {
                    // If the refresh fails, the caller sees the refresh error's code and message,
                    // not the original 401.
                    Models.Token.Refresh(() => { DoExecuteRequestWithTokenRetry(client, request, success, failure); }, error =>
                    {
                        if (failure != null)
                        {
                            failure.Invoke(error.Code, error.Message);
                        }
                    });
                }
                else
                {
                    if (failure != null)
                    {
                        failure.Invoke(statusCode, content);
                    }
                }
            });
        }

        private void DoExecuteRequestWithTokenRetry(IRestClient client, IRestRequest request, Action<string> success,
            Action<int, string> failure)
        {
            // Proxy and cookies are assigned at every send, including the retry after a refresh,
            // so both reflect the current settings and the current CookieContainer.
            client.Proxy = ProxyHelper.GetWebProxy(client.BaseUrl);
            client.CookieContainer = CookieContainer;
            LogManager.Instance.LogInfo("RestRequestManager: ", request.Method, " ", client.BaseUrl, request.Resource);

            // Latency runs from the ExecuteAsync call to the callback and is taken in milliseconds
            // through TotalMilliseconds.
            Stopwatch sw = Stopwatch.StartNew();

            client.ExecuteAsync(request, (response, handle) =>
            {
                sw.Stop();

                double latency = sw.Elapsed.TotalMilliseconds;
                // Stays -1 unless the response carries a positive status code, so transport errors
                // and timeouts reach metrics as -1.
                int rest_response_code = -1;
                // Filled from a request-id response header when one is present; otherwise it is
                // sent to metrics as null.
                string rest_request_id = null;
                try
                {
                    StringBuilder asw = new StringBuilder();
                    asw.AppendFormat("RestRequestManager: {0} {1}{2} {3} {4} seconds",
                        request.Method,
                        client. BaseUrl,
                        request.Resource,
                        (int)response.StatusCode,
                        latency);
                    if (response != null)
                    {
                        foreach (var v in response.Headers)
                        {
                            if (v != null &&
                                !string.IsNullOrWhiteSpace(v.Name) &&
                                v.Value != null)
                            {
                                var valstr = v.Value.ToString();
                                if (v.Name == "x-amzn-RequestId" ||
                                    v.Name == "x-request-id")
                                {
                                    rest_request_id = valstr;
                                }
                                // Logs only the last 64 characters of each header value plus its
                                // full length: a 100-character value starts at index 36 and is
                                // logged as name:<chars 36 to 99>[100], while a 10-character value
                                // gives Max(0, -54) = 0 and is logged whole.
                                int truncateStart = Math.Max(0, valstr.Length - 64);
                                asw.AppendFormat("\n{0}:{1}[{2}]", v.Name, valstr.Substring(truncateStart), valstr.Length);
                            }
                        }
                    }
                    LogManager.Instance.LogInfo(asw.ToString(), false);

                    int webResponseCode = (int)response.StatusCode;
                    if (webResponseCode > 0)
                    {
                        rest_response_code = webResponseCode;
                    }
                    // Completed means an HTTP response arrived, whatever its status; transport
                    // failures arrive as Error and timeouts as TimedOut.
                    if (response.ResponseStatus == ResponseStatus.Completed)
                    {
                        // The range is inclusive at both ends, so 200, 204 and 300 go to success
                        // while 301 or 404 go to failure; a status of 0 leaves the code at -1 and
                        // also fails.
                        if (rest_response_code >= 200 && rest_response_code <= 300)
                        {
                            success(response.Content);
                        }
                        else
                        {
                            // Exceptions thrown by the caller's failure handler for an HTTP error
                            // status are logged and swallowed here, inside the RestSharp callback.
                            try
                            {
                                failure((int) response.StatusCode, response.Content);
                            }
                            catch (Exception ex)
                            {
                                LogManager.Instance.LogError("Exception happened in failure action of DoExecuteRequest : ", ex.Message);
                            }
                        }
                    }
                    else if (response.ResponseStatus == ResponseStatus.Error)
                    {
                        if (response.ErrorException != null)
                        {
                            // A proxy authentication failure is recognised only by 407 appearing
                            // in the exception message; it is logged and then reported like any
                            // other error, as -1.
                            if (response.ErrorException.Message.Contains("407"))
                            {
                                LogManager.Instance.LogError("Proxy auth error event");
                            }
                        }
                        failure(-1, response.ErrorMessage);
                    }
                    else if (response.ResponseStatus == ResponseStatus.TimedOut)
                    {
                        // Codes -1, -2 and -3 are local to this class (transport error, timeout,
                        // WebException), and none of them overlaps a real HTTP status.
                        failure(-2, "Request timed out");
                    }
                }
                catch (WebException we)
                {
                    failure(-3, we.Message);
                }

                // Metrics are sent in a separate try after the callbacks, so a metrics failure is
                // logged and never changes what success or failure received.
                try
                {
                    var measurements = new List<KeyValuePair<string, double>>()
                    {
                        new KeyValuePair<string, double>("rest_response_code", rest_response_code),
                        new KeyValuePair<string, double>("rest_latency", latency)
                    };
                    var dimensions = new List<KeyValuePair<string, string>>()
                    {
                        new KeyValuePair<string, string>("rest_request_id", rest_request_id),
                        new KeyValuePair<string, string>("rest_endpoint", client.BaseUrl.ToString()),
                        new KeyValuePair<string, string>("rest_path", request.Resource),
                        new KeyValuePair<string, string>("rest_method", request.Method.ToString())
                    };
                    MetricsManager.Instance.SendCustomEvent(MetricsManagerEventType.APIResponse, dimensions, measurements);
                }
                catch (Exception ex)
                {
                    LogManager.Instance.LogError("Could not send custom event in Metrics manager : ", ex.Message);
                }
            });
        }

        /// <summary>
        /// Applies the same Completed, Error and TimedOut mapping as the send callback, comparing
        /// HttpStatusCode values from 200 to 300, but with no logging or metrics and with
        /// exceptions from failure discarded.
        /// </summary>
        private void ProcesResponse(Action<string> success, Action<int, String> failure, IRestResponse response)
        {
            if (response.ResponseStatus == ResponseStatus.Completed)
            {
                if (response.StatusCode >= HttpStatusCode.OK &&
                    response.StatusCode <= HttpStatusCode.MultipleChoices)
                {
                    success(response.Content);
                }
                else
                {
                    try
                    {
                        failure((int) response.StatusCode, response.Content);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            else if (response.ResponseStatus == ResponseStatus.Error)
            {
                failure(-1, response.ErrorMessage);
            }
            else if (response.ResponseStatus == ResponseStatus.TimedOut)
            {
                failure(-2, "Request timed out");
            }
        }


        private Method GetRequestMethod(int method)
        {
            switch (method)
            {
                case METHOD_GET:
                    return Method.GET;
                case METHOD_POST:
                    return Method.POST;
                case METHOD_PUT:
                    return Method.PUT;
                case METHOD_DELETE:
                    return Method.DELETE;
                default:
                    throw new ArgumentException("Unknown Rest Request type : " + method);
            }
        }

        private void SetRequestHeaders(IRestRequest request, IDictionary<string, string> extraHeaders)
        {
            // Every request built through CreateRequest asks for JSON before the caller's headers
            // are added.
            request.AddParameter("Accept", "application/json", ParameterType.HttpHeader);
            if (extraHeaders != null)
            {
                foreach (KeyValuePair<string, string> entry in extraHeaders)
                {
                    request.AddParameter(entry.Key, entry.Value, ParameterType.HttpHeader);
                }
            }
        }

        private void SetURLSegmentParameters(IRestRequest request, IDictionary<string, object> urlParams)
        {
            if (urlParams != null)
            {
                foreach (KeyValuePair<string, object> paramEntry in urlParams)
                {
                    request.AddParameter(paramEntry.Key, paramEntry.Value, ParameterType.UrlSegment);
                }
            }
        }

        private void SetRequestParameters(IRestRequest request, IDictionary<string, object> httpParams)
        {
            if (httpParams != null)
            {
                foreach (KeyValuePair<string, object> paramEntry in httpParams)
                {
                    // List values expand into repeated key[] parameters, so ids = [1, 2] becomes
                    // ids[]=1 and ids[]=2; any other value is added once under the plain key.
                    if (paramEntry.Value is IList)
                    {
                        IList list = (IList) paramEntry.Value;
                        foreach (var item in list)
                        {
                            request.AddParameter(paramEntry.Key + "[]", item);
                        }
                    }
                    else
                    {
                        request.AddParameter(paramEntry.Key, paramEntry.Value);
                    }
                }
            }
        }

        /// <summary>
        /// Flattens JSON into bracket-style form fields by recursion: object members become
        /// name[key], array items become name[], and any other token is added as its text. The keys
        /// attachment and client_logs are skipped at every level of nesting.
        /// </summary>
        public static void JsonToFormData(IRestRequest request, JToken token, String name)
        {
            switch (token.Type)
            {
                case JTokenType.Object:
                    foreach (var pair in (JObject) token)
                    {
                        if (pair.Key == "attachment" || pair.Key == "client_logs")
                        {
                            continue;
                        }
                        JsonToFormData(request, pair.Value, String.Format("{0}[{1}]", name, pair.Key));
                    }
                    break;
                case JTokenType.Array:
                    foreach (var child in token)
                    {
                        JsonToFormData(request, child, name + "[]");
                    }
                    break;
                default:
                    request.AddParameter(name, token.ToString());
                    break;
            }
        }

        /// <summary>
        /// Uses only the root's first property, whose name becomes the field prefix:
        /// {"feedback":{"text":"hi","tags":["a","b"]}} yields feedback[text]=hi, feedback[tags][]=a
        /// and feedback[tags][]=b. Any later root properties are ignored.
        /// </summary>
        public static void JsonToFormData(IRestRequest request, JObject root)
        {
            var first = (JProperty) root.First;
            // Enumerating a JProperty yields its single value token, so this loop runs once.
            foreach (var token in first)
            {
                JsonToFormData(request, token, first.Name);
            }
        }

        private void SetRequestBody(IRestRequest request, DataFormat requestType, string requestBody)
        {
            // A null body adds nothing, and the request goes out without a body.
            if (requestBody != null)
            {
                // The prefixes are matched exactly from the first character, so only compact JSON
                // that begins with one of these root keys is sent as form data; the same object
                // with leading whitespace goes out as raw JSON.
                if (requestBody.StartsWith("{\"text_message\":") ||
                    requestBody.StartsWith("{\"chat_room_message\":") ||
                    requestBody.StartsWith("{\"text_conversation\":") ||
                    requestBody.StartsWith("{\"feedback\":"))
                {
                    JsonToFormData(request, JObject.Parse(requestBody));
                }
                else
                {
                    // All other bodies are sent raw, with an application/json or application/xml
                    // content type chosen from requestType.
                    request.RequestFormat = requestType;
                    var formtype = requestType == DataFormat.Json ? "application/json" : "application/xml";
                    request.AddParameter(formtype, requestBody, ParameterType.RequestBody);
                }
            }
        }
    }
}
