/*
 * Covers the path from boot to the main screen: Splash's choice of the next activity from stored
 * preferences, online and offline login on the login activity, and the server version prompt. Each
 * test runs in its own AppSession, seeds preferences or office data before Boot, and then waits
 * for an activity or a dialog, because these appear asynchronously. Pbkdf2 recomputes the password
 * hash independently, so the test can check the value the app stored.
 */
using System;
using System.Linq;
using StandIn;
using Xunit;

namespace FW_Android.Tests
{
    /// <summary>The start of the app: Splash's routing, the login screen and the version check.</summary>
    public class StartTests
    {
        /// <summary>
        /// Derives 32 bytes with PBKDF2 over SHA-256 from the UTF-8 password at 100000 iterations
        /// and renders them as uppercase hex, 64 characters. The app's stored Haslo must match this
        /// exactly, so a different iteration count, hash or letter case fails the online login
        /// test.
        /// </summary>
        static string Pbkdf2(string s, byte[] salt) => string.Concat(System.Security.Cryptography.Rfc2898DeriveBytes.Pbkdf2(System.Text.Encoding.UTF8.GetBytes(s), salt, 100000, System.Security.Cryptography.HashAlgorithmName.SHA256, 32).Select(b => b.ToString("X2")));

        /// <summary>
        /// Each row gives the minutes since the last login (null when no stamp is stored),
        /// remember-me, the pierwsze flag, the expected activity and whether the re-login toast
        /// shows. For example, a login 120 minutes ago with pierwsze 0 lands on the login activity
        /// with the toast, while one 10 minutes ago goes to Start. Both rows with pierwsze 1 land
        /// on the login activity without the toast.
        /// </summary>
        [Theory]
        [InlineData(null, false, 1, "MainActivity", false)]
        [InlineData(null, true, 0, "Start", false)]
        [InlineData(-10, false, 0, "Start", false)]
        [InlineData(-120, false, 0, "MainActivity", true)]
        [InlineData(-120, false, 1, "MainActivity", false)]
        public void SplashRoutesByRememberMeAndLastLogin(int? minutesAgo, bool rememberMe, int pierwsze, string screen, bool toast)
        {
            using (var app = new AppSession())
            {
                var e = app.Prefs.Edit().PutBoolean("ZapamietajMnie", rememberMe).PutInt("pierwsze", pierwsze);
                // The stamp is written with DateTime.ToString(), so it is in the current culture's
                // format. Leaving it out tests the path where no stamp is stored.
                if (minutesAgo != null) e.PutString("ostatnieLogowanie", DateTime.Now.AddMinutes(minutesAgo.Value).ToString());
                e.Commit();
                app.Boot();
                // Splash must be on top right after Boot, before its routing runs. The wait then
                // compares the top activity's type name with the expected one.
                Assert.IsType<Splash>(Host.Top);
                app.WaitUntil(() => Host.Top?.GetType().Name == screen, screen);
                Assert.Equal(toast, Host.Toasts.Contains("Zaloguj się ponownie"));
            }
        }

        [Fact]
        public void LogInOnlineStoresTheSessionAndOpensStart()
        {
            using (var app = new AppSession())
            {
                app.Boot();
                app.WaitFor<MainActivity>();
                // Remember-me is ticked before the credentials are typed. Once Start opens,
                // preferences must hold the login, a 16-byte Base64 salt, the matching hash, the
                // technician and firm ids, the technician's guid from the office, the flag and a
                // login stamp less than a minute old.
                app.Run("tap Zapamietaj", "type loginText jan", "type hasloText jan123", "tap buttonzaloguj");
                app.WaitFor<Start>();
                var p = app.Prefs;
                Assert.Equal("jan", p.GetString("Login", null));
                var salt = Convert.FromBase64String(p.GetString("HasloSol", ""));
                Assert.Equal(16, salt.Length);
                Assert.Equal(Pbkdf2("jan123", salt), p.GetString("Haslo", null));
                Assert.Equal(1, p.GetInt("serwisantid", 0));
                Assert.Equal(1, p.GetInt("firmaid", 0));
                Assert.Equal((string)app.Technician("jan")["guid"], p.GetString("techGuid", null));
                Assert.True(p.GetBoolean("ZapamietajMnie", false));
                Assert.True(DateTime.Now - DateTime.Parse(p.GetString("ostatnieLogowanie", "")) < TimeSpan.FromMinutes(1));
                // The technician's display name is stored after Start has opened, so it is polled
                // for.
                app.WaitUntil(() => p.GetString("daneSerwisanta", null) == "Jan Kowalski", "technician's name");
            }
        }

