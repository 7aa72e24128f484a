/*
 * Wraps a failed repository call as a numeric Code plus the raw response body in Message, and
 * answers questions about what went wrong. Code is compared with HTTP statuses (400, 403, 422) and
 * with negative local values (-1, -2, -401). Most predicates parse Message with LitJson on each
 * call, expecting an object whose "errors" member maps field keys such as "base", "password" or
 * "permissions" to arrays of entries carrying code, success, message and similar fields. A second
 * path deserializes Message with Newtonsoft into the flat ChimeRespJsonError shape and caches it
 * after the first success. ShowGeneralError turns the status into a dialog or a log line.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Text;
using RenveDex.Helpers;
using RenveDex.Managers;
using LitJson;
using Newtonsoft.Json;
using RenveDex.Models.Serialization;

namespace RenveDex.Models.Repositories
{
    /// <summary>
    /// Flat error shape read from Message by TryGetChimeResponseJsonError; Code is a string here,
    /// compared with "5001", "BlockedContact" or "meeting_at_capacity".
    /// </summary>
    public class ChimeRespJsonError
    {
        public string Code { get; set; }
        public string Message { get; set; }
        public string RequestId { get; set; }
        public string Resource { get; set; }
    }
    /// <summary>
    /// The LitJson-based helpers do not catch parse failures, so a Message that is not JSON makes
    /// them throw. Predicates that test the status first only parse when the status matches.
    /// </summary>
    public class EvmevoRestRepositoryError : IEvmevoRepositoryError
    {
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
        /// These numeric codes are matched against the "code" field of entries under one specific
        /// key each, as listed in the predicates below.
        /// </summary>
        private const int RoleCode = 8001;
        private const int RecipientRoleCode = 8002;
        private const int AttachmentCode = 8003;
        private const int RoomForAllCode = 7001;
        private const int RoomForPresentCode = 7002;
        private const int LoginDeviceCode = 3006;
        private const int EmailNotVerifiedCode = 3001;
        private const string EmailIdKey = "email_id";

        private const int PaywallCode = 10001;
        private const int PaywallForHostCode = 10002;

        /// <summary>
        /// EmailTakenCode and PasswordLengthCode share the value 1001 but are looked up under
        /// different keys ("emails.address" and "password"), so they do not collide.
        /// </summary>
        private const int EmailTakenCode = 1001;
        private const int PasswordLengthCode = 1001;
        private const int PasswordLowercaseCode = 1002;
        private const int PasswordUppercaseCode = 1003;
        private const int PasswordNumberCode = 1004;
        private const int PasswordSpecialCharCode = 1005;

        //errors
        private const string ChimeGenericCode = "5001";
        private const string BlockedContactCode = "BlockedContact";

        //meeting error
        private const string MeetingAtCapacity = "meeting_at_capacity";
        /// <summary>
        /// Negative, like the network and timeout codes, so it can never equal an HTTP status.
        /// </summary>
        public const int CredentialsMissingCode = -401;

        /// <summary>
        /// Filled on the first successful Newtonsoft parse and reused afterwards; it is never
        /// cleared, even if Message is changed later.
        /// </summary>
        private ChimeRespJsonError _chimeRespJsonError;
        public int Code { get; set; }
        public string Message { get; set; }

        /// <summary>
        /// True only when Code is 400 and the passed object's Code is "5001". On false, errMessage
        /// gets the same fixed text whichever condition failed.
        /// </summary>
        public bool IsBadRequestAndGenericErrorCode(ChimeRespJsonError chimeRespJsonError, out string errMessage)
        {
            errMessage = string.Empty;
            var isBadRequest = IsBadRequestError();
            var isBadRequestAndChimeGeneric = isBadRequest && IsChimeGenericErrorCode(chimeRespJsonError);
            if (isBadRequestAndChimeGeneric)
            {
                return true;
            }

            errMessage = "ChimeGenericCode is not present";
            return false;
        }

        /// <summary>
        /// Same pattern for 403 plus the "BlockedContact" code. The parsed object comes from the
        /// caller, typically obtained through TryGetChimeResponseJsonError.
        /// </summary>
        public bool IsForbiddenAndBlockedContactCode(ChimeRespJsonError chimeRespJsonError, out string errMessage)
        {
            errMessage = string.Empty;
            var isForbiddenRequestError = IsForbiddenRequestError();

            if (isForbiddenRequestError && IsChimeBlockedContactCode(chimeRespJsonError))
            {
                return true;
            }

            errMessage = "BlockedContactCode is not present";
            return false;
        }

        /// <summary>
        /// Returns the cached object if there is one. Otherwise, an empty or whitespace Message
        /// gives false with an empty errMessage, and a parse exception gives false with the
        /// exception text.
        /// </summary>
        public bool TryGetChimeResponseJsonError(out ChimeRespJsonError chimeRespJsonError, out string errMessage)
        {
            chimeRespJsonError = null;
            errMessage = string.Empty;
            if (_chimeRespJsonError != null)
            {
                chimeRespJsonError = _chimeRespJsonError;
                return true;
            }

            if (string.IsNullOrWhiteSpace(this.Message))
            {
                return false;
            }
            
            try
            {
                chimeRespJsonError = JsonConvert.DeserializeObject<ChimeRespJsonError>(Message);
                // Only successes are cached, so a Message that fails to parse is parsed again on
                // every call.
                _chimeRespJsonError = chimeRespJsonError;
                return true;
            }
            catch (Exception e)
            {
                errMessage = e.Message;
                return false;
            }
        }

        public bool IsChimeGenericErrorCode(ChimeRespJsonError chimeRespJsonError)
        {
            return chimeRespJsonError != null && chimeRespJsonError.Code == ChimeGenericCode;
        }

        public bool IsChimeBlockedContactCode(ChimeRespJsonError chimeRespJsonError)
        {
            return chimeRespJsonError != null && chimeRespJsonError.Code == BlockedContactCode;
        }

        /// <summary>
        /// Tri-state result: null when no entry under errors[key] has both code and success with
        /// the code matching; otherwise the success flag of the first match. For example, with
        /// errors.password = [{code:1002, success:false, message:"needs lowercase"}] and errorCode
        /// 1002, it returns false and errorMessage "needs lowercase".
        /// </summary>
        private bool? HasPassedErrorCheck(int errorCode, string key, out string errorMessage)
        {
            errorMessage = string.Empty;
            var jsonObj = LitJson.JsonMapper.ToObject(Message);
            if (jsonObj.Keys.Contains(ErrorsKey) && jsonObj[ErrorsKey].Keys.Contains(key) &&
                jsonObj[ErrorsKey][key].IsArray)
            {
                foreach (JsonData err in jsonObj[ErrorsKey][key])
                {
                    if (!err.Keys.Contains(CodeKey) || !err.Keys.Contains(SuccessKey) || (int)err[CodeKey] != errorCode) continue;
                    var passedCheck = (bool)err[SuccessKey];
                    if (err.Keys.Contains(MessageKey))
                    {
                        errorMessage = (string)err[MessageKey];
                    }
                    return passedCheck;
                }
            }

            return null;
        }

        /// <summary>
        /// Only checks that the key exists under "errors"; its value can be any shape.
        /// </summary>
        private bool HasErrorForKey(string key)
        {
            var jsonObj = LitJson.JsonMapper.ToObject(Message);
            if (jsonObj.Keys.Contains(ErrorsKey) && jsonObj[ErrorsKey].Keys.Contains(key))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Matches on code alone and ignores any success flag. An entry with the code counts even
        /// if it reports success.
        /// </summary>
        public bool HasErrorCodeForKey(int err, string key)
        {
            var jsonObj = LitJson.JsonMapper.ToObject(Message);
            if (jsonObj.Keys.Contains(ErrorsKey) && jsonObj[ErrorsKey].Keys.Contains(key) &&
                jsonObj[ErrorsKey][key].IsArray)
            {
                foreach (JsonData erroObj in jsonObj[ErrorsKey][key])
                {
                    if (erroObj.Keys.Contains(CodeKey) && (int)erroObj[CodeKey] == err)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Same test as IsForbiddenRequestError; both mean status 403.
        /// </summary>
        public bool IsAuthError()
        {
            return Code == 403; 
        }

        public bool IsNetworkIssue()
        {
            // The -1 and -2 values are local codes for a network failure or timeout rather than
            // HTTP statuses.
            const int neworkIssueCode = -1;   // Network issue
            return Code == neworkIssueCode; 
        }

        public bool IsTimeout()
        {
            const int timeoutCode = -2;
            return Code == timeoutCode; 
        }

        public bool IsUnprocessableEntityError()
        {
            return Code == 422; 
        }

        public bool IsBadRequestError()
        {
            return Code == 400;
        }

        public bool IsForbiddenRequestError()
        {
            return Code == 403;
        }

        /// <summary>
        /// Checks run in a fixed order (422, then 403, timeout, network, anything else), so a code
        /// is handled by the first branch that matches. Any exception, including one from the
        /// dialog helper, is swallowed, so a failure here is silent.
        /// </summary>
        public void ShowGeneralError(bool isUserAction = true)
        {
            try
            {
                // Without a logged-in user nothing is shown or logged, whatever the code.
                if (UserManager.Instance.GetUser() == null)
                    return;

                if (IsUnprocessableEntityError())
                {
                    // 422
                    DialogHelper.Instance.ShowDialogEx(
                        null,
                        "Internal Error Detected",    // LOC
                        string.Format("An internal error (Error {0}) was detected and reported to Amazon Chime. Thank you for your assistance in finding this error.", Code),   // LOC
                        null,
                        new []{"OK"},
                        DialogHelper.ErrorIcon
                        );
                }
                else if (IsAuthError())
                {
                    DialogHelper.Instance.ShowDialogEx(
                        null,
                        string.Format("HTTP Error ({0})", Code),    // LOC
                        "You are not authorized to do this.",   // LOC
                        null,
                        new[] { "OK" },
                        DialogHelper.ErrorIcon
                        );
                }
                else if (IsTimeout())
                {
                    DialogHelper.Instance.ShowDialogEx(
                        null,
                        string.Format("Unable to Perform Operation", Code),    // LOC
                        "Unable to perform the requested operation.\nCommunication with the Amazon Chime services took too long.",   // LOC
                        null,
                        new[] { "OK" },
                        DialogHelper.ErrorIcon
                        );
                }
                else if (IsNetworkIssue())
                {
                    //ignoring this one since we show the no-net icon
                    //inorder to ignore generic errors that are the side effects of losing connection to the network
                }
                else
                {   // Generic error handling
                    // Everything not matched above lands here, including 400 and the
                    // credentials-missing code -401. Only user-initiated calls get the dialog;
                    // others are just logged with the code and raw Message.
                    if (isUserAction)
                    {
                        DialogHelper.Instance.ShowDialogEx(
                            null,
                            "Server Busy",    // LOC
                            "The Amazon Chime server was busy handling other server requests. Please retry the operation you were performing.",
                            null,
                            new[] { "OK" },
                            DialogHelper.ErrorIcon
                            );
                    }
                    else  // Not user action
                    {
                        LogManager.Instance.LogError($"Something Unexpected Happened, error code: {Code}, error message: {Message}");
                    }
                }
            }
            catch (Exception e)
            {
            }
        }
        
        
        public bool AreCredentialsMissing()
        {
            return CredentialsMissingCode == Code;
        }

        /// <summary>
        /// Returns the token from the first entry under errors.base that contains the token key; a
        /// JSON null value there, or no such entry, gives an empty string.
        /// </summary>
        public string GetWhitelistTokenFromError()
        {
            // assumes this is a forbidden response
            var jsonObj = LitJson.JsonMapper.ToObject(Message);
            if (jsonObj.Keys.Contains(ErrorsKey) && jsonObj[ErrorsKey].Keys.Contains(BaseKey))
            {
                foreach (JsonData baseObj in jsonObj[ErrorsKey][BaseKey])
                {
                    if (baseObj.Keys.Contains(WhiteListTokenKey))
                    {
                        return baseObj[WhiteListTokenKey] == null ? String.Empty : (string)baseObj[WhiteListTokenKey];
                    }
                }
            }

            return String.Empty;
        }

        /// <summary>
        /// Like the permission and mention checks below, this needs status 422 and an entry with
        /// the given code under the given key; Message is parsed only when the status matches.
        /// </summary>
        public bool IsLimitedLoginDevices()
        {
            return IsUnprocessableEntityError() && HasErrorCodeForKey(LoginDeviceCode, BaseKey);
        }

        public bool IsEmailNeedsVerificationError()
        {
            return IsUnprocessableEntityError() && HasErrorCodeForKey(EmailNotVerifiedCode, BaseKey);
        }

        /// <summary>
        /// The id of the address awaiting verification, from the not-verified entry under
        /// errors.base; empty when absent.
        /// </summary>
        public string EmailIdToVerify()
        {
            // The first entry with code 3001 and a non-null email_id wins; later matching entries
            // are ignored.
            var jsonObj = LitJson.JsonMapper.ToObject(Message);
            if (jsonObj.Keys.Contains(ErrorsKey) && jsonObj[ErrorsKey].Keys.Contains(BaseKey) && jsonObj[ErrorsKey][BaseKey].IsArray)
            {
                foreach (JsonData baseObj in jsonObj[ErrorsKey][BaseKey])
                {
                    if (baseObj.Keys.Contains(CodeKey) && (int)baseObj[CodeKey] == EmailNotVerifiedCode && baseObj.Keys.Contains(EmailIdKey) && baseObj[EmailIdKey] != null)
                    {
                        return baseObj[EmailIdKey].ToString();
                    }
                }
            }

            return String.Empty;
        }

        public bool IsRolePermissionDisabled()
        {
            
            return IsUnprocessableEntityError() && HasErrorCodeForKey(RoleCode, PermissionsKey);
        }

        public bool IsRecipientRolePermissionDisabled()
        {

            return IsUnprocessableEntityError() && HasErrorCodeForKey(RecipientRoleCode, PermissionsKey);
        }

        public bool IsAttachmentPermissionDisabled()
        {

            return IsUnprocessableEntityError() && HasErrorCodeForKey(AttachmentCode, PermissionsKey);
        }

        public bool IsRoomTooBigForAllMention()
        {

            return IsUnprocessableEntityError() && HasErrorCodeForKey(RoomForAllCode, ChatRoomMentionsKey);
        }

        public bool IsRoomTooBigForPresentMention()
        {

            return IsUnprocessableEntityError() && HasErrorCodeForKey(RoomForPresentCode, ChatRoomMentionsKey);
        }
        
        /// <summary>
        /// With ignoreErrorCode set, any 422 counts as the paywall case without looking at Message.
        /// </summary>
        public bool IsPaywallDisabledError(bool ignoreErrorCode = false)
        {
            return IsUnprocessableEntityError() && (ignoreErrorCode || HasErrorCodeForKey(PaywallCode, AttendeesKey));
        }

        /// <summary>
        /// Does not look at Code; it relies only on the Newtonsoft parse, so a Message that fails
        /// to deserialize yields false.
        /// </summary>
        public bool IsMeetingAtCapacity()
        {
            ChimeRespJsonError chimeRespJsonError;
            string errMessage;
            var foundMeetingAtCapacity = TryGetChimeResponseJsonError(out chimeRespJsonError, out errMessage);
            if (foundMeetingAtCapacity && chimeRespJsonError.Code == MeetingAtCapacity)
            {
                return true;
            }

            return false;
        }

        public bool IsPaywallDisabledForHostError()
        {
            return IsUnprocessableEntityError() && HasErrorCodeForKey(PaywallForHostCode, AttendeesKey);
        }

        public bool IsEmailTakenError()
        {
            return IsUnprocessableEntityError() && HasErrorCodeForKey(EmailTakenCode, EmailAddressKey);
        }

        public bool HasEmailErrors()
        {
            return IsUnprocessableEntityError() && HasErrorForKey(EmailAddressKey);
        }

        /// <summary>
        /// Checks each of the five password rules in order and collects the message of every rule
        /// reported as failed, one per line. Rules that passed or were not reported add nothing.
        /// For example, failures of 1001 ("too short") and 1004 ("needs number") give "too
        /// short\nneeds number\n" and true. A failed rule with no message still appends a line
        /// break, so the result is still true.
        /// </summary>
        public bool IsInvalidPassword(out string errorMessage)
        {
            errorMessage = string.Empty;
            var err = string.Empty;
            var errBuilder = new StringBuilder();

            var passwordErrorCodes = new[] {
                PasswordLengthCode,
                PasswordLowercaseCode,
                PasswordUppercaseCode,
                PasswordNumberCode,
                PasswordSpecialCharCode
            };

            if (!IsUnprocessableEntityError())
                return false;

            for (var index = 0; index < passwordErrorCodes.Length; index++)
            {
                var passwordRule = passwordErrorCodes[index];
                var passedCheck = HasPassedErrorCheck(passwordRule, PasswordKey, out err);
                if (passedCheck == false)
                {
                    errBuilder.AppendLine(err);
                }
            }

            errorMessage = errBuilder.ToString();
            return errorMessage.Length > 0;
        }
        
        /// <summary>
        /// Returns the "length" field of the first 1001 entry under errors.password that has one,
        /// or -1 if there is none. Code is not checked, so Message is parsed whatever the status.
        /// </summary>
        public int GetPasswordMinLength()
        {
            var minLength = -1;
            var passwordErrorCode = PasswordLengthCode; 

            var jsonObj = LitJson.JsonMapper.ToObject(Message);
            if (jsonObj.Keys.Contains(ErrorsKey) && jsonObj[ErrorsKey].Keys.Contains(PasswordKey) && jsonObj[ErrorsKey][PasswordKey].IsArray)
            {
                foreach (JsonData err in jsonObj[ErrorsKey][PasswordKey])
                {
                    if (err.Keys.Contains(CodeKey) && err.Keys.Contains(LengthKey) && (int)err[CodeKey] == passwordErrorCode) {
                        minLength = (int)err[LengthKey]; 
                        return minLength; 
                    }
                }
            }
            return minLength; 
        }

        /// <summary>
        /// This and the four rule checks below parse Message without checking the status. Each
        /// returns null when the server sent no entry for that rule.
        /// </summary>
        public bool? HasPassedPasswordLengthRule()
        {
            var err = string.Empty;
            var passwordErrorCode = PasswordLengthCode; 
            var passedCheck = HasPassedErrorCheck(passwordErrorCode, PasswordKey, out err);
            
            return passedCheck; 
        }


        public bool? HasPassedPasswordLowercaseRule()
        {
            var passwordErrorCode = PasswordLowercaseCode;
            var err = string.Empty;
            var passedCheck = HasPassedErrorCheck(passwordErrorCode, PasswordKey, out err);

            return passedCheck;
        }

        public bool? HasPassedPasswordUppercaseRule()
        {
            var passwordErrorCode = PasswordUppercaseCode;
            var err = string.Empty;
            var passedCheck = HasPassedErrorCheck(passwordErrorCode, PasswordKey, out err);

            return passedCheck;
        }

        public bool? HasPassedPasswordNumberRule()
        {
            var passwordErrorCode = PasswordNumberCode;
            var err = string.Empty;
            var passedCheck = HasPassedErrorCheck(passwordErrorCode, PasswordKey, out err);

            return passedCheck;
        }

        public bool? HasPassedPasswordSpecialCharacterRule()
        {
            var err = string.Empty;
            var passwordErrorCode = PasswordSpecialCharCode; 
            var passedCheck = HasPassedErrorCheck(passwordErrorCode, PasswordKey, out err);
            
            return passedCheck; 
        }

        /// <summary>
        /// True if any password entry reports success false, whatever its code. Entries without a
        /// success field are skipped.
        /// </summary>
        public bool HasFailedAnyOfThePasswordRules()
        {
            if (!IsUnprocessableEntityError())
            {
                return false;
            }

            var jsonObj = LitJson.JsonMapper.ToObject(Message);

            var hasPasswordErrors = jsonObj.Keys.Contains(ErrorsKey) &&
                                    jsonObj[ErrorsKey].Keys.Contains(PasswordKey) &&
                                    jsonObj[ErrorsKey][PasswordKey].IsArray;

            if (!hasPasswordErrors) return false;

            foreach (JsonData passErrObj in jsonObj[ErrorsKey][PasswordKey])
            {
                if (passErrObj.Keys.Contains(SuccessKey) && !(bool)passErrObj[SuccessKey])
                {
                    return true;
                }
            }

            return false;
        }
    }
}
