/*
 * An XML-serializable holder for a single text element that is read from the card's insurance
 * data.
 */
namespace MelveMex.SmartCard.Core.Data.XmlFields
{
    using System.Xml.Serialization;

    [XmlType(AnonymousType = true, Namespace = "http://ws.gematik.de/fa/vsdm/vsd/v5.2")]
    public class BenefitEntitlement
    {
        [XmlElement("Kennzeichnung")]
        public string Marking { get; set; }
    }
}
