/*
 * Turns a flight status code and a language code into the status label shown to the user, with
 * German and English as the only supported languages. The single static method switches first on
 * the upper-cased language and then on the exact, case-sensitive status code, so each language has
 * its own table of labels. A status that a table does not list falls back to the same label as
 * "none". An unsupported language yields an empty string.
 */
using System;
using Android.Content;

namespace LanreRix.Droid.Converters
{
    public static class StatusConverter
    {
        /// <summary>
        /// Returns the label for currentStatus in the given language. language must not be null,
        /// because it is upper-cased before the switch. currentStatus may be null, since a switch
        /// on a null string takes the default branch. For example, ("delayed", "de") gives
        /// "Verspätet" and ("delayed", "FR") gives an empty string. ("Delayed", "EN") gives
        /// "Schedule", because the status match is case-sensitive.
        /// </summary>
        public static string ConvertStatus(string currentStatus, string language)

        {
            // Stays empty when the language is neither DE nor EN, because the outer default branch
            // assigns nothing.
            string statusString = string.Empty;
            // Upper-casing lets "de", "De" and "DE" all select the German table; the status codes
            // get no such normalisation.
            switch (language.ToUpper())
            {
                case "DE":
                    switch (currentStatus)
                    {
                        case "none":
                            statusString = "Plan";
                            break;
                        case "delayed":
                            statusString = "Verspätet";
                            break;
                        case "cancelled":
                            statusString = "Annulliert";
                            break;
                        case "boarding":
                            statusString = "Boarding";
                            break;
                        case "boarded":
                            statusString = "Eingestiegen";
                            break;
                        case "offblocks":
                            statusString = "Abgerollt";
                            break;
                        case "onblocks":
                            statusString = "Auf Parkposition";
                            break;
                        case "reonblocks":
                            statusString = "Zurückgerollt auf Parkposition";
                            break;
                        case "departed":
                            statusString = "Gestartet";
                            break;
                        case "enroute":
                            statusString = "Unterwegs";
                            break;
                        case "approaching":
                            statusString = "Im Anflug";
                            break;
                        case "waitloop":
                            statusString = "Warteschleife";
                            break;
                        // "hold" shares its German label with "waitloop", while the English table
                        // gives the two codes distinct labels.
                        case "hold":
                            statusString = "Warteschleife";
                            break;
                        case "arrived":
                            statusString = "Angekommen";
                            break;
                        case "landed":
                            statusString = "Gelandet";
                            break;
                        case "baggage":
                            statusString = "Gepäckausgabe";
                            break;
                        case "baggagecomplete":
                            statusString = "Ende Gepäckausgabe";
                            break;
                        // "endbaggage" and "baggagecomplete" produce the same German text.
                        case "endbaggage":
                            statusString = "Ende Gepäckausgabe";
                            break;
                        // An unlisted or null status is shown as the planned state, the same as
                        // "none".
                        default:
                            statusString = "Plan";
                            break;
                    }
                    break;
                case "EN":
                    switch (currentStatus)
                    {
                        case "none":
                            statusString = "Schedule";
                            break;
                        case "delayed":
                            statusString = "Delayed";
                            break;
                        case "cancelled":
                            statusString = "Cancelled";
                            break;
                        case "boarding":
                            statusString = "Boarding";
                            break;
                        case "boarded":
                            statusString = "Boarded";
                            break;
                        case "offblocks":
                            statusString = "Off block";
                            break;
                        case "onblocks":
                            statusString = "On block";
                            break;
                        // English shows "reonblocks" the same as "onblocks", whereas German gives
                        // it its own label.
                        case "reonblocks":
                            statusString = "On block";
                            break;
                        case "departed":
                            statusString = "Departed";
                            break;
                        case "enroute":
                            statusString = "Enroute";
                            break;
                        case "approaching":
                            statusString = "Approaching";
                            break;
                        case "waitloop":
                            statusString = "Holding pattern";
                            break;
                        case "hold":
                            statusString = "Hold";
                            break;
                        case "arrived":
                            statusString = "Arrived";
                            break;
                        case "landed":
                            statusString = "Landed";
                            break;
                        case "baggage":
                            statusString = "Baggage";
                            break;
                        case "baggagecomplete":
                            statusString = "Baggage complete";
                            break;
                        case "endbaggage":
                            statusString = "End of baggage";
                            break;
                        // An unlisted status falls back to the scheduled label, matching "none".
                        default:
                            statusString = "Schedule";
                            break;
                    }
                    break;
                default:
                    break;
            }
            return statusString;
        }
    }
}
