/*
 * Checks the Login and registration paths: creating an account on the Nouveau page and logging in
 * with the code the server issues, registration errors, flags in the login answer (reloading
 * global data, minimum version), sending the position on first login, and logging out. Each test
 * starts a fresh phone against the shared server and puts back any server setting it changes in a
 * finally. Paths where the app ends its own process run in a child process over the same data
 * folder, after which the app is started again in-process to check it opens Login.
 */
using AppPos.ViewsModels;
using AppPos.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;
using static AppPos.Tests.Harness;

namespace AppPos.Tests
{
    /// <summary>J2 login answer flags, J3 registration, J4 log out.</summary>
    public class RegistrationTests
    {
        /// <summary>
        /// Shared by every test of the run; Interlocked keeps each number distinct.
        /// </summary>
        static int serial;
        /// <summary>A number nobody has registered yet in this server run (Orange prefix 624).</summary>
        static string NewNumber() => "624100" + Interlocked.Increment(ref serial).ToString("000");

        /// <summary>
        /// The Login page's "Créer un compte" text link opens the registration page.
        /// </summary>
        static async Task<Nouveau> OpenNouveau()
        {
            TapText(await PageOf<Login>(), "Créer un compte");
            return await PageOf<Nouveau>();
        }

        /// <summary>Fills in the Nouveau page (zone, name, number, code and confirmation), ticks the terms and saves.</summary>
        static void Save(Nouveau page, string number, string zone = "Matam", string confirmation = "5555")
        {
            // A null zone leaves the picker empty, which gives the zone error.
            if (zone != null) Ui(() => Find<Picker>(page).SelectedItem = zone);
            Type(page, "Nom et Prénom ...", "KOUROUMA SEKOU");
            Type(page, "Téléphone personnel ...", number);
            Type(page, "Code d'acces", "5555");
            Type(page, "Confirmez code d'acces", confirmation);
            var save = Find<Button>(page, b => b.Text == "Enregistrer");
            // Saving stays disabled until the terms box is ticked; both states are asserted before
            // the click.
            Assert.False(Ui(() => save.IsEnabled));
            Ui(() => Find<CheckBox>(page).IsChecked = true);
            Assert.True(Ui(() => save.IsEnabled));
            Click(save);
        }

        /// <summary>The access code in the message the Login page shows after a registration (taps OK).</summary>
        static async Task<string> IssuedCode() => (await Dialog()).Split(':').Last().Trim();

        [Fact]
        public async Task Register_then_log_in_with_the_issued_code()
        {
            await StartFresh();
            var page = await OpenNouveau();
            // Tapping the terms text opens the Contrat page; its OK returns to the same Nouveau
            // page.
            TapText(page, "J'ai lu et j'accepte les termes et conditions d'utilisation.");
            Click(await PageOf<Contrat>(), "OK");
            await Until(() => AndroidHost.CurrentPage == page);
            var number = NewNumber();
            Save(page, number);

            // The issued code is the text after the last colon of the message.
            var code = await IssuedCode();
            Assert.Equal(State.AgentByPhone(long.Parse(number)).Code_Access, code);
            var login = await PageOf<Login>();
            // Login comes back with the new number filled in, shown with spaces, which are removed
            // before comparing.
            Assert.Equal(number, Ui(() => ((LoginVM)login.BindingContext).Numero_Tel.Replace(" ", "")));

            await LogIn(number, code);
            var home = await PageOf<Home>();
            Assert.StartsWith("KOUROUMA S", Ui(() => ((HomeVM)home.BindingContext).Nom));
            // The zone Matam chosen in Save is stored with ID_Zone 3 on the server.
            Assert.Equal(3, State.AgentByPhone(long.Parse(number)).ID_Zone);
        }

