/*
 * Declares the error passed to repository error callbacks: a settable code and message, predicates
 * that classify the error, helpers that extract details such as a token, an email ID or a parsed
 * ChimeRespJsonError, and ShowGeneralError.
 */
namespace RenveDex.Models.Repositories
{
    public interface IEvmevoRepositoryError
    {
        int Code { get; set; }

        string Message { get; set; }

        string GetWhitelistTokenFromError();

        bool IsAuthError();

        bool IsUnprocessableEntityError();

        bool AreCredentialsMissing();

        bool IsRolePermissionDisabled();

        bool IsRecipientRolePermissionDisabled();

        bool IsAttachmentPermissionDisabled();

        bool IsRoomTooBigForAllMention();

        bool IsRoomTooBigForPresentMention();

        bool IsLimitedLoginDevices();

        bool IsEmailNeedsVerificationError();

        string EmailIdToVerify();
 
        bool IsPaywallDisabledError(bool ignoreErrorCode = false);

        bool IsMeetingAtCapacity();

        bool IsPaywallDisabledForHostError();

        bool HasEmailErrors();

        bool IsEmailTakenError();

        bool HasErrorCodeForKey(int err, string key);

        void ShowGeneralError(bool isUserAction = true);

        bool IsInvalidPassword(out string errorMessage);

        bool HasFailedAnyOfThePasswordRules();

        int GetPasswordMinLength();

        /// <summary>
        /// These rule checks return bool?, so null is a third outcome besides true and false and
        /// must be handled separately from false.
        /// </summary>
        bool? HasPassedPasswordLengthRule();

        bool? HasPassedPasswordLowercaseRule();

        bool? HasPassedPasswordUppercaseRule();

        bool? HasPassedPasswordNumberRule();

        bool? HasPassedPasswordSpecialCharacterRule();

        bool IsBadRequestError();

        /// <summary>
        /// In the Try pattern, the bool result tells whether chimeRespJsonError and errMessage were
        /// filled.
        /// </summary>
        bool TryGetChimeResponseJsonError(out ChimeRespJsonError chimeRespJsonError, out string errMessage);

        bool IsChimeGenericErrorCode(ChimeRespJsonError chimeRespJsonError);

        bool IsBadRequestAndGenericErrorCode(ChimeRespJsonError chimeRespJsonError, out string errMessage);

        bool IsForbiddenAndBlockedContactCode(ChimeRespJsonError chimeRespJsonError, out string errMessage);

        bool IsForbiddenRequestError();

    }
}
