using System;
using Xunit;

namespace LanreRix.Tests
{
    /// <summary>
    /// The main screen's jobs, driven through the device as a user drives them.
    /// </summary>
    public class ListJobsTests
    {
        [Fact]
        public void StartShowsTheSplashThenThreeTabsWithTheArrivals()
        {
            using var app = AppSession.Start();

            Assert.StartsWith("== StartScreenActivity ==", app.BootScreen);
            var main = app.BootScreen.Substring(app.BootScreen.IndexOf("== MainActivity =="));
            Assert.Contains("tab0=\"Ankunft\"(selected) tab1=\"Abflug\" tab2=\"Meine Flüge\"", main);
            Assert.Contains("\"LH 2117  Lufthansa\"", main);
        }
    }
}
