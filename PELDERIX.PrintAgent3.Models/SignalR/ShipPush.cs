/*
 * Carries a ship host name and a username as two plain strings.
 */
using System;

namespace PELDERIX.PrintAgent3.Models.SignalR
{
    public class ShipPush
    {
        public String ShipHost { get; set; }
        public String Username { get; set; }
    }
}
