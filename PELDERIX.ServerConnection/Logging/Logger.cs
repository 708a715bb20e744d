/*
 * Logs errors with their exception through one log4net logger; without text, the exception's
 * message serves as the text.
 */
using log4net;
using System;

namespace PELDERIX.PrintAgent3.Logging
{
    public static class Logger
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(Logger));

        public static void Error(Exception ex)
        {
            log.Error(ex.Message, ex);
        }

        public static void Error(Exception ex, string text)
        {
            log.Error(text, ex);
        }
    }
}
