/*
 * Binds private-insurance details, where each repeated StationaereLeistungen element becomes one
 * entry of InpatientServices, which stays null when none appear.
 */
namespace MelveMex.SmartCard.Core.Data.XmlFields
{
    using System.Xml.Serialization;

    [XmlType(AnonymousType = true, Namespace = "http://ws.gematik.de/fa/vsdm/vsd/v5.2")]
    public class PrivateInsuranceExtraData
    {
        [XmlElement("PKV_Verbandstarif")]
        public string CollectiveRate { get; set; }

        [XmlElement("Beihilfeberechtigung")]
        public BenefitEntitlement BenefitEntitlement { get; set; }

        [XmlElement("StationaereLeistungen")]
        public InpatientService[] InpatientServices { get; set; }
    }
}
