using AppPos.Droid;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using static AppPos.Tests.Harness;

namespace AppPos.Tests
{
    /// <summary>
    /// The test assembly run as a program, for the paths where the app ends its own process
    /// (Process.GetCurrentProcess().Kill(), which would end the test host):
    ///   dotnet AppPos.Tests.dll logout|no-connection &lt;server address&gt;
    /// starts the app as the launcher does on the phone data of $APPPOS_DATA, plays the scenario
    /// and writes <see cref="LastTap"/> just before the tap that should end the app. Exit code 0:
    /// the app was still running 20 s after that tap.
    /// </summary>
    public static class Program
    {
        public const string LastTap = "last tap";

        public static async Task<int> Main(string[] args)
        {
            AndroidHost.Log = null;
            Launcher.Program.PointAt(args[1]);
            await AndroidHost.Start<MainActivity>();
            switch (args[0])
            {
                case "logout":
                    await LogIn(Agent, AgentCode);
                    await PageOf<Views.Home>();
                    TapFlyoutItem("Déconnexion");
                    Console.WriteLine(LastTap);
                    await Dialog();
                    break;
                case "no-connection":
                    var page = await PageOf<Views.Pas_De_Connexion>();
                    Console.WriteLine(LastTap);
                    Click(page, "OK");
                    break;
            }
            await Task.Delay(TimeSpan.FromSeconds(20));
            return 0;
        }

        /// <summary>Taps the Shell flyout entry with this title, as the flyout does.</summary>
    }
}
