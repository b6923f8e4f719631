/*
 * Binds a coverage period and its paying authority. Start and End are hidden from XmlSerializer
 * and reached through string properties in the yyyyMMdd format.
 */
namespace MelveMex.SmartCard.Core.Data.XmlFields
{
    using System;
    using System.Globalization;
    using System.Xml.Serialization;

    [XmlType(AnonymousType = true, Namespace = "http://ws.gematik.de/fa/vsdm/vsd/v5.2")]
    public class InsuranceCoverage
    {
        [XmlIgnore]
        public DateTime? Start{ get; set; }
        
        [XmlElement("Beginn")]
        public string StartString 
        {
            get => Start?.ToString("yyyyMMdd");
            // ParseExact with the invariant culture throws on any other layout, and on null, so
            // one bad Beginn stops the whole deserialization.
            set => Start = DateTime.ParseExact(value, "yyyyMMdd", CultureInfo.InvariantCulture);
        }

        [XmlIgnore]
        public DateTime? End { get; set; }
        
        [XmlElement("Ende")]
        public string EndString 
        {
            // An unset End returns null, so XmlSerializer writes no Ende element.
            get => End?.ToString("yyyyMMdd");
            set => End = DateTime.ParseExact(value, "yyyyMMdd", CultureInfo.InvariantCulture);
        }

        [XmlElement("Kostentraeger")]
        public PayingAuthority PayingAuthority { get; set; }
    }
}
