namespace CalnoVel.Models.Repositories
{
    /// <summary>
    /// A failed repository call, as the add-in reads it.
    /// </summary>
    public interface IEvmevoRepositoryError
    {
        int Code { get; set; }

        string Message { get; set; }

        string Response { get; }

        bool IsPaywallDisabledError(bool ignoreErrorCode = false);

        void ShowGeneralError(bool isUserAction = true);
    }
}
