/*
 * Binds a street address entirely as strings, so house numbers with letters and postal codes with
 * leading zeros are kept as written. Postleitzahl, Ort and Land bind here just as in
 * PostOfficeBoxAddress.
 */
namespace MelveMex.SmartCard.Core.Data.XmlFields
{
    using System.Diagnostics;
    using System.Xml.Serialization;

    [XmlType(AnonymousType = true, Namespace = "http://ws.gematik.de/fa/vsdm/vsd/v5.2")]
    [DebuggerDisplay("{Street} {HouseNumber} {DeliveryInstructions} {Country.Code}-{PostalCode} {City}")]
    public class StreetAddress
    {
        [XmlElement("Postleitzahl")]
        public string PostalCode { get; set; }

        [XmlElement("Ort")]
        public string City { get; set; }

        [XmlElement("Land")]
        public Country Country { get; set; }

        [XmlElement("Strasse")]
        public string Street { get; set; }

        [XmlElement("Hausnummer")]
        public string HouseNumber { get; set; }

        [XmlElement("Anschriftenzusatz")]
        public string DeliveryInstructions { get; set; }
    }
}
