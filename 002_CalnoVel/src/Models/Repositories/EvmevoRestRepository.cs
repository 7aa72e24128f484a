/*
 * Sends REST requests for any model type that carries resource info, and wraps server failures in
 * an error object that can be queried. Every repository method follows the same path. It looks up
 * the host and URL template for T, expands the model's URL bindings into a parameter dictionary,
 * picks the HTTP verb and, for writes, serializes the model as a JSON body. It then hands
 * everything to the shared RestRequestManager with two local callbacks. On success the response is
 * turned into a T, a list of T, or passed on as raw text; on failure the code and response text go
 * into EvmevoRestRepositoryError, whose JSON-based checks must run before ShowGeneralError
 * replaces Message.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using EventManager = RenveDex.Managers.EventManager;
using RenveDex.Events;
using CalnoVel.Managers;
using CalnoVel.Models.Serialization;

namespace CalnoVel.Models.Repositories
{
    /// <summary>
    /// Holds no state of its own: each method reads its routing from EvmevoSerialization, issues
    /// one request and returns nothing, so results reach the caller only through the ok and error
    /// callbacks.
    /// </summary>
    public class EvmevoRestRepository<T> : IEvmevoRepository<T> where T : EvmevoModel
    {
        #region Constants
        // ReSharper disable once InconsistentNaming
        private const string HEADER_JUG_SESSION_ID = "X-Session-ID";
        #endregion

        
        #region Create

        public void Create(T model, Action<T> ok, Action<IEvmevoRepositoryError> error, bool useSessionID = true)
        {
            // Throws ArgumentException before any request is made if T carries no resource info.
            var resourceInfo = EvmevoSerialization.Instance.GetResourceInfo<T>();

            // When useSessionID is false, null is passed instead of a header dictionary.
            var headers = useSessionID ? GetHeaderOfSessionId() : null;
            // Bindings come from T's resource info, so the model's property values fill the
            // placeholders in ResourceURL.
            var urlParams = EvmevoSerialization.Instance.ExpandURLParameterBindings(model);
            const int method = (int)RestRequestManager.HTTPVerb.HTTPVerbPost;
            // The whole model becomes the JSON body of the POST.
            var ans = EvmevoSerialization.Instance.ToWire(model);

            // Because of the null-conditional call, a null ok skips the whole invocation,
            // including deserializing the response; the other methods call ok directly, so there
            // it must not be null.
            void InvokeOk(string ret) => ok?.Invoke(EvmevoSerialization.Instance.FromWire<T>(ret));
            // A null error callback is allowed everywhere; Code is passed through unchanged, so
            // the classifiers on EvmevoRestRepositoryError see exactly what the request manager
            // reported.
            void InvokeError(int errorCode, string message) => error?.Invoke(new EvmevoRestRepositoryError { Code = errorCode, Message = message});

            // Arguments in order: host, URL template, verb, headers, URL bindings, content type,
            // serialized body, then the two callbacks.
            RestRequestManager.Instance.Execute(resourceInfo.ResourceHost, resourceInfo.ResourceURL, method, headers, urlParams, RestRequestManager.REQUEST_TYPE_JSON, ans, InvokeOk, InvokeError);
            
        }

        #endregion

        #region Update

        public void Update(T model, Action<T> ok, Action<IEvmevoRepositoryError> error, bool useSessionID = true)
        {
            var resourceInfo = EvmevoSerialization.Instance.GetResourceInfo<T>();
            // Targets a single resource by appending an id placeholder, so a template "/items"
            // becomes "/items/{id}".
            var resourceURL = resourceInfo.ResourceURL + "/{id}";

            var headers = useSessionID ? GetHeaderOfSessionId() : null;
            var urlParams = EvmevoSerialization.Instance.ExpandURLParameterBindings(model);
            // Written after expansion, so the model's Id replaces any binding that is also named
            // id.
            urlParams["id"] = model.Id;
            const int method = (int)RestRequestManager.HTTPVerb.HTTPVerbPut;
            var ans = EvmevoSerialization.Instance.ToWire(model);

            // ok is invoked without a null check, so callers of Update must supply it.
            void InvokeOk(string ret) => ok.Invoke(EvmevoSerialization.Instance.FromWire<T>(ret));
            void InvokeError(int errorCode, string message) => error?.Invoke(new EvmevoRestRepositoryError { Code = errorCode, Message = message});

            RestRequestManager.Instance.Execute(resourceInfo.ResourceHost, resourceURL, method, headers, urlParams, RestRequestManager.REQUEST_TYPE_JSON, ans, InvokeOk, InvokeError);

        }

        #endregion

        #region Put

        /// <summary>
        /// Sends the same PUT as Update, but to the collection URL without "/{id}", so only the
        /// model's own bindings locate the resource.
        /// </summary>
        public void Put(T model, Action<T> ok, Action<IEvmevoRepositoryError> error, bool useSessionID = true)
        {
            var resourceInfo = EvmevoSerialization.Instance.GetResourceInfo<T>();

            var headers = useSessionID ? GetHeaderOfSessionId() : null;
            var urlParams = EvmevoSerialization.Instance.ExpandURLParameterBindings(model);
            const int method = (int)RestRequestManager.HTTPVerb.HTTPVerbPut;
            var ans = EvmevoSerialization.Instance.ToWire(model);

            void InvokeOk(string ret) => ok.Invoke(EvmevoSerialization.Instance.FromWire<T>(ret));
            void InvokeError(int errorCode, string message) => error?.Invoke(new EvmevoRestRepositoryError { Code = errorCode, Message = message});

            RestRequestManager.Instance.Execute(resourceInfo.ResourceHost, resourceInfo.ResourceURL, method, headers, urlParams, RestRequestManager.REQUEST_TYPE_JSON, ans, InvokeOk, InvokeError);

        }

        #endregion

        #region Delete

        /// <summary>
        /// Chooses among three URL shapes. useModelIdOnly wins whenever it is true, even if
        /// useModel is also true; with both false, the collection URL is used with no bindings at
        /// all.
        /// </summary>
        public void Delete(T model, Action ok, Action<IEvmevoRepositoryError> error, bool useSessionID = true, bool useModelIdOnly = true, bool useModel = false)
        {
            var resourceInfo = EvmevoSerialization.Instance.GetResourceInfo<T>();
            string resourceURL;
            IDictionary<string, object> urlParams = null;

            if (useModelIdOnly)
            {
                resourceURL = resourceInfo.ResourceURL + "/{id}";
                urlParams = EvmevoSerialization.Instance.ExpandURLParameterBindings(model);
                // Same id override as in Update: the model's Id fills the "/{id}" placeholder
                // appended above.
                urlParams["id"] = model.Id;
            }
            else if(useModel)
            {
                urlParams = EvmevoSerialization.Instance.ExpandURLParameterBindings(model);
                resourceURL = resourceInfo.ResourceURL;
            }
            else
            {
                // urlParams stays null here, so the URL template receives no model values.
                resourceURL = resourceInfo.ResourceURL;
            }

            var headers = useSessionID ? GetHeaderOfSessionId() : null;
            const int method = (int)RestRequestManager.HTTPVerb.HTTPVerbDelete;

            // The response body is ignored and ok gets no arguments.
            void InvokeOk(string ret) => ok.Invoke();
            void InvokeError(int errorCode, string message) => error?.Invoke(new EvmevoRestRepositoryError { Code = errorCode, Message = message });

            // No content type or body is given for a delete; the sixth argument is null.
            RestRequestManager.Instance.Execute(resourceInfo.ResourceHost, resourceURL, method, headers, urlParams, null, InvokeOk, InvokeError);

        }


        /// <summary>
        /// Unlike Delete, this always uses the collection URL together with the model's bindings,
        /// and it deserializes the response into T for ok.
        /// </summary>
        public void Remove(T model, Action<T> ok, Action<IEvmevoRepositoryError> error, bool useSessionID = true)
        {
            var resourceInfo = EvmevoSerialization.Instance.GetResourceInfo<T>();

            var urlParams = EvmevoSerialization.Instance.ExpandURLParameterBindings(model);
            var headers = useSessionID ? GetHeaderOfSessionId() : null;
            const int method = (int)RestRequestManager.HTTPVerb.HTTPVerbDelete;

            void InvokeOk(string ret) => ok(EvmevoSerialization.Instance.FromWire<T>(ret));
            void InvokeError(int errorCode, string message) => error?.Invoke(new EvmevoRestRepositoryError { Code = errorCode, Message = message });

            RestRequestManager.Instance.Execute(resourceInfo.ResourceHost, resourceInfo.ResourceURL, method, headers, urlParams, null, InvokeOk, InvokeError);

        }


        #endregion

        #region Load


        /// <summary>
        /// model may be null; then no URL bindings are expanded. queryParams go to the request
        /// unchanged, and the response must parse as a list of T.
        /// </summary>
        public void Load(T model, IDictionary<string, object> queryParams, Action<IList<T>> ok, Action<IEvmevoRepositoryError> error, bool useSessionID = true)
        {
            var resourceInfo = EvmevoSerialization.Instance.GetResourceInfo<T>();

            IDictionary<string, object> urlParams = null;
            if (model != null)
                urlParams = EvmevoSerialization.Instance.ExpandURLParameterBindings(model);
            var headers = useSessionID ? GetHeaderOfSessionId() : null;
            const int method = (int)RestRequestManager.HTTPVerb.HTTPVerbGet;

            void InvokeOk(string ret) => ok.Invoke(EvmevoSerialization.Instance.ListFromWire<T>(ret));
            void InvokeError(int errorCode, string message) => error?.Invoke(new EvmevoRestRepositoryError { Code = errorCode, Message = message });

            RestRequestManager.Instance.Execute(resourceInfo.ResourceHost, resourceInfo.ResourceURL, method, headers, urlParams, queryParams, InvokeOk, InvokeError);

        }



        /// <summary>
        /// Load using post
        /// </summary>
        public void LoadByPost(T model, IDictionary<string, object> queryParams, Action<IList<T>> ok, Action<IEvmevoRepositoryError> error, bool useSessionID = true)
        {
            // Same inputs and list parsing as Load, but the request uses POST; no serialized body
            // is built from the model.
            var resourceInfo = EvmevoSerialization.Instance.GetResourceInfo<T>();

            IDictionary<string, object> urlParams = null;
            if (model != null)
                urlParams = EvmevoSerialization.Instance.ExpandURLParameterBindings(model);
            var headers = useSessionID ? GetHeaderOfSessionId() : null;
            const int method = (int)RestRequestManager.HTTPVerb.HTTPVerbPost;

            void InvokeOk(string ret) => ok.Invoke(EvmevoSerialization.Instance.ListFromWire<T>(ret));
            void InvokeError(int errorCode, string message) => error?.Invoke(new EvmevoRestRepositoryError { Code = errorCode, Message = message });

            RestRequestManager.Instance.Execute(resourceInfo.ResourceHost, resourceInfo.ResourceURL, method, headers, urlParams, queryParams, InvokeOk, InvokeError);

        }



        // If you have an id, you can use this
        public void LoadById(T model, Action<T> ok, Action<IEvmevoRepositoryError> error, bool useSessionID = true)
        {
            // Fetches one resource by id: the model supplies its bindings plus Id, and the
            // response is parsed as a single T.
            var resourceInfo = EvmevoSerialization.Instance.GetResourceInfo<T>();
            var resourceURL = resourceInfo.ResourceURL + "/{id}";

            var headers = useSessionID ? GetHeaderOfSessionId() : null;
            var urlParams = EvmevoSerialization.Instance.ExpandURLParameterBindings(model);
            urlParams["id"] = model.Id;
            const int method = (int) RestRequestManager.HTTPVerb.HTTPVerbGet;

            void InvokeOk(string ret) => ok.Invoke(EvmevoSerialization.Instance.FromWire<T>(ret));
            void InvokeError(int errorCode, string message) => error?.Invoke(new EvmevoRestRepositoryError { Code = errorCode, Message = message });

            RestRequestManager.Instance.Execute(resourceInfo.ResourceHost, resourceURL, method, headers, urlParams, null, InvokeOk, InvokeError);
        }

        // if you have an object and you want to load tthe object with its attributes.
        // The query params is a dictionary used to map the object to be load to a certains server requisites.
        public void Get(T model, IDictionary<string, object> queryParams, Action<T> ok, Action<IEvmevoRepositoryError> error, bool useSessionID = true)
        {
            // Uses the collection URL like Load, but parses the response as a single T rather than
            // a list; model may be null.
            var resourceInfo = EvmevoSerialization.Instance.GetResourceInfo<T>();
            var resourceURL = resourceInfo.ResourceURL;

            var headers = useSessionID ? GetHeaderOfSessionId() : null;
            IDictionary<string, object> urlParams = null;

            if (model != null)
                urlParams = EvmevoSerialization.Instance.ExpandURLParameterBindings(model);

            const int method = (int)RestRequestManager.HTTPVerb.HTTPVerbGet;

            void InvokeOk(string ret) => ok.Invoke(EvmevoSerialization.Instance.FromWire<T>(ret));
            void InvokeError(int errorCode, string message) => error?.Invoke(new EvmevoRestRepositoryError { Code = errorCode, Message = message });

            RestRequestManager.Instance.Execute(resourceInfo.ResourceHost, resourceURL, method, headers, urlParams, queryParams, InvokeOk, InvokeError);
        }


        /// <summary>
        /// Sends the same GET as Get, but ok receives the response text without any
        /// deserialization.
        /// </summary>
        public void GetRaw(T model, IDictionary<string, object> queryParams, Action<string> ok, Action<IEvmevoRepositoryError> error, bool useSessionID = true)
        {
            var resourceInfo = EvmevoSerialization.Instance.GetResourceInfo<T>();
            var resourceURL = resourceInfo.ResourceURL;

            var headers = useSessionID ? GetHeaderOfSessionId() : null;
            IDictionary<string, object> urlParams = null;

            if (model != null)
                urlParams = EvmevoSerialization.Instance.ExpandURLParameterBindings(model);

            const int method = (int)RestRequestManager.HTTPVerb.HTTPVerbGet;

            void InvokeOk(string ret) => ok.Invoke(ret);
            void InvokeError(int errorCode, string message) => error?.Invoke(new EvmevoRestRepositoryError { Code = errorCode, Message = message });

            RestRequestManager.Instance.Execute(resourceInfo.ResourceHost, resourceURL, method, headers, urlParams, queryParams, InvokeOk, InvokeError);
        }



        #endregion

        #region Header

        /// <summary>
        /// Builds a new dictionary on each call, so no two requests share one header instance.
        /// </summary>
        private static Dictionary<string, string> GetHeaderOfSessionId()
        {
            var headers = new Dictionary<string, string>();

            return headers;

        }

        #endregion
    }



    /// <summary>
    /// Carries the numeric code and raw response text of one failed request. Most checks parse
    /// Message as JSON with LitJson, expecting a shape like
    /// {"errors":{"password":[{"code":1002,"success":false,"message":"..."}]}}.
    /// </summary>
    public class EvmevoRestRepositoryError : IEvmevoRepositoryError
    {
        #region Constants

        private const string PasswordKey = "password";
        private const string EmailAddressKey = "emails.address";

        private const string LengthKey = "length";
        private const string SuccessKey = "success";

        private const string ErrorsKey = "errors";
        private const string CodeKey = "code";
        private const string MessageKey = "message";

        private const string BaseKey = "base";
        private const string WhiteListTokenKey = "client_whitelist_token";
        private const string PermissionsKey = "permissions";

        private const string ChatRoomMentionsKey = "chat_room_mentions";
        private const string AttendeesKey = "attendees";

        /// <summary>
        /// Server codes are matched only inside the array under a given key, so the same number
        /// under different keys, such as 1001 under password and under emails.address, means
        /// different things.
        /// </summary>
        private const int RoleCode = 8001;
        private const int RecipientRoleCode = 8002;
        private const int AttachmentCode = 8003;
        private const int RoomForAllCode = 7001;
        private const int RoomForPresentCode = 7002;
        private const int LoginDeviceCode = 3006;
        private const int PaywallCode = 10001;
        private const int PaywallForHostCode = 10002;


        private const int EmailTakenCode = 1001;
        private const int PasswordLengthCode = 1001;
        private const int PasswordLowercaseCode = 1002;
        private const int PasswordUppercaseCode = 1003;
        private const int PasswordNumberCode = 1004;
        private const int PasswordSpecialCharCode = 1005;

        // ReSharper disable once InconsistentNaming
        public const int CredentialsMissingCode = -401;

        #endregion
        #region Properties

        #region Code + Message
        public int Code { get; set; }

        public string Message { get; set; }

        #endregion



        #endregion
        #region API

        #region Checks

        /// <summary>
        /// Scans errors[key] for the first entry that has both code and success and whose code
        /// equals errorCode, and returns that entry's success value with its message, if any. For
        /// the sample shape above with errorCode 1002, it returns false and the message text.
        /// </summary>
        [SuppressMessage("ReSharper", "ImplicitlyCapturedClosure")]
        private bool? HasPassedErrorCheck(int errorCode, string key, out string errorMessage)
        {
            errorMessage = string.Empty;
            var jObjRoot = LitJson.JsonMapper.ToObject(Message);

            if (jObjRoot.Keys.Contains(ErrorsKey) &&
                jObjRoot[ErrorsKey].Keys.Contains(key) &&
                jObjRoot[ErrorsKey][key].IsArray)
            {
                foreach (LitJson.JsonData password in jObjRoot[ErrorsKey][key])
                {
                    if (password.Keys.Contains(CodeKey) &&
                        password.Keys.Contains(SuccessKey) &&
                        (int) password[CodeKey] == errorCode)
                    {
                        var success = (bool) password[SuccessKey];

                        if (password.Keys.Contains(MessageKey))
                        {
                            errorMessage = (string) password[MessageKey];
                        }

                        return success;
                    }
                }
            }

            // null means the server sent no matching rule entry, which differs from a rule that
            // passed (true).
            return null;
        }

        /// <summary>
        /// True for any entry under the key, whatever its shape or code.
        /// </summary>
        private bool HasErrorForKey(string key)
        {
            var jObjRoot = LitJson.JsonMapper.ToObject(Message);

            if (jObjRoot.Keys.Contains(ErrorsKey) &&
                jObjRoot[ErrorsKey].Keys.Contains(key))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Unlike HasPassedErrorCheck, this ignores success: any entry in the array with the given
        /// code counts, so it is true for both passed and failed rules.
        /// </summary>
        [SuppressMessage("ReSharper", "ImplicitlyCapturedClosure")]
        public bool HasErrorCodeForKey(int err, string key)
        {
            var jObjRoot = LitJson.JsonMapper.ToObject(Message);

            if (jObjRoot.Keys.Contains(ErrorsKey) &&
                jObjRoot[ErrorsKey].Keys.Contains(key) &&
                jObjRoot[ErrorsKey][key].IsArray)
            {
                foreach (LitJson.JsonData password in jObjRoot[ErrorsKey][key])
                {
                    if (password.Keys.Contains(CodeKey) && (int)password[CodeKey] == err)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        #region Ids 
        /// <summary>
        /// These classifiers read only Code and never parse Message: 403, -1, -2 and 422
        /// respectively.
        /// </summary>
        public bool IsAuthError()
        {
            return (Code == 403);
        }

        public bool IsNetworkIssue()
        {
            return Code == -1;
        }

        public bool IsTimeout()
        {
            return Code == -2;
        }

        public bool IsUnprocessableEntityError()
        {
            return (Code == 422);
        }
        #endregion

        /// <summary>
        /// Turns the code into a message for display and broadcasts it as an ErrorEvent. The branch
        /// order matters: 422 is checked first, and the generic busy text is used only when
        /// isUserAction is true.
        /// </summary>
        public void ShowGeneralError(bool isUserAction = true)
        {
            // Any exception from here on, including from the user lookup or the event send, is
            // swallowed, so this method never throws.
            try
            {
                // Nothing is shown or changed when no user is signed in.
                if (UserManager.Instance.GetUser() != null)
                {
                    // ReSharper disable once TooWideLocalVariableScope
                    string message;
                    if (IsUnprocessableEntityError())
                    {
                        message = $"An internal error (Error {Code}) was detected and reported to Amazon Chime. Thank you for your assistance in finding this error.";
                    }
                    else if (IsAuthError())
                    {
                        message = $"HTTP Error ({Code}). You are not authorized to do this.";
                    }
                    else if (IsTimeout())
                    {
                        message = "Unable to perform the requested operation.\nCommunication with the Amazon Chime services took too long.";
                    }
                    else if (IsNetworkIssue())
                    {
                        // Nothing to do since we already show a warning for internet access loss. 
                        message = string.Empty;
                    }
                    else if (isUserAction)
                    {
                        message = "The Amazon Chime server was busy handling other server requests. Please retry the operation you were performing.";
                    }
                    else
                    {
                        message = $"Something Unexpected Happened, error code: {Code}, error message: {Message}";
                    }

                    // Overwrites the raw server response, so JSON-based checks on this instance no
                    // longer see the server data after this point.
                    Message = message;
                    // Sent even when the message is empty, as it is for network issues.
                    EventManager.Instance.Send(new ErrorEvent() { Message = message });
                }
            }
            catch
            {
                // ignored
            }
        }

        #endregion

        #region Handled Cases 
        #region password

        #region Whitelist

        /// <summary>
        /// Compares Code with the local value -401, not with an HTTP status.
        /// </summary>
        public bool AreCredentialsMissing()
        {
            return (CredentialsMissingCode == Code);
        }

        #endregion
        
        #region White List

        /// <summary>
        /// Returns the client_whitelist_token of the first entry under errors.base that has one; a
        /// missing key or a JSON null both give an empty string.
        /// </summary>
        public string GetWhitelistTokenFromError()
        {
            var jObjRoot = LitJson.JsonMapper.ToObject(Message);

            if (jObjRoot.Keys.Contains(ErrorsKey) && jObjRoot[ErrorsKey].Keys.Contains(BaseKey))
            {
                foreach (LitJson.JsonData clientWhitelistError in jObjRoot[ErrorsKey][BaseKey])
                {
                    if (clientWhitelistError.Keys.Contains(WhiteListTokenKey))
                    {
                        return clientWhitelistError[WhiteListTokenKey] == null ? string.Empty : (string)clientWhitelistError[WhiteListTokenKey];
                    }
                }
            }

            return string.Empty;
        }
        #endregion

        /// <summary>
        /// True only for a 422 whose base errors contain code 3006.
        /// </summary>
        public bool IsLimitedLoginDevices()
        {
            return (IsUnprocessableEntityError() && HasErrorCodeForKey(LoginDeviceCode, BaseKey));
        }


        /// <summary>
        /// Gives a one-line summary for logging, for example "code=422, response={...}".
        /// </summary>
        public string Response => $"code={Code}, response={Message}";

        #region Permission

        /// <summary>
        /// Each permission check needs a 422 and the matching code (8001, 8002 or 8003) under the
        /// permissions key.
        /// </summary>
        public bool IsRolePermissionDisabled()
        {
            return (IsUnprocessableEntityError() && HasErrorCodeForKey( RoleCode, PermissionsKey));
        }

        public bool IsRecipientRolePermissionDisabled()
        {
            return (IsUnprocessableEntityError() && HasErrorCodeForKey(RecipientRoleCode, PermissionsKey));
        }


        public bool IsAttachmentPermissionDisabled()
        {
            return (IsUnprocessableEntityError() && HasErrorCodeForKey(AttachmentCode, PermissionsKey));
        }

        #endregion

        #region Room Mention

        /// <summary>
        /// Both mention checks look under chat_room_mentions, for code 7001 or 7002.
        /// </summary>
        public bool IsRoomTooBigForAllMention()
        {
            return (IsUnprocessableEntityError() && HasErrorCodeForKey(RoomForAllCode, ChatRoomMentionsKey));
        }

        public bool IsRoomTooBigForPresentMention()
        {
            return (IsUnprocessableEntityError() && HasErrorCodeForKey(RoomForPresentCode, ChatRoomMentionsKey));
        }
        #endregion

        /// <summary>
        /// With ignoreErrorCode true, any 422 counts as a paywall error; otherwise code 10001 must
        /// appear under attendees.
        /// </summary>
        public bool IsPaywallDisabledError(bool ignoreErrorCode = false)
        {
            return (IsUnprocessableEntityError()
                && (ignoreErrorCode || HasErrorCodeForKey(PaywallCode, AttendeesKey)));
        }

        public bool IsPaywallDisabledForHostError()
        {
            return (IsUnprocessableEntityError()
                && HasErrorCodeForKey(PaywallForHostCode, AttendeesKey));
        }


        #endregion
        #region email

        /// <summary>
        /// Needs a 422 and code 1001 under emails.address.
        /// </summary>
        public bool IsEmailTakenError()
        {
            return (IsUnprocessableEntityError() && HasErrorCodeForKey(EmailTakenCode, EmailAddressKey));
        }

        /// <summary>
        /// Needs a 422 and any entry at all under emails.address, whatever its code.
        /// </summary>
        public bool HasEmailErrors()
        {
            return IsUnprocessableEntityError() && HasErrorForKey(EmailAddressKey);
        }


        #endregion
        #region password

        /// <summary>
        /// Collects the messages of every failed password rule among codes 1001 to 1005, one per
        /// line. For example, failed entries for 1002 and 1004 produce two lines and a true result;
        /// a response that is not a 422 returns false without parsing Message.
        /// </summary>
        public bool IsInvalidPassword(out string errorMessage)
        {
            errorMessage = string.Empty;

            var keyMessage = string.Empty;
            var sb = new System.Text.StringBuilder();
            var passwordErrorCodes = new [] { EmailTakenCode, PasswordLowercaseCode, PasswordUppercaseCode, PasswordNumberCode, PasswordSpecialCharCode };

            if (!IsUnprocessableEntityError())
            {
                return false;
            }

            for (var i = 0; i < passwordErrorCodes.Length; i++)
            {
                var check = HasPassedErrorCheck(passwordErrorCodes[i], PasswordKey, out keyMessage);
                // Only an explicit false counts; null, meaning the rule was not reported, is
                // skipped.
                if ((check == false))
                {
                    sb.AppendLine(keyMessage);
                }
            }
            
            errorMessage = sb.ToString();

            // An entry that failed but had no message still adds a newline, so the result stays
            // true.
            return errorMessage.Length > 0;
        }

        /// <summary>
        /// Reads the length field of the first password entry with code 1001; the result is -1 when
        /// there is no such entry or it has no length.
        /// </summary>
        public int GetPasswordMinLength()
        {
            var returnVal = -1;

            const int passwordLengthCode = EmailTakenCode;
            var jObjRoot = LitJson.JsonMapper.ToObject(Message);

            if (jObjRoot.Keys.Contains(ErrorsKey) &&
                jObjRoot[ErrorsKey].Keys.Contains(PasswordKey) &&
                jObjRoot[ErrorsKey][PasswordKey].IsArray)
            {
                foreach (LitJson.JsonData password in jObjRoot[ErrorsKey][PasswordKey])
                {
                    if (password.Keys.Contains(CodeKey) &&
                        password.Keys.Contains(LengthKey) &&
                        (int)password[CodeKey] == passwordLengthCode)
                    {
                        returnVal = (int)password[LengthKey];
                        return returnVal;
                    }
                }
            }

            return returnVal;
        }

        /// <summary>
        /// Each rule check below returns null when the server sent no entry for that code, true
        /// when the rule passed and false when it failed.
        /// </summary>
        public bool? HasPassedPasswordLengthRule()
        {
            var keyMessage = string.Empty;
            const int passwordLengthCode = EmailTakenCode;
            return HasPassedErrorCheck(passwordLengthCode, PasswordKey, out keyMessage);
        }

        public bool? HasPassedPasswordLowercaseRule()
        {
            const int passwordLowercaseCode = PasswordLowercaseCode;

            var keyMessage = string.Empty;
            return HasPassedErrorCheck(passwordLowercaseCode, PasswordKey, out keyMessage);
        }

        public bool? HasPassedPasswordUppercaseRule()
        {
            const int passwordUppercaseCode = PasswordUppercaseCode;

            var keyMessage = string.Empty;
            return HasPassedErrorCheck(passwordUppercaseCode, PasswordKey, out keyMessage);
        }

        public bool? HasPassedPasswordNumberRule()
        {
            const int passwordNumberCode = PasswordNumberCode;

            var keyMessage = string.Empty;
            return HasPassedErrorCheck(passwordNumberCode, PasswordKey, out keyMessage);
        }

        public bool? HasPassedPasswordSpecialCharacterRule()
        {
            var keyMessage = string.Empty;
            const int passwordSpecialCode = PasswordSpecialCharCode;
            return HasPassedErrorCheck(passwordSpecialCode, PasswordKey, out keyMessage);
        }


        /// <summary>
        /// Reads success flags only, not codes: the first password entry with success false returns
        /// true, and entries without a success field are skipped.
        /// </summary>
        public bool HasFailedAnyOfThePasswordRules()
        {
            if (!IsUnprocessableEntityError())
            {
                return false;
            }

            var jObjRoot = LitJson.JsonMapper.ToObject(Message);
            
            if (jObjRoot.Keys.Contains(ErrorsKey) &&
                jObjRoot[ErrorsKey].Keys.Contains(PasswordKey) &&
                jObjRoot[ErrorsKey][PasswordKey].IsArray)
            {
                foreach (LitJson.JsonData password in jObjRoot[ErrorsKey][PasswordKey])
                {
                    if (password.Keys.Contains(SuccessKey))
                    {
                        var success = (bool)password[SuccessKey];

                        if (!success)
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }
        #endregion

        #endregion
        #endregion
    }
}
