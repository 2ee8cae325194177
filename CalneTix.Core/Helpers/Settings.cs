// Helpers/Settings.cs
using System.Collections.Generic;
using System.Linq;
using Plugin.Settings.Abstractions;
using Plugin.Settings;
using CalneTix.Core.Helpers;
namespace CalneTix.Core.Helpers
{
    /// <summary>
    /// This is the Settings static class that can be used in your Core solution or in any
    /// of your client applications. All settings are laid out the same exact way with getters
    /// and setters. 
    /// </summary>
    public static class Settings
    {
        /// <summary>
        /// Every property below reads and writes through CrossSettings.Current on each access, so
        /// nothing is cached in this class and a value set anywhere is seen by the next read.
        /// </summary>
        private static ISettings AppSettings
        {
            get
            {
                return CrossSettings.Current;
            }
        }

        #region Setting Constants

        /// <summary>
        /// Each key is the name a value is stored under. Renaming a key leaves any value saved
        /// under the old name unreachable, and the getter falls back to its default.
        /// </summary>
        private const string SettingsKey = "settings_key";
        private static readonly string SettingsDefault = string.Empty;

        /// <summary>
        /// Pinned flights are kept as one opaque string whose format is decided by the code that
        /// writes it. Until something is written, the getter returns an empty string.
        /// </summary>
        private const string PinnedFlightsKey = "pinned_key";
        private static readonly string PinnedFlightsDefault = string.Empty;

        #region GPS

        /// <summary>
        /// GPS reads as off until a value is stored, because the default is false.
        /// </summary>
        private const string GPSEnabledKey = "gpsEnabled";
        private static readonly bool GPSEnabledDefault = false;

        #endregion

        #region Default language

        /// <summary>
        /// With no stored language the getter returns "DE". A stored value is returned as written,
        /// with no case or validity check.
        /// </summary>
        private const string LanguageKey = "language_key";
        private static readonly string LanguageDefault = "DE";

        #endregion

        #region Registration ID

        /// <summary>
        /// Reads as an empty string until a registration id has been stored.
        /// </summary>
        private const string RegistrationIdKey = "registrationId_key";
        private static readonly string RegistrationIdDefault = string.Empty;
        #endregion

        #region Menu HTML

        #region De

        private const string MenuHTMLDeKey = "menuhtmlde_key";

        /// <summary>
        /// The initializer refers to the menuHtmlDe constant declared after it. This works because
        /// a const is resolved at compile time, whereas a static readonly field that read another
        /// static readonly field declared later would still see null.
        /// </summary>
        private static readonly string MenuHTMLDeDefault = menuHtmlDe;

        /// <summary>
        /// Built-in German menu markup, returned by MenuHTMLDe while nothing is stored under
        /// MenuHTMLDeKey. Doubled quotes are the verbatim-string escape for one quote character.
        /// </summary>
        private const string menuHtmlDe =
    @"<div style=""color: white; font-family: Tahoma, sans-serif; font-size: large""><p><a href=""#"" style=""color: white; border-style: none; text-decoration: none"">Der Flughafen Vallezo</a></p><p><a href=""http://www.flughafen-vallezo.de/#c24956"" target=""_blank"" style=""color: white; border-style: none; text-decoration: none"">Flugankünfte</a></p><p><a href=""http://www.flughafen-vallezo.de/#c24959"" target=""_blank"" style=""color: white; border-style: none; text-decoration: none"">Flugabflüge</a></p><p><a href=""http://www.flughafen-vallezo.de/#c24961"" target=""_blank"" style=""color: white; border-style: none; text-decoration: none"">R&uuml;ckg&auml;bige für Flüge nach/aus dem EU-Ausland</a></p><p><a href=""http://www.flughafen-vallezo.de/#c24962"" target=""_blank"" style=""color: white; border-style: none; text-decoration: none"">Bus und Bahn</a></p><p><a href=""#"" style=""color: white; border-style: none; text-decoration: none"">Geschäftsreise</a></p><p ><a href=""http://www.flughafen-vallezo.de/#c25041"" target=""_blank"" style=""color: white; border-style: none; text-decoration: none"">Wir vermieten Ihnen Büroräume</a></p><p><a href=""http://www.flughafen-vallezo.de/#c24984"" target=""_blank"" style=""color: white; border-style: none; text-decoration: none"">Konferenzzentrum City F</a></p><p><a href=""http://www.flughafen-vallezo.de/#c24985"" target=""_blank"" style=""color: white; border-style: none; text-decoration: none"">Die Schnittstelle</a></p><p><a href=""# "" style=""color: white; border-style: none; text-decoration: none"">Im Alltag</a></p></div>";
        #endregion

        #region En

        private const string MenuHTMLEnKey = "menuhtmlen_key";

        /// <summary>
        /// Same arrangement as the German default: the const below supplies the value regardless of
        /// declaration order.
        /// </summary>
        private static readonly string MenuHTMLEnDefault = menuHtmlEn;

