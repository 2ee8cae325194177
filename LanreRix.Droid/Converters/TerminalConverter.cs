/*
 * Maps a terminal code "T1" to "T4" to its display name, such as "T2" to "Terminal 2", using an
 * exact, case-sensitive match. Any other code, including "t1", gives an empty string.
 */
using Android.Content;

namespace LanreRix.Droid.Converters
{
    public static class TerminalConverter
    {
        public static string ConvertTerminal(string currentTerminalString)

        {
            string terminalString = string.Empty;
            // A null code reaches the default branch rather than throwing.
            switch (currentTerminalString)
            {
                case "T1":
                    terminalString = "Terminal 1";
                    break;
                case "T2":
                    terminalString = "Terminal 2";
                    break;
                case "T3":
                    terminalString = "Terminal 3";
                    break;
                case "T4":
                    terminalString = "Terminal 4";
                    break;
                default:
                    terminalString = "";
                    break;
            }

            return terminalString;
        }

    }
}