        [Fact]
        public void LogInIsRefusedForAWrongPasswordAndAnEmptyField()
        {
            using (var app = new AppSession())
            {
                app.Boot();
                app.WaitFor<MainActivity>();
                // With the password empty the refusal happens on the phone: the message dialog
                // shows and the office records no login attempt.
                app.Run("type loginText jan", "tap buttonzaloguj");
                Assert.Contains("Podaj login i hasło", app.LastScreen);
                Assert.Empty(app.Office.Arr("logins"));
                // The dialog is dismissed first. A wrong password is then refused, the app stays
                // on the login activity, and nothing is stored under Login.
                app.Run("dialog positive", "type hasloText zle", "tap buttonzaloguj");
                app.WaitUntil(() => Host.Dialogs.Any(d => d.MessageText == "Nieprawidłowy login lub hasło"), "the refusal");
                Assert.IsType<MainActivity>(Host.Top);
                Assert.Null(app.Prefs.GetString("Login", null));
            }
        }

        [Theory]
        [InlineData("jan123", true)]
        [InlineData("zle", false)]
        public void LogInOfflineChecksThePasswordOfTheLastOnlineLogin(string password, bool accepted)
        {
            using (var app = new AppSession())
            {
                // One online login is done first, and its stamp is then aged to 120 minutes so
                // Boot ends on the login activity. The offline command cuts the connection before
                // the second attempt.
                app.LogIn();
                app.Prefs.Edit().PutString("ostatnieLogowanie", DateTime.Now.AddMinutes(-120).ToString()).Commit();
                app.Boot();
                app.WaitFor<MainActivity>();
                app.Run("offline", "type hasloText " + password, "tap buttonzaloguj");
                if (accepted) app.WaitFor<Start>();
                else app.WaitUntil(() => Host.Dialogs.Any(d => d.MessageText == "Nieprawidłowy login lub hasło"), "the refusal");
                // In both cases the office has seen only the first login, so the offline attempt
                // is decided on the phone against what the earlier online login stored.
                Assert.Single(app.Office.Arr("logins"));
            }
        }

        /// <summary>
        /// Server version 1.1 is newer than the app's v1.0 and is offered. Neither 1.0 under pl-PL
        /// nor 1.00 under en-US is offered.
        /// </summary>
        [Theory]
        [InlineData("1.0", false, "pl-PL")]
        [InlineData("1.1", true, "pl-PL")]
        [InlineData("1.00", false, "en-US")]
        public void VersionCheckOffersANewerVersion(string serverVersion, bool offered, string culture)
        {
            using (var app = new AppSession())
            {
                // The culture is set on the host thread and restored to the phone's culture in
                // finally, so later tests are not affected.
                Host.Invoke(() => System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo(culture));
                try
                {
                    app.Office.AppVersion = serverVersion;
                    app.Boot();
                    app.WaitFor<MainActivity>();
                    // When no dialog is expected there is nothing to wait for, so the host is
                    // given a fixed 500 ms to settle before the screen is read.
                    if (offered) app.WaitUntil(() => Host.Dialogs.Any(), "the version dialog");
                    else Host.Settle(500);
                    var screen = app.Run("screen");
                    // The offer's button shows the server version with dots turned into commas,
                    // e.g. 1.1 becomes "Download v1,1". The app's own label stays v1.0 in every
                    // case.
                    Assert.Equal(offered, screen.Contains("button positive \"Download v" + serverVersion.Replace('.', ',') + "\""));
                    Assert.Contains("wersja TextView \"v1.0\"", screen);
                    // Accepting the offer opens the store's details page through a VIEW intent.
                    if (offered) Assert.Contains("intent: android.intent.action.VIEW market://details?id=", app.Run("dialog positive"));
                }
                finally { Host.Invoke(() => System.Globalization.CultureInfo.CurrentCulture = Host.Phone); }
            }
        }
    }
}
