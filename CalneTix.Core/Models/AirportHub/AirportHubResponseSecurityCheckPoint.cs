/*
 * Describes one security checkpoint entry returned by GetSecurityCheckPoints, with its terminal,
 * waiting time, status and alert flags.
 */
namespace CalneTix.Core.AirportHub
{
    public class AirportHubResponseSecurityCheckPoint
    {
        public string Terminal { get; set; }
        public int WaitTime { get; set; }
        public string Status { get; set; }
        public bool Alert { get; set; }
        public bool Testbed { get; set; }
        public string Indicator { get; set; }
    }
}
