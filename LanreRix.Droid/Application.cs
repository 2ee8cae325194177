/*
 * Registers factories in ServiceContainer when the Android process starts: the flights view model
 * for the "Android" platform, plus the web service and the HTML and JSON savers behind their
 * interfaces. BaseActivity resolves its view model in a field initializer, so these registrations
 * must exist before any activity is built.
 */
using System;
using Android.App;
using Android.Runtime;
using Android.Util;
using CalneTix.Core.Helpers;
using CalneTix.Core.Interfaces;
using CalneTix.Core.Services;
using CalneTix.Core.ViewModels;
using LanreRix.Droid.PlatformSpecific;
using ObsaRen.Core.Interfaces;

namespace LanreRix.Droid
{
    [Application]
    public class Application : Android.App.Application
    {
        public Application(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        public override void OnCreate()
        {
            base.OnCreate();

            ServiceContainer.Register<FlightsViewModel>(() => new FlightsViewModel("Android"));

            ServiceContainer.Register<IWebService>(() => new AirportHubService());

            ServiceContainer.Register<IHtmlSaver>(() => new HtmlSaver());

            ServiceContainer.Register<IJsonSaver>(() => new JsonSaver());
        }
    }
}
