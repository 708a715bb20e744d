/*
 * Plain settable pair of strings holding a print server path and a ship server path.
 */
namespace PELDERIX.PrintAgent3.Models
{
    public class BackendServicePaths
    {
        public string PrintServer { get; set; }
        public string ShipServer { get; set; }
    }
}
