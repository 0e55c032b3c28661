// Stand-in for Xamarin.Essentials' MainThread: forwards to Xamarin.Forms.Device, whose UI thread
// the Forms platform stand-in runs.
using System;
using Xamarin.Forms;

namespace Xamarin.Essentials
{
    public static class MainThread
    {
        public static bool IsMainThread => !Device.IsInvokeRequired;

        public static void BeginInvokeOnMainThread(Action action) => Device.BeginInvokeOnMainThread(action);
    }
}
