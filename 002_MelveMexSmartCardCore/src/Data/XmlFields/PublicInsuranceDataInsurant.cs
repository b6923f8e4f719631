/*
 * The anonymous insurant type inside the general insurance data: its coverage and its extra
 * information, each read from a nested element.
 */
namespace MelveMex.SmartCard.Core.Data.XmlFields
{
    using System.Xml.Serialization;

    [XmlType(AnonymousType = true, Namespace = "http://ws.gematik.de/fa/vsdm/vsd/v5.2")]
    public class PublicInsuranceDataInsurant
    {
        [XmlElement("Versicherungsschutz")]
        public InsuranceCoverage InsuranceCoverage { get; set; }

        [XmlElement("Zusatzinfos")]
        public ExtraData ExtraData { get; set; }
    }
}
