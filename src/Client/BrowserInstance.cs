using System;
using System.Threading.Tasks;
using Microsoft.Web.WebView2.Wpf;

namespace WebContent.Client
{
    /// <summary>
    /// One browser shared through <see cref="BrowserManager"/> by the view items of an instance id.
    /// </summary>
    public sealed class BrowserInstance : IDisposable
    {
        public BrowserInstance(WebView2 webView, Guid id)
        {
            WebView = webView;
            Id = id;
        }

        public WebView2 WebView { get; }

        public Guid Id { get; }

        /// <summary>Clears cache, cookies, history and site data; does nothing before the browser has started.</summary>
        public Task ClearBrowsingDataAsync()
        {
            return WebView.CoreWebView2 == null ? Task.CompletedTask : WebView.CoreWebView2.Profile.ClearBrowsingDataAsync();
        }

        /// <summary>Navigates even when the address is the one already shown.</summary>
        public void Navigate(Uri address)
        {
            if (WebView.CoreWebView2 != null)
            {
                WebView.CoreWebView2.Navigate(address.AbsoluteUri);
            }
            else
            {
                WebView.Source = address;
            }
        }

        public void Dispose()
        {
            WebView.Dispose();
        }
    }
}
