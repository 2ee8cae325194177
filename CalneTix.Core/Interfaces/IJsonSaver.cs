/*
 * Defines how to store a JSON string under a key and read it back by that key.
 */
using System.Threading.Tasks;

namespace ObsaRen.Core.Interfaces
{
    public interface IJsonSaver
    {
         Task SaveJson(string jsonData, string key);
         Task<string> GetJson(string key);
    }
}
