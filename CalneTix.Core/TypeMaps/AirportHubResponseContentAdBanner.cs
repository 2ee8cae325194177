/*
 * Holds an ad banner's image and text, with a flag marking it as advertisement.
 */
namespace CalneTix.Core
{
    public class AirportHubResponseContentAdBanner
    {
        public bool Advertisement { get; set; }
        public string Image { get; set; }
        public string Text { get; set; }
    }
}
