/*
 * String constants for two services, the main agent and its crash handler, each given a short
 * service name, a display name and a description.
 */
namespace PELDERIX.PrintAgent3.Models
{
    public class Constants
    {
        public const string SERVICE_DESCRIPTION = "Print Agent 3 Service";
        public const string SERVICE_DISPLAY_NAME = "Print Agent 3";
        public const string SERVICE_NAME = "pa3";

        public const string CRASHHANDLER_SERVICE_DESCRIPTION = "Print Agent 3 Crash Handler";
        public const string CRASHHANDLER_SERVICE_DISPLAY_NAME = "Print Agent 3 Crash Handler";
        public const string CRASHHANDLER_SERVICE_NAME = "pa3crash";
    }
}
