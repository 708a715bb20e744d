/*
 * Three states numbered from one, so the default value zero matches no named member.
 */
namespace PELDERIX.PrintAgent3.Models
{
    public enum CurrentStateEnum
    {
        Offline = 1,
        Connected = 2,
        System_Down = 3
    }
}
