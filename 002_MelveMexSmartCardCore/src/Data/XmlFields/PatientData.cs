/*
 * The root object that XmlSerializer builds from the personal insurant data document; it wraps a
 * single insurant element.
 */
namespace MelveMex.SmartCard.Core.Data.XmlFields
{
    using System.Xml.Serialization;

    [XmlRoot("UC_PersoenlicheVersichertendatenXML", Namespace = "http://ws.gematik.de/fa/vsdm/vsd/v5.2")]
    public class PatientData
    {
        [XmlElement("Versicherter")]
        public PatientDataInsurant Insurant { get; set; }
    }
}
