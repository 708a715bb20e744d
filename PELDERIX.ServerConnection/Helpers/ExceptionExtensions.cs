/*
 * Follows InnerException down to the deepest exception and returns its message, or the exception's
 * own message if it has none.
 */
using System;

namespace PELDERIX.ServerConnection.Helpers
{
    public static class ExceptionExtensions
    {
        public static string GetInnerMostMessage(this Exception ex)
        {
            while (ex.InnerException != null)
            {
                ex = ex.InnerException;
            }
            return ex.Message;
        }
    }
}
