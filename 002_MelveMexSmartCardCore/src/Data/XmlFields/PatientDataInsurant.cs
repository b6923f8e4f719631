/*
 * Pairs Versicherten_ID with the nested Person element; the debugger display reads names through
 * Patient.
 */
namespace MelveMex.SmartCard.Core.Data.XmlFields
{
    using System.Diagnostics;
    using System.Xml.Serialization;

    [XmlType(AnonymousType = true, Namespace = "http://ws.gematik.de/fa/vsdm/vsd/v5.2")]
    [DebuggerDisplay("{InsurantId} {Patient.FirstName} {Patient.LastName}")]
    public class PatientDataInsurant
    {
        [XmlElement("Versicherten_ID")]
        public string InsurantId { get; set; }

        [XmlElement("Person")]
        public Patient Patient { get; set; }
    }
}
