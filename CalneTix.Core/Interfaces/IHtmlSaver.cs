/*
 * Defines how to store an HTML string under a key and read it back by that key.
 */
using System.Threading.Tasks;

namespace ObsaRen.Core.Interfaces
{
    public interface IHtmlSaver
    {
         Task SaveHtml(string html, string key);
         Task<string> GetHtml(string key);
    }
}
