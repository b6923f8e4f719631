/*
 * Binds Status as an int, but keeps Gueltig_bis as an unparsed string, unlike the date fields
 * elsewhere.
 */
namespace MelveMex.SmartCard.Core.Data.XmlFields
{
    using System.Xml.Serialization;

    [XmlType(AnonymousType = true, Namespace = "http://ws.gematik.de/fa/vsdm/vsd/v5.2")]
    public class CoPaymentStatus
    {
        [XmlElement("Status", DataType = "int")]
        public int Status { get; set; }

        [XmlElement("Gueltig_bis")]
        public string ExpirationDate { get; set; }
    }
}
