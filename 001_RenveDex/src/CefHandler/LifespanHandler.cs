namespace RenveDex.CefHandler
{
    using System;
    using RenveDex.Helpers;
    using RenveDex.Managers;
    using CefSharp;

    /// <summary>
    /// Keeps pop-ups out of the embedded browser: a web link that asks for a new window opens in the
    /// user's default browser instead.
    /// </summary>
    public class LifespanHandler : ILifeSpanHandler
    {
        public bool OnBeforePopup(IWebBrowser browserControl, IBrowser browser, IFrame frame, string targetUrl, string targetFrameName,
            WindowOpenDisposition targetDisposition, bool userGesture, IPopupFeatures popupFeatures, IWindowInfo windowInfo,
            IBrowserSettings browserSettings, ref bool noJavascriptAccess, out IWebBrowser newBrowser)
        {
            newBrowser = null;
            Uri targetUri;
            // As in RequestHandler, only absolute web and mail links reach the shell.
            if (Uri.TryCreate(targetUrl, UriKind.Absolute, out targetUri) &&
                (targetUri.Scheme == Uri.UriSchemeHttp || targetUri.Scheme == Uri.UriSchemeHttps || targetUri.Scheme == Uri.UriSchemeMailto))
            {
                ProcessStartHelper.StartProcess(targetUrl, "LifespanHandler::OnBeforePopup:: Error load browser...");
            }
            else
            {
                LogManager.Instance.LogWarning("LifespanHandler::OnBeforePopup:: Refusing to open a non-web url");
            }
            // True cancels the pop-up in the embedded browser.
            return true;
        }

        public void OnAfterCreated(IWebBrowser browserControl, IBrowser browser)
        {
        }

        public bool DoClose(IWebBrowser browserControl, IBrowser browser)
        {
            // False lets the browser close in the default way.
            return false;
        }

        public void OnBeforeClose(IWebBrowser browserControl, IBrowser browser)
        {
        }
    }
}
