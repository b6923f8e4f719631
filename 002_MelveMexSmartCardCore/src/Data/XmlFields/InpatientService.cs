/*
 * Binds an inpatient-service element: accommodation and participation values stay text, and the
 * percentage and maximum-rate values are parsed as decimal.
 */
namespace MelveMex.SmartCard.Core.Data.XmlFields
{
    using System.Xml.Serialization;

    [XmlType(AnonymousType = true, Namespace = "http://ws.gematik.de/fa/vsdm/vsd/v5.2")]
    public class InpatientService
    {
        [XmlElement("Stationaere_Wahlleistung_Unterkunft")]
        public string OptionalServiceAccomodation { get; set; }

        /// <summary>
        /// The decimal fields default to zero, so a missing element cannot be told apart from a
        /// zero value.
        /// </summary>
        [XmlElement("Prozentwert_Wahlleistung_Unterkunft")]
        public decimal OptionalServiceAccomodationPercentageQuotation { get; set; }
        
        [XmlElement("HoechstsatzWahlleistungUnterkunft")]
        public decimal OptionalServiceAccomodationMaximumRate { get; set; }

        /// <summary>
        /// An integer DataType on a string property keeps the value as digits in text, not as a
        /// number.
        /// </summary>
        [XmlElement("Stationaere_Wahlleistung_aerztliche_Behandlung", DataType = "integer")]
        public string OptionalServiceMedicalTreatment { get; set; }

        [XmlElement("Prozentwert_Wahlleistung_aerztliche_Behandlung")]
        public decimal OptionalServiceMedicalTreatmentPercentageQuotation { get; set; }
        
        [XmlElement("Teilnahme_ClinicCard_Verfahren")]
        public string ParticipationClinicCardProgram { get; set; }
    }
}
