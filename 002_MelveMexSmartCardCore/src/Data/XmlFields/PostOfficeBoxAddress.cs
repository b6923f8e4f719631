/*
 * Binds a post-box address. The postal code and box stay strings, so leading zeros survive, and
 * the debugger display reaches into Country.Code.
 */
namespace MelveMex.SmartCard.Core.Data.XmlFields
{
    using System.Diagnostics;
    using System.Xml.Serialization;

    [XmlType(AnonymousType = true, Namespace = "http://ws.gematik.de/fa/vsdm/vsd/v5.2")]
    [DebuggerDisplay("{PostOfficeBox} {Country.Code}-{PostalCode} {City}")]
    public class PostOfficeBoxAddress
    {
        [XmlElement("Postleitzahl")]
        public string PostalCode { get; set; }

        [XmlElement("Ort")]
        public string City { get; set; }

        [XmlElement("Postfach")]
        public string PostOfficeBox { get; set; }

        [XmlElement("Land")]
        public Country Country { get; set; }
    }
}
