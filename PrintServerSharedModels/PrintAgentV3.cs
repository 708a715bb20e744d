/*
 * Describes one print agent as listed for a site: its identity, its connection details, who
 * associated or deactivated it and when, and whether it has printers. DisplayName attributes give
 * properties captions for components that read System.ComponentModel metadata. State folds the
 * nullable dates and the printer flag into one status label.
 */
using System;
using System.ComponentModel;

namespace PrintServerSharedModels
{
    public class PrintAgentV3
    {

        [DisplayName("Id")]
        public int Id { get; set; }
        [DisplayName("UId")]
        public Guid UId { get; set; }
        [DisplayName("Site Id")]
        public int SiteId { get; set; }
        [DisplayName("Site name")]
        public string SiteName { get; set; }
        [DisplayName("Agent Name")]
        public string AgentName { get; set; }
        [DisplayName("Created DT")]
        public DateTime CreatedDt { get; set; }
        [DisplayName("Connection Id")]
        public string ConnectionId { get; set; }
        /// <summary>
        /// Null while no connection time is recorded.
        /// </summary>
        [DisplayName("Connected DT")]
        public DateTime? ConnectedDt { get; set; }
        [DisplayName("Version")]
        public string Version { get; set; }
        [DisplayName("Connected Host")]
        public string ConnectedHost { get; set; }
        [DisplayName("Fall Back Loop Secs")]
        public int FallBackLoopSecs { get; set; }
        [DisplayName("Uses Proxy")]
        public bool UsesProxy { get; set; }
        [DisplayName("Assosiated Dt")]
        public DateTime? AssosiatedDt { get; set; }
        [DisplayName("Assosiated By")]
        public string AssosiatedBy { get; set; }
        [DisplayName("Preferred Host")]
        public string PreferredHost { get; set; }
        [DisplayName("Deactivated By")]
        public string DeactivatedBy { get; set; }
        [DisplayName("Deactivated Dt")]
        public DateTime? DeactivatedDt { get; set; }
        [DisplayName("Has Printers")]
        public bool HasPrinters { get; set; }

        /// <summary>
        /// Checks run in priority order: a deactivation date wins, then having printers, then an
        /// association date. For example, an agent with AssosiatedDt set, HasPrinters true and no
        /// DeactivatedDt reads "Ready", not "Linked". An agent with none of these set reads "Init
        /// Only".
        /// </summary>
        [DisplayName("State")]
        public string State
        {
            get
            {
                if (DeactivatedDt.HasValue) return "Deactivated";
                if (HasPrinters) return "Ready";
                if (AssosiatedDt.HasValue) return "Linked";
                return "Init Only";
            }
        }
        public string IpAddress { get; set; }
    }
}
