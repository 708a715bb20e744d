/*
 * One log entry, a timestamp with its text, as returned in lists by EventLog.
 */
using System;

namespace PELDERIX.PrintAgent3.Models
{
    public class EventMessage
    {
        public DateTime EventDT { get; set; }
        public String Message { get; set; }
    }
}
