namespace RenveDex.Helpers
{
    partial class NativeHelper
    {
        /// <summary>
        /// TOKEN_ELEVATION_TYPE as GetTokenInformation returns it.
        /// </summary>
        public enum TokenElevationType
        {
            TokenElevationTypeDefault = 1,
            TokenElevationTypeFull = 2,
            TokenElevationTypeLimited = 3
        }
    }
}
