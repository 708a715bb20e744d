/*
 * Describes one printer reached through a print agent: its name, path, site and online state. Its
 * label format and orientation are stored as integer ids behind enum properties, so setting either
 * form keeps the other in step.
 */
namespace PrintServerSharedModels
{
    public class PrintAgentPrinter
    {

        /// <summary>
        /// A new instance starts as a landscape PNG label printer, so LabelTypeId is 4 and
        /// OrientationId is 0 until changed.
        /// </summary>
        public PrintAgentPrinter() 
        {
            this.Orientation = OrientationEnum.Landscape;
            this.LabelType = LabelTypeEnum.PNG;
            this.IsLabelPrinter = true;
        }
        public int Id { get; set; }
        public int PrintAgentId { get; set; }
        public string Name { get; set; }
        public string PrinterPath { get; set; }
        public int LabelTypeId { get; set; }

        /// <summary>
        /// Casts LabelTypeId with no check, so an id outside 1 to 5 set directly reads back as an
        /// undefined LabelTypeEnum value.
        /// </summary>
        public LabelTypeEnum LabelType
        {
            get{
                return (LabelTypeEnum)LabelTypeId;
            }
            set{
                LabelTypeId = (int)value;
            }      
        }
        public bool IsLocalPrinter { get; set; }
        public int OrientationId { get; set; }

        public OrientationEnum Orientation
        {
            get
            {
                return (OrientationEnum)OrientationId;
            }
            set
            {
                OrientationId = (int)value;
            }
        }
        public bool Rotate { get; set; }
        public string SiteAgentPrinterName { get; set; }
        public string AgentPrinterName { get; set; }
        public bool IsOnline { get; set; }
        public int SiteId { get; set; }
        public bool IsLabelPrinter { get; set; }



        /// <summary>
        /// These numbers match PrintItem.LabelTypeEnum one for one, so a cast between the two keeps
        /// the same format.
        /// </summary>
        public enum LabelTypeEnum
        {
            EPL_LP2844 = 1,
            EPL_INTERMEC = 2,
            ZPL_GK420D = 3,
            PNG = 4,
            PDF = 5,
        }

        public enum OrientationEnum
        {
            Landscape = 0,
            Potrait = 1
        }
    }
}
