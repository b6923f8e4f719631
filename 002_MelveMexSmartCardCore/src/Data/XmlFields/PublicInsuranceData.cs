/*
 * The root object for the general insurance data document, holding the insurant element with its
 * coverage and extra details.
 */
namespace MelveMex.SmartCard.Core.Data.XmlFields
{
    using System.Xml.Serialization;

    [XmlRoot("UC_AllgemeineVersicherungsdatenXML", Namespace = "http://ws.gematik.de/fa/vsdm/vsd/v5.2")]
    public class PublicInsuranceData
    {
        [XmlElement("Versicherter")]
        public PublicInsuranceDataInsurant Insurant { get; set; }
    }
}
