// Stand-in for Android starting AppPos on a phone: the one short example of the app's start.
//   dotnet run --project stubs/Launcher -- http://127.0.0.1:5080/
// It points the app at the given server (the Preferences settings the shared code reads),
// starts MainActivity as Android would (stubs/Android: UI thread, OnCreate, OnStart, OnResume),
// prints each page that appears (type and Title; alerts are printed by stubs/Android as they are
// answered) and keeps the UI loop running until Ctrl+C or the end of standard input.
// The app data folder (preferences, cache) is $APPPOS_DATA when set.
using System;
using System.Threading.Tasks;
using AppPos.Droid;
using Xamarin.Essentials;
using Xamarin.Forms.Platform.Android;

namespace AppPos.Launcher;

public static class Program
{
    /// <summary>
    /// Points the app at the given server: the settings read where the code names its addresses.
    /// </summary>
    public static void PointAt(string address)
    {
        var server = address.EndsWith("/") ? address : address + "/";
        Preferences.Set("ApiRoutes.BaseUrl", server);
        Preferences.Set("Utility.Url_Principale", server);
        Preferences.Set("Utility.Url_Secours", server);
        Preferences.Set("ApiCaller.Url_TV", server + "api/v1/canalapi/");
        Preferences.Set("PushServeur.Url", server + "signalr");
    }

    private static async Task<int> Main(string[] args)
    {
        if (args.Length != 1 || !Uri.TryCreate(args[0], UriKind.Absolute, out _))
        {
            Console.Error.WriteLine("usage: Launcher <server address>, e.g. http://127.0.0.1:5080/");
            return 2;
        }
        PointAt(args[0]);

        AndroidHost.PageAppeared += page => Console.WriteLine($"Page: {page.GetType().Name} \"{page.Title}\"");
        await AndroidHost.Start<MainActivity>();

        var stop = new TaskCompletionSource<bool>();
        Console.CancelKeyPress += (sender, e) =>
        {
            e.Cancel = true;
            stop.TrySetResult(true);
        };
        _ = Task.Run(() =>
        {
            while (Console.In.ReadLine() != null) { }
            stop.TrySetResult(true);
        });
        await stop.Task;

        await AndroidHost.Finish();
        return 0;
    }
}
