using System.Windows.Controls;

namespace TELNELIX.UI
{
    /// <summary>
    /// Keeps the browser's context menu away while IsWebBrowserContextMenuEnabled is false: every
    /// page it loads has its contextmenu event cancelled.
    /// </summary>
    public class WebBrowserHostUIHandler
    {
        private readonly WebBrowser _browser;

        public WebBrowserHostUIHandler(WebBrowser browser)
        {
            _browser = browser;
            _browser.LoadCompleted += (sender, e) => _browser.InvokeScript("eval",
                "document.oncontextmenu = function () { return " + (IsWebBrowserContextMenuEnabled ? "true" : "false") + "; };");
        }

        public bool IsWebBrowserContextMenuEnabled { get; set; } = true;
    }
}
