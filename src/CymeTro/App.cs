/*
 * Starts the embedded web server, then shows its index.html in a full-page WebView with a
 * transparent background effect.
 */
using CymeTro.Effects;
using Xamarin.Forms;

namespace CymeTro
{
    public class App : Application
    {
        public App()
        {
            WebServer.Start();
            var webView = new WebView { Source = $"{WebServer.Uri}/index.html" };
            webView.Effects.Add(new TransparentBackgroundEffect());
            MainPage = new ContentPage { Content = webView };
        }
    }
}
