/*
 * Holds the fields read from an insurance card as plain properties. The byte-array constructor
 * hands the raw bytes to HealthInsuranceCardParser and copies every parsed value, Objects
 * included, onto the new instance. All decoding therefore happens in the parser, and any exception
 * it throws escapes the constructor. The parameterless constructor leaves everything at defaults.
 */
using System;
using System.Collections.Generic;
using MelveMex.SmartCard.Core.Helpers;

namespace MelveMex.SmartCard.Core.Data
{
    public class HealthInsuranceCard
    {
        #region Properties

        public string InsuranceName { get; set; }

        public string InsuranceInstitutionCode { get; set; }

        public string VknrWop { get; set; }

        public string InsurantNumber { get; set; }

        public string InsurantStatus { get; set; }

        public string InsurantStatusAddendum { get; set; }

        public string Title { get; set; }

        public string FirstName { get; set; }

        public string Affix { get; set; }

        public string LastName { get; set; }

        /// <summary>
        /// Unlike ValidUntil and ReadDate this is not nullable, so an unset value reads as
        /// default(DateTime) rather than null.
        /// </summary>
        public DateTime BirthDate { get; set; }

        public string Street { get; set; }

        public string CountryCode { get; set; }

        public string PostalCode { get; set; }

        public string City { get; set; }

        public DateTime? ValidUntil { get; set; }

        public DateTime? ReadDate { get; set; }

        /// <summary>
        /// Only derived types can reach this byte-keyed object table taken from the parser.
        /// </summary>
        protected Dictionary<byte, byte[]> Objects { get; set; }

        #endregion

        #region Constructor

        /// <summary>
        /// Leaves every string, both nullable dates and Objects null, and BirthDate at
        /// default(DateTime).
        /// </summary>
        public HealthInsuranceCard()
        {
        }

        public HealthInsuranceCard(byte[] rawData)
        {
            var parser = new HealthInsuranceCardParser(rawData);

            Objects = parser.Objects;
            InsuranceName = parser.InsuranceName;
            InsuranceInstitutionCode = parser.InsuranceInstitutionCode;
            VknrWop = parser.VknrWop;
            InsurantNumber = parser.InsurantNumber;
            InsurantStatus = parser.InsurantStatus;
            InsurantStatusAddendum = parser.InsurantStatusAddendum;
            Title = parser.Title;
            FirstName = parser.FirstName;
            Affix = parser.Affix;
            LastName = parser.LastName;
            BirthDate = parser.BirthDate;
            Street = parser.Street;
            CountryCode = parser.CountryCode;
            PostalCode = parser.PostalCode;
            City = parser.City;
            ValidUntil = parser.ValidUntil;
            ReadDate = parser.ReadDate;
        }
        #endregion
    }
}
