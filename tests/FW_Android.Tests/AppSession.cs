using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Android.Content;
using FW_Android.Klasy;
using FW_Android.Klasy.Baza;
using Microsoft.AspNetCore.Builder;
using OfficeStandIn;
using StandIn;
using StandIn.Device;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FW_Android.Tests
{
    /// <summary>
    /// One phone with the app installed, talking to a fresh office server on a free loopback port.
    /// </summary>
    public sealed class AppSession : IDisposable
    {
        public readonly WebApplication Server;
        public readonly OfficeData Office;
        public readonly Phone Phone;
        readonly string dir = Path.Combine(Path.GetTempPath(), "fw-phone-" + Guid.NewGuid().ToString("N"));
        public string LastScreen { get; private set; }

        public AppSession()
        {
            Server = OfficeServer.Start("http://127.0.0.1:0");
            Office = OfficeServer.Data;
            Constans.APIAddress = Server.Urls.First() + "/";
            // A new phone is a new app process: the app has not opened its database yet.
            DbSynchro.db = null;
            Phone = new Phone(dir);
        }

        public ISharedPreferences Prefs => SharedPreferences.Get("Fieldworker");

        public string Boot() => LastScreen = Phone.Boot();

        /// <summary>Runs device commands; the screen after the last one.</summary>
        public string Run(params string[] commands)
        {
            foreach (var c in commands) LastScreen = Phone.Run(c);
            return LastScreen;
        }

        /// <summary>Waits until the given activity is on top.</summary>
        public void WaitFor<T>(int ms = 10000) where T : Android.App.Activity
            => Assert.True(Host.WaitUntil(() => Host.Top is T, ms), "expected " + typeof(T).Name + " on top, screen:\n" + Phone.Screen());

        public void WaitUntil(Func<bool> condition, string what, int ms = 10000)
            => Assert.True(Host.WaitUntil(condition, ms), "waited for " + what + ", screen:\n" + Phone.Screen());

        /// <summary>Boots and logs in through the login screen.</summary>
        public void LogIn(string login = "jan", string password = "jan123")
        {
            Boot();
            WaitFor<MainActivity>();
            Run("type loginText " + login, "type hasloText " + password, "tap buttonzaloguj");
            WaitFor<Start>();
            // Start's download after the login ends with the company's settings (where the office has
            // them; the bundled row is from 2011) and the technician's storages.
            int firma = Prefs.GetInt("firmaid", 0), technik = Prefs.GetInt("serwisantid", 0), magazyny;
            bool maUstawienia;
            lock (Office.Sync)
            {
                maUstawienia = Office.Where("ustawienia", "firmaID", firma).Any();
                magazyny = Office.Where("storages", "serwisantID", technik).Count;
            }
            WaitUntil(() =>
            {
                lock (DbSynchro.SyncObject)
                    return (!maUstawienia || DbSynchro.db.Table<ustawienia>().First().modified.Year > 2011)
                        && DbSynchro.db.Table<MobileStorage>().Count() == magazyny;
            }, "the login's download");
        }

        public JsonObject Technician(string login) => (JsonObject)Office.FindTechnicianByLogin(login);

        public void Dispose()
        {
            Server.StopAsync().Wait();
            ((IDisposable)Server).Dispose();
            try { Directory.Delete(dir, true); } catch (Exception) { }
        }
    }
}
