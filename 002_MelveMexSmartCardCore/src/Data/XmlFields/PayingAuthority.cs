/*
 * Maps a payer element of the insurance data to a numeric code, a country code, a name and a
 * nested billing payer.
 */
namespace MelveMex.SmartCard.Core.Data.XmlFields
{
    using System.Xml.Serialization;

    [XmlType(AnonymousType = true, Namespace = "http://ws.gematik.de/fa/vsdm/vsd/v5.2")]
    public class PayingAuthority
    {
        /// <summary>
        /// This element is read as xs:int, so text that is not an integer makes deserialization
        /// throw.
        /// </summary>
        [XmlElement("Kostentraegerkennung", DataType = "int")]
        public int InstitutionCode { get; set; }

        [XmlElement("Kostentraegerlaendercode")]
        public string CountryCode { get; set; }

        [XmlElement("Name")]
        public string Name { get; set; }

        [XmlElement("AbrechnenderKostentraeger")]
        public BillingPayingAuthority BillingPayingAuthority { get; set; }
    }
}
