/*
 * Drives the app through start, login, resume after a long background and login errors, using the
 * Harness helpers and checking the page shown after each step. Stored credentials are checked in
 * SecureStorage, Preferences and the Akavache cache, and login errors are read back as dialog
 * texts.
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
    /// <summary>J1–J4: start, login, registration, log out.</summary>
    public class AccountTests
    {
        [Fact]
        public async Task Start_without_server_shows_no_connection_then_login_with_server_then_shell_within_the_hour()
        {
            Assert.IsType<Pas_De_Connexion>(await StartFresh(serverUp: false));

            // A fresh start with the server up lands on Login and has already filled Data.Produit,
            // so product data is loaded before any login.
            Assert.IsType<Login>(await StartFresh());
            Assert.NotEmpty(Data.Produit);

            await LogIn(Agent, AgentCode);
            await PageOf<Home>();
            // Restarting right after login is expected to skip Login and open Home directly, the
            // within-the-hour case of the test name.
            Assert.IsType<Home>(await Restart());
        }

        [Fact]
        public async Task Resume_after_a_day_in_the_background_goes_back_to_login()
        {
            await LoggedIn();
            await AndroidHost.Sleep();
            // Setting App.Delais 25 hours back while asleep plays a day in the background, so
            // Resume is expected to return to Login.
            App.Delais = DateTime.Now.AddHours(-25);
            await AndroidHost.Resume();
            await PageOf<Login>();
        }

        [Fact]
        public async Task Login_shows_the_agent_and_remembers_the_phone()
        {
            await StartFresh();
            await LogIn(Agent, AgentCode, remember: true);
            var home = await PageOf<Home>();
            var vm = Ui(() => (HomeVM)home.BindingContext);
            Assert.StartsWith("DIALLO ALP", vm.Nom);
            Assert.Equal(Data.dataEvtetix.SSolde, vm.Solde);
            // The access code is kept in secure storage only, neither in the preferences nor in the plain cache.
            Assert.Equal((AgentCode, false), (await SecureStorage.GetAsync("MotDePasse"), Preferences.ContainsKey("MotDePasse")));
            // Akavache's GetObject throws KeyNotFoundException for a key that was never stored, so
            // this proves Code_Acces is absent from the LocalMachine cache.
            Assert.Throws<KeyNotFoundException>(() => Akavache.BlobCache.LocalMachine.GetObject<string>("Code_Acces").GetAwaiter().GetResult());

            // A new Login page built after remember: true prefills Numero_Tel with the agent's
            // number; spaces are stripped before comparing, since the field may show it grouped.
            var login = Ui(() => new Login());
            Assert.Equal(Agent, Ui(() => ((LoginVM)login.BindingContext).Numero_Tel.Replace(" ", "")));
        }

        /// <summary>
        /// Each row is phone, code and expected dialog text: an empty phone, an empty code, then a
        /// number with no account; the page must stay on Login.
        /// </summary>
        [Theory]
        [InlineData("", "1234", "Vous devez renseigner le champ numéro de téléphone")]
        [InlineData("622000001", "", "Vous devez renseigner le Code d'acces")]
        [InlineData("622999999", "1234", "Ce compte n'existe pas!")]
        public async Task Login_errors_are_shown(string phone, string code, string message)
        {
            await StartFresh();
            await LogIn(phone, code);
            Assert.Equal(message, await Dialog());
            Assert.IsType<Login>(AndroidHost.CurrentPage);
        }

        [Fact]
        public async Task Wrong_code_shows_the_server_message()
        {
            await StartFresh();
            // The test requires only a non-blank message for the wrong code, not a fixed text.
            await LogIn(Agent, "9999");
            Assert.False(string.IsNullOrWhiteSpace(await Dialog()));
            Assert.IsType<Login>(AndroidHost.CurrentPage);
        }
    }
}
