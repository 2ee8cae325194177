/*
 * Implements the JSON saver interface without storing anything: GetJson always completes with
 * null, and SaveJson discards its data.
 */
using System.Threading.Tasks;

namespace LanreRix.Droid.PlatformSpecific
{ 
    public class JsonSaver : ObsaRen.Core.Interfaces.IJsonSaver
    {
        public Task<string> GetJson(string key)
        {
            return Task.FromResult<string>(null);
        }

        public Task SaveJson(string jsonData, string key)
        {
            return Task.CompletedTask;
        }
    }
}
