/*
 * Sends REST calls through RestSharp and downloads through a cookie-aware web client, using one
 * process-wide instance. Init sets DefaultUrl and a cookie container carrying the session token
 * cookie, and every later request and download reads that container when it is sent. Each Execute
 * overload makes a client and builds a request with headers, URL segments and either form
 * parameters or a body. It then passes the request to DoExecuteRequest, which wraps the failure
 * callback with a one-time token refresh on 401. DoExecuteRequestWithTokenRetry sends
 * asynchronously, maps the outcome to success or a failure code, and sends a latency metric for
 * each response.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using RenveDex.Events;
using RenveDex.Helpers;
using RenveDex.Models;
using RestSharp;
using RestSharp.Authenticators;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace RenveDex.Managers
{
    public class RestRequestManager : IRestRequestManager
    {
        /// <summary>
        /// Callers pass these codes as the method argument; GetRequestMethod maps them to RestSharp
        /// methods and rejects any other value with ArgumentException.
        /// </summary>
        public const int METHOD_GET = 1;
        public const int METHOD_POST = 2;
        public const int METHOD_PUT = 3;
        public const int METHOD_DELETE = 4;

        // The method codes above by the operation the repositories perform.
        public enum RestOperation { Read = METHOD_GET, Create = METHOD_POST, Update = METHOD_PUT, Remove = METHOD_DELETE }

        /// <summary>
        /// The body overload casts these values straight to RestSharp's DataFormat, so they must
        /// match its Json and Xml members; other values are rejected before the cast.
        /// </summary>
        public const int REQUEST_TYPE_JSON = 0;
        public const int REQUEST_TYPE_XML = 1;

        private static IRestRequestManager _instance;
        private static IRestClient _mockRestClient;

        /// <summary>
        /// Read from settings once, when the instance is constructed.
        /// </summary>
        private readonly string tokenCookieName = ConfigManager.AppSettings.TokenCookieName;

        public Uri DefaultUrl { get; set; }

        public string UserAgent
        {
            get
            {
                return SystemHelper.Instance.UserAgent;
            }
        }

        public CookieContainer CookieContainer { get; set; }
        /// <summary>
        /// Fetched from the credentials manager on every read, so it reflects the latest saved
        /// token.
        /// </summary>
        public string AuthToken
        {
            get
            {
                return CredentialsManager.Instance.GetCredentials();
            }
        }

        /// <summary>
        /// Used for HTTP basic authentication only when both are non-null.
        /// </summary>
        private string  _userName;
        private string _password;

        public static IRestRequestManager Instance
        {
            get
            {
                if (_instance == null)
                {

                    _instance = new RestRequestManager();
                    // Set only when the real instance is first built; it applies process-wide, and
                    // installing a mock with SetMock skips it.
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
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

        /// <summary>
        /// While this is set, every call to CreateRestClient returns this same client object.
        /// </summary>
        public static void SetMockRestClient(IRestClient mock)
        {
            _mockRestClient = mock;
        }

        public static void ResetMockRestClient()
        {
            _mockRestClient = null;
        }

        private RestRequestManager()
        {

        }

        public void Init(string sessionToken)
        {
            // Process-wide limit on concurrent connections per host.
            ServicePointManager.DefaultConnectionLimit = 20;
            // DefaultUrl must be set here before ExecuteDirect or any overload without an explicit
            // URL is used.
            DefaultUrl = new Uri(ConfigManager.AppSettings.relay_url);

            CookieContainer = new CookieContainer();

            // With no endpoint given, this replaces the container just created with one holding
            // the token cookie for each known endpoint.
            SetAuthToken(sessionToken);
        }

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

        public void SetAuthToken(string token, Uri uriEndpoint = null)
        {
            // An empty token is only logged; the cookies are still written with an empty value and
            // the empty token is saved.
            if (String.IsNullOrEmpty(token))
            {
                LogManager.Instance.LogWarning("RestRequestManager::SetAuthToken Provided an invalid session token");
            }

            CookieContainer = GetCookieContainerWithToken(token, uriEndpoint);

            // Set credentials in protected storage
            using (var credentials = new Credentials(token)) {
                // SaveCredentials copies the token, so disposing this object at the end of the
                // using block leaves the stored copy intact.
                CredentialsManager.Instance.SaveCredentials(credentials);
            }
        }

        private CookieContainer GetCookieContainerWithToken(string token, Uri uriEndpoint = null)
        {
            CookieContainer cookieContainer = null;
            
            LogManager.Instance.LogInfo("SetAuthToken= ", string.IsNullOrEmpty(token) ? "<empty>" : "<redacted>", true);

            // Without an endpoint, the token cookie goes into a fresh container for every Endpoint
            // value that has a URI, so any cookies held before are dropped; with an endpoint, the
            // cookie is added to the current container.
            if (uriEndpoint == null)
            {
                cookieContainer = new CookieContainer();

                foreach (Endpoint type in Enum.GetValues(typeof(Endpoint)))
                {
                    var endpointUri = EndpointManager.Instance.GetUri(type);

                    if (endpointUri != null)
                    {
                        cookieContainer.Add(endpointUri, new Cookie
                        {
                            Name = tokenCookieName,
                            Value = token
                        });
                    }
                }
            }
            else
            {
                // Adding a cookie with the same name for the same URI replaces the earlier one in
                // a CookieContainer.
                cookieContainer = CookieContainer ?? new CookieContainer();

                cookieContainer.Add(uriEndpoint, new Cookie
                {
                    Name = tokenCookieName,
                    Value = token
                });
            }

            JwtTokenDecoder.LogDecodedToken(LogManager.Instance, token);

            return cookieContainer;
        }

        public void UnsetAuthToken()
        {
            // Matching token cookies returned for the relay URL get an empty value instead of
            // being removed; cookies scoped to other endpoints are not returned for that URL.
            var cookieContainer = CookieContainer;

            if (cookieContainer != null)
            {
                foreach (Cookie cookie in cookieContainer.GetCookies(new Uri(ConfigManager.AppSettings.relay_url)))
                {
                    if (tokenCookieName.Equals(cookie.Name))
                    {
                        cookie.Value = string.Empty;
                    }
                }
            }
        }

        public void ClearCookies()
        {
            // Requests take the container when they are sent, so later requests go out with no
            // cookies.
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

        public void Execute(
            string resourceUrl,
            int method,
            IDictionary<string, string> headers,
            IDictionary<string, object> urlSegmentParameters,
            IDictionary<string, object> httpParams,
            Action<string> success,
            Action<int, string> failure
            )
        {
            // Form-parameter variant bound to DefaultUrl.
            Execute(this.DefaultUrl, resourceUrl, method, headers, urlSegmentParameters,
                    httpParams, success, failure);
            
        }

        public void Execute(
            Uri url,
            string resourceUrl,
            int method,
            IDictionary<string, string> headers,
            IDictionary<string, object> urlSegmentParameters,
            IDictionary<string, object> httpParams,
            Action<string> success,
            Action<int, string> failure
        )
        {
            // Each request gets its own client unless a mock client is installed.
            var client = this.CreateRestClient();
            var request = this.SetupRequest(url, client, method, resourceUrl, headers, urlSegmentParameters);
            
            // Form parameters are added after headers and URL segments.
            this.SetRequestParameters(request, httpParams);
            this.DoExecuteRequest(client, request, success, failure);
        }

        public void ExecuteDirect(string resourceUrl, int method, Action<string> success, Action<int, string> failure)
        {
            // Unlike Execute, this sends no Accept header, no extra headers, no basic
            // authentication and no parameters, but it still goes through the 401 refresh
            // handling.
            IRestClient client = this.CreateRestClient();
            var request = this.SetupDirectRequest(client, method, resourceUrl);
            DoExecuteRequest(client, request, success, failure);
        }

        private IRestRequest SetupDirectRequest(IRestClient client, int method, string resourceUrl)
        {
            client.BaseUrl = this.DefaultUrl;

            if(UserAgent != null)
            {
                client.UserAgent = UserAgent;
            }

            return new RestRequest(GetRequestMethod(method))
            {
                Resource = resourceUrl
            };
        }

        public void Execute(
            string resourceUrl,
            int method,
            IDictionary<string, string> headers,
            IDictionary<string, object> urlSegmentParameters,
            int requestBodyType,
            string requestBody,
            Action<string> success,
            Action<int, string> failure
        )
        {
            Execute(DefaultUrl, resourceUrl, method, headers, urlSegmentParameters, requestBodyType, requestBody, success, failure);
        }

        public void Execute(
            Uri url,
            string resourceUrl,
            int method,
            IDictionary<string, string> headers,
            IDictionary<string, object> urlSegmentParameters,
            int requestBodyType,
            string requestBody,
            Action<string> success,
            Action<int, string> failure
        )
        {
            IRestClient client = this.CreateRestClient();
            var request = this.SetupRequest(url, client, method, resourceUrl, headers, urlSegmentParameters);

            // The check comes after the request is built but before anything is sent, so an
            // unknown type throws to the caller synchronously and no callback runs.
            if ((requestBodyType != REQUEST_TYPE_JSON) && (requestBodyType != REQUEST_TYPE_XML))
            {
                throw new ArgumentException("Unknown request body type: " + requestBodyType);
            }

            SetRequestBody(request, (DataFormat)requestBodyType, requestBody);
            DoExecuteRequest(client, request, success, failure);
        }

        private IRestRequest SetupRequest(
            Uri url,
            IRestClient client,
            int method,
            string resourceUrl,
            IDictionary<string, string> headers,
            IDictionary<string, object> urlSegmentParameters)
        {
            // The client's base URL is set per call, and the resource path is appended to it.
            client.BaseUrl = url;
            
            return CreateRequest(client, method, resourceUrl, headers, urlSegmentParameters);
        }

        private IRestRequest CreateRequest(
            IRestClient client, 
            int method, 
            string resourceUrl, 
            IDictionary<string, string> headers, 
            IDictionary<string, object> urlSegmentParameters)
        {
            // Basic auth is attached only when both values were set through
            // SetBasicAuthCredentials.
            if (_userName != null && _password != null)
            {
                client.Authenticator = new HttpBasicAuthenticator(_userName, _password);
            }

            if(UserAgent != null)
            {
                client.UserAgent = UserAgent;
            }

            var request = new RestRequest(GetRequestMethod(method))
            {
                Resource = resourceUrl
            };

            // Headers go first, then URL segments, so the Accept header always precedes caller
            // headers.
            this.SetRequestHeaders(request, headers);
            this.SetURLSegmentParameters(request, urlSegmentParameters);
            
            return request;
        }

        /// <summary>
        /// With an identity session, a 401 triggers one token refresh and one more attempt; the second
        /// attempt uses the plain failure callback, so a second 401 is reported instead of looping.
        /// Without a session the 401 goes to the failure callback. The token endpoint is excluded
        /// because refreshing it would recurse.
        /// </summary>
        private void DoExecuteRequest(IRestClient client, IRestRequest request, Action<string> success, Action<int, string> failure)
        {
            DoExecuteRequestWithTokenRetry(client, request, success, (statusCode, content) => {
                // The resource is compared exactly with /tokens; the retry resends the same
                // request object on the same client.
                if (statusCode == 401 && !string.Equals(request.Resource, "/tokens") && UserManager.Instance.IdentitySession != null)
                {
                    Token.Refresh(
                        () =>
                        {
                            this.DoExecuteRequestWithTokenRetry(client, request, success, failure);
                        },
                        error =>
                        {
                            // A failed refresh reports the refresh error's code and message
                            // instead of the original 401.
                            failure(error.Code, error.Message);
                        });
                } else
                {

                    failure(statusCode, content);
                }
            });
        }

        private void DoExecuteRequestWithTokenRetry(IRestClient client, IRestRequest request, Action<string> success, Action<int, string> failure)
        {
            // Proxy and cookies are read at send time, so a change to CookieContainer affects
            // requests sent afterwards, including the retry.
            client.Proxy = ProxyHelper.GetWebProxy(client.BaseUrl);
            client.CookieContainer = CookieContainer;

            LogManager.Instance.LogInfo("RestRequestManager: ", request.Method, " ", client.BaseUrl, request.Resource);
            // For the token endpoint only, the number of cookies being sent is logged.
            if (request.Resource == "/tokens")
            {

                LogManager.Instance.LogInfo("cc count= " , client.CookieContainer.Count, false);
                client.CookieContainer.GetCookies(client.BaseUrl);
            }

            // Latency runs from just before dispatch until the callback runs.
            var sw = Stopwatch.StartNew();

            client.ExecuteAsync(request, (response, handle) =>
            {
                sw.Stop();
                double restLatency = sw.Elapsed.TotalMilliseconds;
                // Stays -1 unless a positive status code arrives, so a transport error with a zero
                // status is reported as -1 in metrics.
                int restResponseCode = -1;
                string restRequestId = null;
                try
                {
                    StringBuilder msg = new StringBuilder();
                    msg.AppendFormat("RestRequestManager: {0} {1}{2} {3} {4} ms", request.Method, client.BaseUrl, request.Resource, (int)response.StatusCode, restLatency);
                    if (response != null)
                    {
                        foreach (Parameter parameter in response.Headers)
                        {
                            if (parameter != null && !string.IsNullOrWhiteSpace(parameter.Name) && parameter.Value != null)
                            {
                                string value = parameter.Value.ToString();
                                // Either header name supplies the request id used as a metrics
                                // dimension; if both appear, the later one wins.
                                if (parameter.Name == "x-amzn-RequestId" || parameter.Name == "x-request-id")
                                {
                                    restRequestId = value;
                                }
                                // Only the last 64 characters of each header value are logged,
                                // followed by its full length; a 100-character value logs
                                // characters 36 to 99 and [100].
                                int start = Math.Max(0, value.Length - 64);
                                msg.AppendFormat("\n{0}:{1}[{2}]", parameter.Name, value.Substring(start), value.Length);
                            }
                        }
                    }
                    LogManager.Instance.LogInfo(msg.ToString(), false);
                    int responseCode = (int)response.StatusCode;
                    if (responseCode > 0)
                    {
                        restResponseCode = responseCode;
                    }
                    var responseContent = response.Content;
                    if (response.ResponseStatus == ResponseStatus.Completed)
                    {
                        // The range is inclusive, so a 300 response counts as success.
                        if (restResponseCode >= 200 && restResponseCode <= 300)
                        {
                            success(response.Content);
                        }
                        else
                        {
                            // A proxy refusing the request answers with a completed 407.
                            if (restResponseCode == 407)
                            {
                                EventManager.Instance.Send(new ProxyAuthErrorEvent());
                            }
                            // Exceptions from the failure callback, including the refresh wrapper,
                            // are logged and swallowed here, so they neither reach the outer
                            // catches nor skip the metrics.
                            try
                            {
                                failure((int)response.StatusCode, response.Content);
                            } catch (Exception ex)
                            {
                                LogManager.Instance.LogError("Exception happened in failure action of DoExecuteRequest : ", ex.Message);
                            }
                        }
                    }
                    else if (response.ResponseStatus == ResponseStatus.Error)
                    {
                        // Certificate issuers and expiry dates are logged to help diagnose
                        // transport errors.
                        if (client.ClientCertificates != null)  // Check if there are any Client certs in the client  parameter
                        {
                            foreach (X509Certificate cert in client.ClientCertificates)
                            {
                                LogManager.Instance.LogError(string.Format("RestRequestManager::DoExecuteRequestWithTokenRetry::Errorstate - certificate name:{0} expiration:{1}.", cert.Issuer, cert.GetExpirationDateString()));
                            }
                        }
                        if (response.ErrorException != null && response.ErrorException.Message != null)
                        {
                            // A proxy authentication failure as a transport error is recognized by
                            // "407" in the exception text, and it raises an event as well as the
                            // normal -1 failure.
                            if (response.ErrorException.Message.Contains("407"))
                            {
                                EventManager.Instance.Send(new ProxyAuthErrorEvent());
                            }
                        }

                        // Transport errors report -1 and timeouts -2; a response status other than
                        // Completed, Error or TimedOut reaches neither callback.
                        failure(-1, response.ErrorMessage);
                    }
                    else if (response.ResponseStatus == ResponseStatus.TimedOut)
                    {
                        failure(-2, "Request timed out");
                    }
                }
                catch (WebException webEx)
                {
                    // A WebException or NullReferenceException thrown inside the block, including
                    // from the success callback, becomes failure code -3 or -4; other exception
                    // types are not caught here.
                    var webValue = webEx.Message;
                    failure(-3, webEx.Message);
                }
                catch (NullReferenceException nullReferenceEx)
                {
                    var nullReferenceValue = nullReferenceEx.Message;
                    failure(-4, nullReferenceEx.Message);
                }
                // Metrics are sent after every response, whichever callback ran, and an error here
                // is logged rather than thrown.
                try
                {
                    // Send performance event
                    List<KeyValuePair<string, double>> metrics = new List<KeyValuePair<string, double>>()
                    {
                        new KeyValuePair<string, double>("rest_response_code", restResponseCode),
                        new KeyValuePair<string, double>("rest_latency", restLatency)
                    };
                    // The request id may be null when neither header was present.
                    List<KeyValuePair<string, string>> dimensions = new List<KeyValuePair<string, string>>()
                    {
                        new KeyValuePair<string, string>("rest_request_id", restRequestId),
                        new KeyValuePair<string, string>("rest_endpoint", client.BaseUrl.Host),
                        new KeyValuePair<string, string>("rest_path", request.Resource),
                        new KeyValuePair<string, string>("rest_method", request.Method.ToString())
                    };
                    MetricsManager.Instance.SendCustomEvent(MetricsManagerEventType.APIResponse, dimensions, metrics);
                }
                catch (Exception ex)
                {
                    LogManager.Instance.LogError("Could not send custom event in Metrics manager : ", ex.Message);
                }
            });
        }

        private Method GetRequestMethod(int method)
        {
            switch(method)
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
            // Accept is always JSON; a caller header with the same name is added as another
            // parameter, not a replacement.
            request.AddParameter("Accept", "application/json", ParameterType.HttpHeader);

            if (extraHeaders != null)
            {
                foreach (var header in extraHeaders)
                {
                    request.AddParameter(header.Key, header.Value, ParameterType.HttpHeader);
                }
            }
        }

        private void SetURLSegmentParameters(IRestRequest request, IDictionary<string, object> urlParams)
        {
            if (urlParams != null)
            {
                foreach(var urlParam in urlParams)
                {
                    // UrlSegment values fill {name} placeholders in the resource; /users/{id} with
                    // id=5 becomes /users/5.
                    request.AddParameter(urlParam.Key, urlParam.Value, ParameterType.UrlSegment);
                }
            }
        }

        private void SetRequestParameters(IRestRequest request, IDictionary<string, object> httpParams)
        {
            if (httpParams != null)
            {
                foreach (var httpParam in httpParams)
                {
                    // A list value becomes repeated key[] parameters, so ids=[1,2] gives ids[]=1
                    // and ids[]=2; strings are not IList and are added once.
                    IList pa = httpParam.Value as IList;
                    if (pa != null)
                    {
                        foreach (object v in pa)
                        {
                            request.AddParameter(httpParam.Key + "[]", v);
                        }   
                    }
                    else
                    {
                        request.AddParameter(httpParam.Key, httpParam.Value);
                    }
                }
            }
        }

        public static void AttachFile(IRestRequest request, string name, string filePath, string contentType)
        {
            // A missing file is skipped silently, leaving the request without that attachment.
            if (!System.IO.File.Exists(filePath)) 
            {
                return;
            }

            try
            {
                byte[] fileBytes = null;
                // FileShare.ReadWrite lets the file be read while another writer still has it
                // open.
                using (var reader = new System.IO.FileStream(filePath, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite))
                {
                    fileBytes = new byte[reader.Length];
                    reader.Read(fileBytes, 0, fileBytes.Length);
                }

                if (fileBytes != null)
                {
                    // The form field name is the caller's name followed by [attachment].
                    request.AddFile(name + "[attachment]", fileBytes, System.IO.Path.GetFileName(filePath), contentType);
                }
            }
            catch (System.IO.IOException ex)
            {
                // Only IOException is caught; other errors propagate to the caller.
                LogManager.Instance.LogError("RestRequestManager.AttachFile could not add file to request : exception ", ex.Message);
            }
        }

        public static void JsonToFormData(IRestRequest request, JToken token, string name)
        {
            // Flattens JSON into bracket-named form fields: text_message with body hi and tags [a,
            // b] yields text_message[body]=hi, text_message[tags][]=a and text_message[tags][]=b.
            switch (token.Type)
            {
                case JTokenType.Object:
                    foreach (KeyValuePair<String, JToken> entry in (JObject)token)
                    {
                        // An attachment entry must be an object with file_name and content_type;
                        // it becomes a file part named after the parent key instead of a field.
                        if (entry.Key == "attachment")
                        {
                            AttachFile(request, name, entry.Value["file_name"].ToString(), entry.Value["content_type"].ToString());
                        }
                        else if (entry.Key == "client_logs")
                        {
                            // Add CLC.
                            LogHelper.GetCurrentLogFile();
                            byte[] compressedLogFile = LogHelper.CollectClientLog();
                            // If no log could be collected, the key is skipped without adding
                            // anything.
                            if (compressedLogFile != null)
                            {
                                request.AddFile(name + "[client_logs]", compressedLogFile, "ClientLogFiles.gz", "application/octet-stream");
                            }
                        }
                        else
                        {
                            JsonToFormData(request, entry.Value, string.Format("{0}[{1}]", name, entry.Key));
                        }
                    }
                    break;
                case JTokenType.Array:
                    foreach (JToken element in token)
                    {
                        JsonToFormData(request, element, name + "[]");
                    }
                    break;
                default:
                    // Scalars are added using the token's ToString text.
                    request.AddParameter(name, token.ToString());
                    break;
            }
        }

        public static void JsonToFormData(IRestRequest request, JObject root)
        {
            // Only the root's first property is converted; its name becomes the prefix for every
            // field, and any further root properties are ignored.
            JProperty first = (JProperty)root.First;

            // Enumerating a JProperty yields its single value.
            foreach (JToken child in first)
            {
                JsonToFormData(request, child, first.Name);
            }
        }

        private void SetRequestBody(IRestRequest request, RestSharp.DataFormat requestType, string requestBody)
        {
            // A null body sends no body at all.
            if (requestBody != null)
            {
                // These prefixes must appear exactly at the start, with no leading whitespace, for
                // the body to be sent as form data; any other body goes as raw JSON or XML.
                if (requestBody.StartsWith("{\"text_message\":") ||
                    requestBody.StartsWith("{\"chat_room_message\":") ||
                    requestBody.StartsWith("{\"text_conversation\":") ||
                    requestBody.StartsWith("{\"feedback\":"))
                {
                    var jobject = JObject.Parse(requestBody);
                    JsonToFormData(request, jobject);
                }
                else
                {
                    request.RequestFormat = requestType;
                    string contentType = (requestType == RestSharp.DataFormat.Json) ? "application/json" : "application/xml";

                    // For a RequestBody parameter, RestSharp uses the name as the content type.
                    request.AddParameter(contentType, requestBody, ParameterType.RequestBody);
                }
            }
        }

        public IDisposable DownloadFile(Uri resourceUrl, string filePath,
            Action<long, long, double> process, Action<bool> success,
            Action<bool, Exception> error,
            TimeSpan interval = default(TimeSpan))
        {
            long oldReceivedBytes = 0;
            // The download uses the cookie container as it is at call time.
            WebClientEx webClient = new WebClientEx(CookieContainer);
            webClient.DownloadFileCompleted += (o, e) =>
            {
                if (!e.Cancelled && e.Error == null)
                {
                    success(true);
                }
                else
                {
                    // Cancellation and errors both go to the error callback, and the cancelled
                    // flag tells them apart.
                    error(e.Cancelled, e.Error);
                }
            };
            webClient.DownloadProgressChanged += (o, e) => 
            {
                Stopwatch sw = (Stopwatch)e.UserState;
                System.TimeSpan ts = sw.Elapsed;
                // With the default zero interval, every progress event is reported. The third
                // value is estimated seconds remaining: with 1000 bytes total, 400 received, 200
                // at the last report and 2 seconds elapsed, the rate is 100 bytes/s and the
                // estimate is 6 s. If no bytes arrived since the last report, the division gives
                // infinity.
                if (sw.Elapsed > interval)
                {
                    process(e.BytesReceived, e.TotalBytesToReceive, (e.TotalBytesToReceive - e.BytesReceived) / ((e.BytesReceived - oldReceivedBytes) / ts.TotalSeconds));
                    oldReceivedBytes = e.BytesReceived;
                    sw.Restart();
                }
            };
            // The stopwatch travels as the user state, so each progress event reads and restarts
            // the same timer.
            webClient.DownloadFileAsync(resourceUrl, filePath, Stopwatch.StartNew());

            // The web client is returned so the caller can dispose it.
            return webClient;
        }

        public IDisposable DownloadData(Uri resourceUrl,
            Action<long, long, double> process, Action<byte[]> success,
            Action<bool, Exception> error,
            TimeSpan interval = default(TimeSpan))
        {
            long oldReceivedBytes = 0;
            WebClientEx webClient = new WebClientEx(CookieContainer);
            // Progress and completion are handled as in DownloadFile, but success receives the
            // downloaded bytes in memory.
            webClient.DownloadDataCompleted += (o, e) =>
            {
                if (!e.Cancelled && e.Error == null)
                {
                    success(e.Result);
                }
                else
                {
                    error(e.Cancelled, e.Error);
                }
            };
            webClient.DownloadProgressChanged += (o, e) =>
            {
                Stopwatch sw = (Stopwatch)e.UserState;
                System.TimeSpan ts = sw.Elapsed;
                if (sw.Elapsed > interval)
                {
                    process(e.BytesReceived, e.TotalBytesToReceive, (e.TotalBytesToReceive - e.BytesReceived) / ((e.BytesReceived - oldReceivedBytes) / ts.TotalSeconds));
                    oldReceivedBytes = e.BytesReceived;
                    sw.Restart();
                }
            };
            webClient.DownloadDataAsync(resourceUrl, Stopwatch.StartNew());

            return webClient;
        }
    }

}
