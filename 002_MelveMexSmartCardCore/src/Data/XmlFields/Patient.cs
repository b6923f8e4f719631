/*
 * Binds a person element: names, title and prefix stay as text, and two optional nested addresses
 * are carried. BirthDate and Gender are hidden from XmlSerializer and reached through string
 * properties that convert in both directions.
 */
namespace MelveMex.SmartCard.Core.Data.XmlFields
{
    using System;
    using System.Diagnostics;
    using System.Globalization;
    using System.Xml.Serialization;

    [XmlType(AnonymousType = true, Namespace = "http://ws.gematik.de/fa/vsdm/vsd/v5.2")]
    [DebuggerDisplay("{FirstName} {LastName}")]
    public class Patient
    {
        [XmlIgnore]
        public DateTime? BirthDate { get; set; }

        [XmlElement("Geburtsdatum")]
        public string BirthDateString 
        { 
            get => BirthDate?.ToString("yyyyMMdd");
            // Geburtsdatum must be exactly yyyyMMdd; other text, or null, makes ParseExact throw
            // during deserialization.
            set => BirthDate = DateTime.ParseExact(value, "yyyyMMdd", CultureInfo.InvariantCulture);
        }

        [XmlElement("Vorname")]
        public string FirstName { get; set; }

        [XmlElement("Nachname")]
        public string LastName { get; set; }

        [XmlIgnore]
        public Gender? Gender { get; set; }

        [XmlElement("Geschlecht")]
        public string GenderString 
        { 
            // Returning null when Gender is unset makes XmlSerializer omit Geschlecht on write.
            get
            {
                if (!Gender.HasValue)
                {
                    return null;
                }

                // Anything other than Male is written as F, which covers the only other member,
                // Female.
                return Gender == Data.XmlFields.Gender.Male ? "M" : "F";
            }
            set
            {
                switch (value)
                {
                    case "M":
                        Gender = Data.XmlFields.Gender.Male;
                        break;

                    case "F":
                        Gender = Data.XmlFields.Gender.Female;
                        break;

                    // Null, lowercase letters and any other code all clear Gender, so on a later
                    // write such a value is dropped rather than echoed back.
                    default:
                        Gender = null;
                        break;
                }
            }
        }

        [XmlElement("Vorsatzwort")]
        public string Prefix { get; set; }

        [XmlElement("Namenszusatz")]
        public string Affix { get; set; }

        [XmlElement("Titel")]
        public string Title { get; set; }

        [XmlElement("PostfachAdresse")]
        public PostOfficeBoxAddress PostOfficeBoxAddress { get; set; }

        /// <summary>
        /// This and PostOfficeBoxAddress are independent, so either, both or neither may be
        /// present.
        /// </summary>
        [XmlElement("StrassenAdresse")]
        public StreetAddress StreetAddress { get; set; }
    }
}
