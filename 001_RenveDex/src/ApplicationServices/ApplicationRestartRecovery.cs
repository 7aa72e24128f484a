/*
 * Defines the restart-recovery callback signature, restart restriction flags and a table of
 * HRESULT and Win32 result codes.
 */
namespace RenveDex.ApplicationServices
{
    using System;
    using System.Windows;

    public delegate int RecoveryCallback(object state);

    /// <summary>
    /// Bits combine, e.g. NotOnCrash | NotOnHang gives 3.
    /// </summary>
    [Flags]
    public enum RestartRestrictions
    {
        None = 0,
        NotOnCrash = 1,
        NotOnHang = 2,
        NotOnPatch = 4,
        NotOnReboot = 8,

    }

    public enum Result
    {
        Ok = 0,
        False = 1,

        InvalidArguments = unchecked((int)0x80070057),
        OutOfMemory = unchecked((int)0x8007000E),
        NoInterface = unchecked((int)0x80004002),
        Fail = unchecked((int)0x80004005),
        ElementNotFound = unchecked((int)0x80070490),
        TypeElementNotFound = unchecked((int)0x8002802B),
        NoObject = unchecked((int)0x800401E5),

        // Win32 Constants
        Win32ErrorCanceled = 1223,
        /// <summary>
        /// Canceled is Win32ErrorCanceled wrapped as an HRESULT: the 0x8007 prefix plus 0x04C7,
        /// which is 1223.
        /// </summary>
        Canceled = unchecked((int)0x800704C7),
        ResourceInUse = unchecked((int)0x800700AA),
        AccessDenied = unchecked((int)0x80030005),
    }
}
