/*
 * Result of a connection check: a success flag plus a short message and longer details text.
 */
namespace PELDERIX.PrintAgent3.Models
{
    public class ConnectionTest
    {
        public bool IsSuccess { get; set; }
        public string Message { get; set; }
        public string Details { get; set; }
    }
}
