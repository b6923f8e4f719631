using System;
using System.Linq;
using MelveMex.Sync.AppData;
using MvvmCross.ViewModels;
using SQLite;

namespace CalmeTor.Core.Models
{
    /// <summary>A record the app stores: a new one gets its id and creation time when it is saved.</summary>
    public interface IStoredModel
    {
        Guid Id { get; set; }
        DateTime? CreatedAt { get; set; }
    }

    public static class StoredModelExtensions
    {
        /// <summary>A record not yet stored gets its id and creation time.</summary>
        public static void IdentifyIfNew(this IStoredModel model, DateTime now)
        {
            if (model.Id == Guid.Empty)
            {
                model.Id = Guid.NewGuid();
                model.CreatedAt = now;
            }
        }
    }

    /// <summary>A patient of the midwife; her location is the place where she was last visited.</summary>
    public class Patient : IStoredModel
    {
        [PrimaryKey]
        public Guid Id { get; set; }
        public string MelveMexRechId { get; set; }
        public string Title { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public DateTime? Birthday { get; set; }
        public string Street { get; set; }
        public string PostalCode { get; set; }
        public string City { get; set; }
        public string CountryCode { get; set; }
        public string PhoneNumber { get; set; }
        public string SecondPhoneNumber { get; set; }
        public string Email { get; set; }
        public string Comment { get; set; }
        public double? Latitude { get; set; }
        public double? Longitude { get; set; }
        public DateTime? CreatedAt { get; set; }

        [Ignore]
        public Location Location
        {
            get => Latitude.HasValue && Longitude.HasValue ? new Location(Latitude.Value, Longitude.Value) : null;
            set
            {
                Latitude = value?.Latitude;
                Longitude = value?.Longitude;
            }
        }

        [Ignore]
        public Country Country => string.IsNullOrWhiteSpace(CountryCode) ? null : new Country(CountryCode);

        [Ignore]
        public string Name => Join(" ", FirstName, LastName);

        [Ignore]
        public string NameWithTitle => Join(" ", Title, FirstName, LastName);

        [Ignore]
        public string NameWithComma => Join(", ", LastName, FirstName);

        private static string Join(string separator, params string[] parts)
            => string.Join(separator, parts.Where(p => !string.IsNullOrWhiteSpace(p)).Select(p => p.Trim()));
    }

    /// <summary>A country as the health card names it: its vehicle registration code.</summary>
    public class Country
    {
        public const string GermanyCode = "D";

        public Country(string code)
        {
            Code = code.Trim().ToUpperInvariant();
        }

        public string Code { get; }

        public string Name => Code == GermanyCode || Code == "DE" ? "Deutschland" : Code;
    }

    /// <summary>The insurance data of a patient: who pays, and for a statutory health insurance its IK and the insurant number.</summary>
    public class Insurant : IStoredModel
    {
        [PrimaryKey]
        public Guid Id { get; set; }
        [Indexed]
        public Guid PatientId { get; set; }
        public string MelveMexRechId { get; set; }
        public string InsurantNumber { get; set; }
        public string CardIk { get; set; }
        public PayingAuthorityType PayingAuthorityType { get; set; }
        public string InsuranceName { get; set; }
        public DateTime? InsuranceEndDate { get; set; }
        public DateTime? CardReadDate { get; set; }
        public DateTime? CreatedAt { get; set; }
    }

    /// <summary>A care case of a patient: a pregnancy and the time after the birth.</summary>
    public class MedicalCase : MvxNotifyPropertyChanged, IStoredModel
    {
        private DateTime? _childBirthday;

        [PrimaryKey]
        public Guid Id { get; set; }
        [Indexed]
        public Guid PatientId { get; set; }
        public string MelveMexRechId { get; set; }
        public bool IsOpen { get; set; } = true;
        public DateTime? ChildEstimatedDate { get; set; }
        public DateTime? ChildBirthday
        {
            get => _childBirthday;
            set => SetProperty(ref _childBirthday, value);
        }

        public string ChildName { get; set; }
        public int? Gravidity { get; set; }
        public int? Parity { get; set; }
        public string Comment { get; set; }
        public DateTime? CreatedAt { get; set; }

        [Ignore]
        public Patient Patient { get; set; }

        /// <summary>The first child as the documentation knows it, read with the case for its headings.</summary>
        [Ignore]
        public Documentation.Child FirstChild { get; set; }
    }
}
