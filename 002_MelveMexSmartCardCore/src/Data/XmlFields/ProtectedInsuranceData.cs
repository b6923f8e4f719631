namespace MelveMex.SmartCard.Core.Data.XmlFields
{
    using System.Xml.Serialization;

    /// <summary>
    /// The root object for the protected insurant data document; its co-payment status element is
    /// its only mapped member.
    /// </summary>
    [XmlRoot("UC_GeschuetzteVersichertendatenXML", Namespace = "http://ws.gematik.de/fa/vsdm/vsd/v5.2")]
    public class ProtectedInsuranceData
    {
        [XmlElement("Zuzahlungsstatus")]
        public CoPaymentStatus CoPaymentStatus { get; set; }
    }
}
