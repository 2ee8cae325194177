/*
 * Data holder with four settable strings: image, header, text and link text.
 */
namespace CalneTix.Core
{
    public class AirportHubResponseContentTeasterBlock
    {
        public string Image { get; set; }
        public string Header { get; set; }
        public string Text { get; set; }
        public string LinkText { get; set; }
    }
}
