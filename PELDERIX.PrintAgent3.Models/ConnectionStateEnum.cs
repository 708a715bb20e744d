/*
 * Four connection states numbered from zero, so an unassigned ConnectionStateEnum value reads as
 * Connecting.
 */
namespace PELDERIX.PrintAgent3.Models
{
    public enum ConnectionStateEnum
    {
        Connecting = 0,
        Connected = 1,
        Reconnecting = 2,
        Disconnected = 3
    }
}
