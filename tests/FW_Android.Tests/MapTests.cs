using System;
using System.Linq;
using FW_Android.Activities;
using FW_Android.Klasy;
using FW_Android.Klasy.Baza;
using StandIn;
using Xunit;
using Xunit.Abstractions;

namespace FW_Android.Tests
{
    public class MapTests
    {
        readonly ITestOutputHelper output;
        public MapTests(ITestOutputHelper output) { this.output = output; }

        [Fact]
        public void ExploreHistory()
        {
            using (var app = new AppSession())
            {
                app.LogIn();
                Host.Invoke(() => Host.Top.StartActivity(new Android.Content.Intent(Host.Top, typeof(Historia)).PutExtra("ZlecenieID", 1001)));
                app.WaitFor<Historia>();
                Host.Settle(500);
                output.WriteLine(app.Run("screen"));
                output.WriteLine(app.Run("tap phoneButton 0"));
                output.WriteLine(app.Run("tap button1 1"));
                output.WriteLine(app.Run("tap listaHistoria 1"));
                output.WriteLine(app.Run("dialog 0"));
                output.WriteLine(app.Run("tap listaDatyUwagi 0"));
            }
        }

        [Fact]
        public void Explore()
        {
            using (var app = new AppSession())
            {
                app.LogIn();
                output.WriteLine(app.Run("tap menuButton"));
                output.WriteLine(app.Run("tap sideMenu 3"));
                app.WaitFor<KnowledgeBase>();
                Host.Settle(500);
                output.WriteLine(app.Run("screen"));
                output.WriteLine(app.Run("tap listaWiedzy 0"));
                output.WriteLine(app.Run("tap #2"));
                output.WriteLine(app.Run("back", "back"));
                output.WriteLine(app.Run("tap menuButton", "tap sideMenu 2"));
                Host.Settle(500);
                output.WriteLine(app.Run("screen"));
            }
        }
    }
}
