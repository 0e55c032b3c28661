// Stand-in for Xamarin.Essentials' Launcher, Browser (with BrowserLaunchMode), PhoneDialer and
// Share (with ShareTextRequest): nothing leaves the machine, each call is recorded in
// StandIn.Opened and written to Console. Launcher.TryOpenAsync answers StandIn.CanOpen.
using System;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Launcher
    {
        /// <summary>
        /// Records the URI as the device reads it: what follows a '#' is the fragment and is not
        /// handed on; the rest is unescaped.
        /// </summary>
        public static Task OpenAsync(string uri)
        {
            StandIn.Record("Launcher: " + Uri.UnescapeDataString(uri.Split('#')[0]));
            return Task.CompletedTask;
        }

        public static Task OpenAsync(Uri uri) => OpenAsync(uri.OriginalString);

        public static Task<bool> TryOpenAsync(Uri uri)
        {
            if (!StandIn.CanOpen)
            {
                return Task.FromResult(false);
            }
            StandIn.Record("Launcher: " + uri.OriginalString);
            return Task.FromResult(true);
        }
    }

    public static class Browser
    {
        public static Task OpenAsync(string uri, BrowserLaunchMode launchMode)
        {
            StandIn.Record("Browser: " + uri);
            return Task.CompletedTask;
        }
    }

    public enum BrowserLaunchMode
    {
        SystemPreferred,
        External
    }

    public static class PhoneDialer
    {
        public static void Open(string number)
        {
            if (string.IsNullOrWhiteSpace(number))
            {
                throw new ArgumentNullException(nameof(number));
            }
            StandIn.Record("PhoneDialer: " + number);
        }
    }

    public static class Share
    {
        public static Task RequestAsync(ShareTextRequest request)
        {
            StandIn.Record("Share: " + request.Title + " | " + request.Text + " | " + request.Uri);
            return Task.CompletedTask;
        }
    }

    public class ShareTextRequest
    {
        public string Title { get; set; }
        public string Text { get; set; }
        public string Uri { get; set; }
    }
}