        [Theory]
        [InlineData(null, "624100999", "5555", "Vous devez indiquer une zone de travail!")]
        [InlineData("Matam", "62410", "5555", "Le Numéro Personnel doit être de 9 chiffres!")]
        [InlineData("Matam", "624100999", "5556", "Le code d'acces et la confirmation sont differents.")]
        [InlineData("Matam", "700000000", "5555", "Le numéro n'est pas reconu!")]
        [InlineData("Matam", Agent, "5555", "Echec : Ce numéro est déjà enregistré.")]
        public async Task Registration_errors_are_shown(string zone, string number, string confirmation, string message)
        {
            await StartFresh();
            Save(await OpenNouveau(), number, zone, confirmation);
            Assert.Equal(message, await Dialog());
            // On any of these errors the app stays on the registration page.
            Assert.IsType<Nouveau>(AndroidHost.CurrentPage);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public async Task Login_reloads_the_global_data_when_the_server_asks(bool reload)
        {
            await StartFresh();
            var whatsapp = State.GlobalData.Whatsapp;
            // The server's login answer asks for a reload only when this flag is set; the changed
            // Whatsapp number shows whether the app took new global data.
            State.UpdateDataPosAtLogin = reload;
            State.GlobalData.Whatsapp = "224629999999";
            try
            {
                await LogIn(Agent, AgentCode);
                await PageOf<Home>();
                Assert.Equal(reload ? "224629999999" : whatsapp, Data.globalData.Whatsapp);
            }
            finally { State.GlobalData.Whatsapp = whatsapp; State.UpdateDataPosAtLogin = true; }
        }

        [Fact]
        public async Task First_login_sends_the_position()
        {
            await StartFresh();
            var number = NewNumber();
            Save(await OpenNouveau(), number);
            var code = await IssuedCode();
            await LogIn(number, code);
            await PageOf<Home>();
            var agent = State.AgentByPhone(long.Parse(number));
            await Until(() => agent.Positions.Count > 0);
            Assert.Equal(StandIn.Location.Latitude, agent.Positions.Single().Latitude);
            Assert.Equal(StandIn.Location.Longitude, agent.Positions.Single().Longitude);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public async Task An_old_version_opens_the_update_page_whose_button_opens_the_store(bool canOpen)
        {
            await StartFresh();
            var minimum = State.VersionMinimale;
            // A minimum version of 4 on the server sends the login to the update page.
            State.VersionMinimale = 4;
            try
            {
                await LogIn(Agent, AgentCode);
                var page = await PageOf<Mise_A_Jour>();
                StandIn.CanOpen = canOpen;
                Click(page, "Mettre à jour");
                if (canOpen)
                    await Until(() => StandIn.Opened.Any(l => l.StartsWith("Launcher: https://play.google.com/store/apps/details?id=")));
                else
                    Assert.Equal("Votre appareil ne supporte pas cette fonctionnalité!", await Dialog());
            }
            finally { State.VersionMinimale = minimum; }
        }

        /// <summary>Runs a Program scenario in a child process on this phone's data; returns its exit code and output.</summary>
        static async Task<(int Code, string Output, string Errors)> Child(string scenario, string address)
        {
            // The child runs the test assembly as a program (see Program.Main) with the same
            // APPPOS_DATA, so it uses this phone's data.
            var start = new System.Diagnostics.ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet")
            { RedirectStandardOutput = true, RedirectStandardError = true, Environment = { ["APPPOS_DATA"] = AndroidHost.DataFolder } };
            foreach (var a in new[] { typeof(Program).Assembly.Location, scenario, address }) start.ArgumentList.Add(a);
            using var child = System.Diagnostics.Process.Start(start);
            // Both output streams are read while waiting, so a full pipe cannot hold up the child.
            var output = child.StandardOutput.ReadToEndAsync();
            var error = child.StandardError.ReadToEndAsync();
            // The child is killed if it has not exited after 90 seconds.
            try { await child.WaitForExitAsync(new CancellationTokenSource(TimeSpan.FromSeconds(90)).Token); }
            finally { if (!child.HasExited) child.Kill(); }
            return (child.ExitCode, await output, await error);
        }

        [Theory]
        [InlineData("logout", true)]
        [InlineData("no-connection", false)]
        public async Task The_app_ends_itself_and_the_next_start_opens_login(string scenario, bool serverUp)
        {
            await StartFresh();
            // Without a server the app opens the no-connection page, the scenario Program plays
            // for "no-connection".
            var (code, output, errors) = await Child(scenario, serverUp ? Address : "http://127.0.0.1:9/");
            Assert.Equal("", errors);
            Assert.Contains(Program.LastTap, output);
            // Program returns 0 only if the app was still running 20 s after the last tap, so a
            // non-zero code means the app ended itself.
            Assert.NotEqual(0, code);

            Launcher.Program.PointAt(Address);
            // On the same data, the next start in this process opens Login.
            Assert.IsType<Login>(await Restart());
        }

        [Fact]
        public async Task Declining_the_log_out_keeps_the_shell()
        {
            var home = await LoggedIn();
            TapFlyoutItem("Déconnexion");
            // Declining with Cancel keeps the same Home page open.
            Assert.Equal("Voulez vous vous déconnecter de l'application?", await Dialog(ok: false));
            Assert.Same(home, AndroidHost.CurrentPage);
        }
    }
}
