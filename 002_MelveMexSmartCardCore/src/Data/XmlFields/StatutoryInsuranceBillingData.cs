/*
 * Parses both reimbursement elements as int: they default to zero when absent, and non-integer
 * text makes deserialization throw. WOP stays text.
 */
namespace MelveMex.SmartCard.Core.Data.XmlFields
{
    using System.Xml.Serialization;

    [XmlType(AnonymousType = true, Namespace = "http://ws.gematik.de/fa/vsdm/vsd/v5.2")]
    public class StatutoryInsuranceBillingData
    {
        [XmlElement("Kostenerstattung_ambulant", DataType = "int")]
        public int ReimbursementOutpatient { get; set; }

        [XmlElement("Kostenerstattung_stationaer", DataType = "int")]
        public int ReimbursementInpatient { get; set; }

        [XmlElement("WOP")]
        public string WopCode { get; set; }
    }
}
