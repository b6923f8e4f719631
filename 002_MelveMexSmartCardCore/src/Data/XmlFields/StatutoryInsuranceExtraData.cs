/*
 * Binds statutory-insurance details. Rechtskreis only accepts the two Jurisdiction codes, the type
 * and RSA status stay strings, and the billing data nests below.
 */
namespace MelveMex.SmartCard.Core.Data.XmlFields
{
    using System.Xml.Serialization;

    [XmlType(AnonymousType = true, Namespace = "http://ws.gematik.de/fa/vsdm/vsd/v5.2")]
    public class StatutoryInsuranceExtraData
    {
        [XmlElement("Rechtskreis")]
        public Jurisdiction Jurisdiction { get; set; }

        [XmlElement("Versichertenart")]
        public string InsurantType { get; set; }

        [XmlElement("Versichertenstatus_RSA")]
        public string InsurantStatusRsa { get; set; }

        [XmlElement("Zusatzinfos_Abrechnung_GKV")]
        public StatutoryInsuranceBillingData StatutoryInsuranceBillingData { get; set; }
    }
}
