/*
 * Plain data holder for a content block with a header, two text fields, an image and one link with
 * its display text.
 */
namespace CalneTix.Core
{
    public class AirportHubResponseContentTextBlockAlternative
    {
        public string Header { get; set; }
        public string Text1 { get; set; }
        public string Image { get; set; }
        public string Text2 { get; set; }
        public string LinkText { get; set; }
        public string Link { get; set; }
    }
}
