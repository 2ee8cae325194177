/*
 * Keeps menu HTML in two Settings slots, choosing the German slot only when the key is exactly
 * "menu_de"; any other key, such as "menu_en", uses the English slot. A null key throws at Equals.
 */
using CalneTix.Core.Helpers;
using System.Threading.Tasks;

namespace LanreRix.Droid.PlatformSpecific
{
    public class HtmlSaver : ObsaRen.Core.Interfaces.IHtmlSaver
    {
        public async Task<string> GetHtml(string key)
        {
            if (key.Equals("menu_de"))
            {
                return Settings.MenuHTMLDe;
            }
            else
            {
                return Settings.MenuHTMLEn;
            }
        }

        public async Task SaveHtml(string html, string key)
        {
            if (key.Equals("menu_de"))
            {
                Settings.MenuHTMLDe = html;
            }
            else
            {
                Settings.MenuHTMLEn = html;
            }
        }
    }
}
