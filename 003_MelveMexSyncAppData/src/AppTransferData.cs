/*
 * Plain data classes describing the records exchanged in both directions of a sync. The records
 * point to each other through Guid properties: Insurant and MedicalCase carry a PatientId, Visit
 * carries a TourId and a MedicalCaseId, and Service and Material each carry a VisitId.
 * AppTransferData bundles patients, cases, insurants, services, visits, tours and materials.
 * PcTransferData bundles patients, cases, insurants and material types. No class has behaviour or
 * validation logic; consistency of the Guid links is left to whoever fills and reads the lists.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace MelveMex.Sync.AppData
{
    /// <summary>
    /// Header fields plus one list per record kind, so one instance carries a whole batch. Unlike
    /// PcTransferData, it has two data-version numbers, DataVersionIn and DataVersionOut, instead
    /// of one.
    /// </summary>
    public class AppTransferData
    {
        public int SyncId { get; set; }
        public string AppDataSetId { get; set; }
        public string DatabasePin { get; set; }
        public string AppVersion { get; set; }
        public int DataVersionIn { get; set; }
        public int DataVersionOut { get; set; }

        /// <summary>
        /// Each list is get-only and created with the object, so it is never null on a new
        /// instance. Callers add items to it rather than assigning a new list.
        /// </summary>
        public List<Patient> Patients { get; } = new List<Patient>();
        public List<MedicalCase> MedicalCases { get; } = new List<MedicalCase>();
        public List<Insurant> Insurants { get; } = new List<Insurant>();
        public List<Service> Services { get; } = new List<Service>();
        public List<Visit> Visits { get; } = new List<Visit>();
        public List<Tour> Tours { get; } = new List<Tour>();
        public List<Material> Materials { get; } = new List<Material>();
    }

    /// <summary>
    /// The explicit numbers fix the stored integer of each member, so reordering the names does not
    /// change values that are already saved.
    /// </summary>
    public enum PayingAuthorityType
    {
        Phi = 0,
        Shi = 1,
        Other = 2
    }

    public class Insurant
    {
        public Guid Id { get; set; }
        public Guid PatientId { get; set; }
        public string MelveMexRechId { get; set; }
        public string InsurantNumber { get; set; }
        public string CardIk { get; set; }

        /// <summary>
        /// The enum is a value type, so an unset property reads as Phi (0) rather than null.
        /// </summary>
        [Required]
        public PayingAuthorityType PayingAuthorityType { get; set; }

        public DateTime? InsuranceEndDate { get; set; }
        public DateTime? CardReadDate { get; set; }

        /// <summary>
        /// When was the Insurant entered into the database?
        /// </summary>
        public DateTime? CreatedAt { get; set; }
    }

    public class Material
    {
        public Guid Id { get; set; }
        /// <summary>
        /// Links the material to a Visit through its Id. Its type is named by a string id, not by a
        /// Guid.
        /// </summary>
        public Guid VisitId { get; set; }
        public string MelveMexMaterialTypeId { get; set; }
        public int Quantity { get; set; }
        public DateTime HandoverDate { get; set; }

        /// <summary>
        /// When was the Material entered into the database?
        /// </summary>
        public DateTime? CreatedAt { get; set; }
    }

    /// <summary>
    /// Identified by the string MelveMexId rather than a Guid, unlike the record classes that carry
    /// an Id.
    /// </summary>
    public class MaterialType
    {
        public string MelveMexId { get; set; }
        public string Name { get; set; }
        public string PackageSize { get; set; }
        public bool IsFavorite { get; set; }
        public string CategoryId { get; set; }
    }

    public class MedicalCase
    {
        public Guid Id { get; set; }
        public Guid PatientId { get; set; }
        public string MelveMexRechId { get; set; }
        public bool IsOpen { get; set; }
        public DateTime? ChildBirthday { get; set; }
        public DateTime? DeliveryDate { get; set; }
        public string ChildName { get; set; }
        public int? Gravidity { get; set; }
        public int? Parity { get; set; }
        public string Comment { get; set; }

        /// <summary>
        /// When was the MedicalCase entered into the database?
        /// </summary>
        public DateTime? CreatedAt { get; set; }
    }

    public class Patient
    {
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

        /// <summary>
        /// When was the Patient entered into the database?
        /// </summary>
        public DateTime? CreatedAt { get; set; }
    }

    /// <summary>
    /// Shares the Patient, MedicalCase and Insurant types with AppTransferData. It adds
    /// MaterialTypes and has no services, visits, tours or materials.
    /// </summary>
    public class PcTransferData
    {
        public int SyncId { get; set; }
        public string MelveMexVersion { get; set; }
        public int DataVersion { get; set; }

        public List<Patient> Patients { get; } = new List<Patient>();
        public List<MedicalCase> MedicalCases { get; } = new List<MedicalCase>();
        public List<Insurant> Insurants { get; } = new List<Insurant>();
        public List<MaterialType> MaterialTypes { get; } = new List<MaterialType>();
    }

    public class Service
    {
        public Guid Id { get; set; }
        public Guid VisitId { get; set; }
        public DateTime? StartDate { get; set; }
        public string MelveMexServiceTypeCategoryId { get; set; }
        public string MelveMexServiceTypeId { get; set; }
        /// <summary>
        /// The times are TimeSpan values with no date of their own. StartDate supplies the calendar
        /// day.
        /// </summary>
        public TimeSpan? StartTime { get; set; }
        public TimeSpan? EndTime { get; set; }
        public TimeSpan? BirthTime { get; set; }
        public TimeSpan? AbortTime { get; set; }

        /// <summary>
        /// When was the Service entered into the database?
        /// </summary>
        public DateTime? CreatedAt { get; set; }
    }

    public class Tour
    {
        public Guid Id { get; set; }
        /// <summary>
        /// The two distances are kept separately as floats, and visits point to a tour through
        /// Visit.TourId.
        /// </summary>
        public float KilometersWithoutPremium { get; set; }
        public float KilometersWithPremium { get; set; }
    }

    /// <summary>
    /// A join record. It ties one medical case to one tour, and services and materials hang off its
    /// Id.
    /// </summary>
    public class Visit
    {
        public Guid Id { get; set; }
        public Guid TourId { get; set; }
        public Guid MedicalCaseId { get; set; }
    }
}
