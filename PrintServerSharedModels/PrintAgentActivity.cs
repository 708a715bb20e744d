/*
 * Holds one logged print-agent event: a message, its detail, the UTC time it happened and the UTC
 * time it was logged. Its category is stored as an integer id, and a typed enum property reads and
 * writes that id.
 */
using System;

namespace PrintServerSharedModels
{
    public class PrintAgentActivity
    {
        public string Message { get; set; }
        public string Detail { get; set; }
        public DateTime EventUtc { get; set; }
        public DateTime LoggedUtc { get; set; }
        public int EventTypeId { get; set; }
        /// <summary>
        /// Casts directly to and from EventTypeId with no range check, so an id outside 1 to 4,
        /// such as the default 0, reads back as an undefined EventType value.
        /// </summary>
        public EventType EventTypeEnum { 
            get
            {
                return (EventType)this.EventTypeId;
            }
            set
            {
                this.EventTypeId = (int)value;
            }
        }
        public enum EventType
        {
            Unclassified = 1,
            Error = 2,
            Info = 3,
            Notification = 4,
        }
    }
}
