/*
 * Carries one document for a printer, as text in RawDocument or as bytes in BinaryDocument, with
 * IsRawDocument saying which one holds it.
 */
namespace PrintServerSharedModels
{
  public class PrintItem
  {
    public int Id { get; set; }
    public bool IsRawDocument { get; set; }
    public string RawDocument { get; set; }
    public byte[] BinaryDocument { get; set; }
    public int PrinterId { get; set; }
    public string PrinterPath { get; set; }
    public LabelTypeEnum LabelType { get; set; }
    public enum LabelTypeEnum
    {
      EPL_LP2844 = 1,
      EPL_INTERMEC = 2,
      ZPL_GK420D = 3,
      PNG = 4,
      PDF = 5,
    }
  }
}
