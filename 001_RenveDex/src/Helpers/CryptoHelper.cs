/*
 * Turns strings into lowercase hex SHA-1 digests, and wraps strings with Windows DPAPI for the
 * current user, storing the result as Base64. Unprotect reverses Protect, and both log failures
 * and return an empty string instead of throwing.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using RenveDex.Managers;
namespace RenveDex.Helpers
{
	internal class CryptoHelper
	{
		public static string SHA1HashStringForUTF8String( string s )
		{
			byte[] utf8Bytes = System.Text.Encoding.UTF8.GetBytes( s );
			var sha1 = System.Security.Cryptography.SHA1.Create();
			byte[] hashBytes = sha1.ComputeHash( utf8Bytes );
			return HexStringFromBytes( hashBytes );
		}

		/// <summary>
		/// Each byte becomes exactly two lowercase hex digits, so byte 10 gives "0a" and a 20-byte
		/// SHA-1 digest gives 40 characters.
		/// </summary>
		public static string HexStringFromBytes( byte[] bytes )
		{
			var sb = new StringBuilder();
			foreach( byte b in bytes )
			{
				var hex = b.ToString( "x2" );
				sb.Append( hex );
			}
			return sb.ToString();
		}

		public static string Protect( string data )
		{
			try
			{
				// Text is encoded as UTF-16, so Unprotect must decode with the same encoding.
				return Convert.ToBase64String(ProtectedData.Protect(Encoding.Unicode.GetBytes(data), null, DataProtectionScope.CurrentUser));
			}
			catch( CryptographicException cryptEx )
			{
				LogManager.Instance.LogError( "Data could not be encrypted. An error occurred. Error : " + cryptEx );
				return string.Empty;
			}
		}

		public static string Unprotect( string encryptedData )
		{
			try
			{
				// Any exception, including malformed Base64, is caught, so an empty result may
				// mean failure or a protected empty string.
				var clearBytes = ProtectedData.Unprotect(Convert.FromBase64String(encryptedData), null, DataProtectionScope.CurrentUser);
				return Encoding.Unicode.GetString( clearBytes );
			}
			catch( Exception ex )
			{
				LogManager.Instance.LogError( "Data could not be decrypted. An error occurred. Error : " + ex );
				return string.Empty;
			}
		}
	}
}
