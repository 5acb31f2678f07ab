/*
 * Output per recipient: PDF embeds the XML, while XRechnung delivers the XML file alone.
 */
namespace InvoiceFormatter.Enums
{
    /// <summary>RechnungsartEnum</summary>
    public enum RechnungsartEnum
    {
        PDF = 0,
        XRechnung = 1
    }
}
