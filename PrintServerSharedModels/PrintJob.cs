/*
 * Records one print job: the consignment and receiver it serves, who created it and when, the
 * target agent and printer, and when it printed, null if it has not.
 */
using System;

namespace PrintServerSharedModels
{
    public class PrintJob
    {
        public int AccessCount { get; set; }
        public int? ConsignmentId { get; set; }
        public string ConsignmentNo { get; set; }
        public string CreatedBy { get; set; }
        public DateTime CreatedDT { get; set; }
        public int Id { get; set; }
        public int PrintAgentId { get; set; }
        public DateTime? PrintedDT { get; set; }
        public int PrinterId { get; set; }
        /// <summary>
        /// Holds a PrintTypeEnum value as a plain int. No property here converts it, so callers
        /// cast it themselves.
        /// </summary>
        public int PrintTypeId { get; set; }
        public string ReceiversName { get; set; }
        public enum PrintTypeEnum
        {
            Labels = 1,
            AddressLabel = 2,
            PDF = 3,
            Packing_Slip = 4,
        }
        public enum OrientationEnum
        {
            Landscape = 0,
            Potrait = 1
        }
    }
}