        /// <summary>
        /// Built-in English menu markup, returned by MenuHTMLEn while nothing is stored under
        /// MenuHTMLEnKey.
        /// </summary>
        private const string menuHtmlEn =
    @"<div style=""font-family: Tahoma, sans-serif;color:white;font-size:large""><p><a href=""#"" style=""color: white; border-style: none; text-decoration: none"">Vallezo Airport A-Z</a></p><p><a href=""http://www.flughafen-vallezo.de/#c27366"" target=""_blank"" style=""color:white;text-decoration:none;border-style:none "">Arrivals</a></p><p><a href=""http://www.flughafen-vallezo.de/#c27369"" target=""_blank"" style=""color:white;text-decoration:none;border-style:none"">Departures</a></p><p><a href=""http://www.flughafen-vallezo.de/#c27372"" target=""_blank"" style=""color:white;text-decoration:none;border-style:none"">Refunds for flights to/from EU countries</a></p><p><a href=""http://www.flughafen-vallezo.de/#c27373"" target=""_blank"" style=""color:white;text-decoration:none;border-style:none"">Bus and Rail</a></p><p><a href=""# "" style=""color:white;text-decoration:none;border-style: none"">Business Trip&nbsp;</a></p><p><a href=""http://www.flughafen-vallezo.de/#c27376"" target=""_blank"" style=""color:white;text-decoration:none;border-style:none"">We lease office space to you</a></p><p><a href=""http://www.flughafen-vallezo.de/#c27378"" target=""_blank"" style=""color:white;text-decoration:none;border-style:none"">Conference Center City F</a></p><p><a href=""http://www.flughafen-vallezo.de/#c27379"" target=""_blank"" style=""color:white;text-decoration:none;border-style:none"">The Interface</a></p><p><a href=""# "" style=""color:white;text-decoration:none;border-style: none"">In everyday Life</a></p></div>";

        #endregion

        #endregion

        #region Tooltip

        /// <summary>
        /// The acceptance flag reads false until something stores true.
        /// </summary>
        private const string DataProtectionAcceptedKey = "dataProtection_key";
        private static readonly bool DataProtectionAcceptedDefault = false;

        #endregion

        #endregion

        /// <summary>
        /// General settings
        /// </summary>
        public static string GeneralSettings
        {
            get
            {
                // GetValueOrDefault returns SettingsDefault when the key has never been written.
                return AppSettings.GetValueOrDefault(SettingsKey, SettingsDefault);
            }
            set
            {
                // AddOrUpdateValue replaces any earlier value stored under the same key.
                AppSettings.AddOrUpdateValue(SettingsKey, value);
            }
        }

        /// <summary>
        /// Pinned flights
        /// </summary>
        public static string PinnedFlights
        {
            get
            {
                // Returns the pinned-flights string exactly as last stored, so callers parse and
                // re-serialize it themselves.
                return AppSettings.GetValueOrDefault(PinnedFlightsKey, PinnedFlightsDefault);
            }
            set
            {
                AppSettings.AddOrUpdateValue(PinnedFlightsKey, value);
            }
        }

        /// <summary>
        /// GPS settings
        /// </summary>
        public static bool GPSEnabled
        {
            get
            {
                // The typed overload reads a bool, so the key must always be written with a bool
                // value.
                return AppSettings.GetValueOrDefault(GPSEnabledKey, GPSEnabledDefault);
            }
            set
            {
                AppSettings.AddOrUpdateValue(GPSEnabledKey, value);
            }
        }

        /// <summary>
        /// Default laguage
        /// </summary>
        public static string Language
        {
            get
            {
                // Read on each access, so a language change takes effect at the next read.
                return AppSettings.GetValueOrDefault(LanguageKey, LanguageDefault);
            }
            set
            {
                AppSettings.AddOrUpdateValue(LanguageKey, value);
            }
        }

        #region Registration ID

        public static string RegistrationId
        {
            get
            {
                // Empty until a registration id has been stored.
                return AppSettings.GetValueOrDefault(RegistrationIdKey, RegistrationIdDefault);
            }
            set
            {
                AppSettings.AddOrUpdateValue(RegistrationIdKey, value);
            }
        }

        public static string MenuHTMLDe
        {
            get
            {
                // Once any value is stored under this key, the getter returns it instead of the
                // built-in German markup.
                return AppSettings.GetValueOrDefault(MenuHTMLDeKey, MenuHTMLDeDefault);
            }
            set
            {
                AppSettings.AddOrUpdateValue(MenuHTMLDeKey, value);
            }
        }

        public static string MenuHTMLEn
        {
            get
            {
                // Once any value is stored under this key, the getter returns it instead of the
                // built-in English markup.
                return AppSettings.GetValueOrDefault(MenuHTMLEnKey, MenuHTMLEnDefault);
            }
            set
            {
                AppSettings.AddOrUpdateValue(MenuHTMLEnKey, value);
            }
        }

        public static bool DataProtectionAccepted
        {
            get
            {
                // Stays false until acceptance has been recorded, so code that checks it will keep
                // treating the agreement as not given.
                return AppSettings.GetValueOrDefault(DataProtectionAcceptedKey, DataProtectionAcceptedDefault);
            }
            set
            {
                AppSettings.AddOrUpdateValue(DataProtectionAcceptedKey, value);
            }
        }

        #endregion
    }
}
