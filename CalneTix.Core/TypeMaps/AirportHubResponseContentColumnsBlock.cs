/*
 * Plain data holder for two parallel sets of header, image, text, link text and link fields,
 * numbered 1 and 2.
 */
namespace CalneTix.Core
{
    public class AirportHubResponseContentColumnsBlock
    {
        public string Header1 { get; set; }
        public string Image1 { get; set; }
        public string Text1 { get; set; }
        public string LinkText1 { get; set; }
        public string Link1 { get; set; }

        /// <summary>
        /// Same five fields as above for the second set.
        /// </summary>
        public string Header2 { get; set; }
        public string Image2 { get; set; }
        public string Text2 { get; set; }
        public string LinkText2 { get; set; }
        public string Link2 { get; set; }
    }
}
