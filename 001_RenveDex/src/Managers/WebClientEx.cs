using System;
using System.Net;

namespace RenveDex.Managers
{
    /// <summary>
    /// WebClient that sends the session cookies of the REST client with every download.
    /// </summary>
    public class WebClientEx : WebClient
    {
        private readonly CookieContainer _cookieContainer;

        public WebClientEx(CookieContainer cookieContainer)
        {
            _cookieContainer = cookieContainer;
        }

        protected override WebRequest GetWebRequest(Uri address)
        {
            var request = base.GetWebRequest(address);
            var httpRequest = request as HttpWebRequest;
            if (httpRequest != null)
            {
                httpRequest.CookieContainer = _cookieContainer;
            }
            return request;
        }
    }
}
