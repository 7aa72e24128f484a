using System;
using JWT;
using JWT.Serializers;
using RenveDex.Managers;

namespace RenveDex.Helpers
{
	/// <summary>
	/// This it a simple helper class for decoding jwt tokens.
	/// </summary>
	public class JwtTokenDecoder
	{

		/// <summary>
		/// Any decode error is logged rather than thrown, so a bad token never breaks the caller.
		/// </summary>
		public static void LogDecodedToken(ILogManager logger, string token)
		{
			try
			{
				string jsonPayload = DecodeJwtToken(logger, token);
				logger.LogInfo("Decoded token=", jsonPayload);
			}
			catch (Exception exc)
			{
				logger.LogError("Failed to log decoded token, msg=", exc.Message);
			}
		}


		/// <summary>
		/// Returns the payload of the token
		/// </summary>
		public static string DecodeJwtToken(ILogManager logger, string token)
		{
			IJsonSerializer serializer = new JsonNetSerializer();
			IDateTimeProvider provider = new UtcDateTimeProvider();
			IJwtValidator validator = new JwtValidator(serializer, provider);
			IBase64UrlEncoder urlEncoder = new JwtBase64UrlEncoder();
			var decoder = new JwtDecoder(serializer, validator, urlEncoder);
			// With verify set to false, the payload JSON comes back without any signature or
			// expiry check.
			string payload = decoder.Decode(token, "", false);
			return payload;
		}
	}
}
