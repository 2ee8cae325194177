/*
 * Data holder with five settable strings: header, image, text, link text and link.
 */
namespace CalneTix.Core
{
    public class AirportHubResponseContentTextBlock
    {
        public string Header { get; set; }
        public string Image { get; set; }
        public string Text { get; set; }
        public string LinkText { get; set; }
        public string Link { get; set; }
    }
}
