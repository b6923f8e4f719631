using System;
using System.Collections.Generic;
using System.Linq;
using SQLite;

namespace CalmeTor.Core.Models
{
    /// <summary>How the kilometres of a tour are taken.</summary>
    public enum TourMode
    {
        /// <summary>The speedometer at the start and at the end.</summary>
        StartEndKm,
        /// <summary>The total distance, entered at the end.</summary>
        Distance,
        /// <summary>No kilometres: without toll.</summary>
        NoTrack,
    }

    /// <summary>A round of visits; finished it has its kilometres without and with surcharge (night, weekend).</summary>
    public class Tour
    {
        [PrimaryKey]
        public Guid Id { get; set; }
        public TourMode Mode { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime? EndDate { get; set; }
        public decimal? StartKm { get; set; }
        public decimal? EndKm { get; set; }
        public decimal DayKm { get; set; }
        public decimal NightKm { get; set; }
        /// <summary>Transferred to the PC.</summary>
        public bool IsTransferred { get; set; }

        [Ignore]
        public bool IsFinished => EndDate != null;

        /// <summary>A finished or transferred tour is not changed any more.</summary>
        [Ignore]
        public bool IsLocked => IsFinished || IsTransferred;
    }

    /// <summary>A visit of a tour at a care case; a telephone consultation is a visit without a tour.</summary>
    public class Visit
    {
        [PrimaryKey]
        public Guid Id { get; set; }
        [Indexed]
        public Guid TourId { get; set; }
        public Guid MedicalCaseId { get; set; }
        public DateTime CreatedAt { get; set; }
        /// <summary>Transferred to the PC (a visit without a tour; those of a tour go with it).</summary>
        public bool IsTransferred { get; set; }

        [Ignore]
        public Tour Tour { get; set; }

        [Ignore]
        public MedicalCase MedicalCase { get; set; }
    }

    public enum FieldRequirementState
    {
        Hidden,
        Optional,
        Required,
    }

    /// <summary>A service as the fee schedule names it, with the times it needs.</summary>
    public class ServiceType
    {
        public const string TelephoneConsultationId = "0500";

        public ServiceType(string id, string category, string name, FieldRequirementState startTime, FieldRequirementState endTime,
            FieldRequirementState birthTime = FieldRequirementState.Hidden, FieldRequirementState abortTime = FieldRequirementState.Hidden)
        {
            Id = id;
            Category = category;
            Name = name;
            StartTime = startTime;
            EndTime = endTime;
            BirthTime = birthTime;
            AbortTime = abortTime;
        }

        public string Id { get; }
        public string Category { get; }
        public string Name { get; }
        public FieldRequirementState StartTime { get; }
        public FieldRequirementState EndTime { get; }
        public FieldRequirementState BirthTime { get; }
        public FieldRequirementState AbortTime { get; }

        /// <summary>The service types the app records.</summary>
        public static IReadOnlyList<ServiceType> All { get; } = new[]
        {
            new ServiceType("0100", "Schwangerschaft", "Vorsorgeuntersuchung", FieldRequirementState.Required, FieldRequirementState.Optional),
            new ServiceType("0110", "Schwangerschaft", "Hilfe bei Beschwerden", FieldRequirementState.Required, FieldRequirementState.Required),
            new ServiceType("0200", "Geburt", "Hausgeburt", FieldRequirementState.Required, FieldRequirementState.Required, FieldRequirementState.Required),
            new ServiceType("0210", "Geburt", "Nicht vollendete Geburt", FieldRequirementState.Required, FieldRequirementState.Optional, abortTime: FieldRequirementState.Required),
            new ServiceType("0300", "Wochenbett", "Wochenbettbesuch", FieldRequirementState.Required, FieldRequirementState.Optional),
            new ServiceType(TelephoneConsultationId, "Beratung", "Telefonische Beratung", FieldRequirementState.Required, FieldRequirementState.Optional),
        };

        public static ServiceType Find(string id) => All.FirstOrDefault(t => t.Id == id);
    }

    public class Service : IStoredModel
    {
        [PrimaryKey]
        public Guid Id { get; set; }
        [Indexed]
        public Guid VisitId { get; set; }
        public string ServiceTypeId { get; set; }
        public DateTime? Date { get; set; }
        public TimeSpan? StartTime { get; set; }
        public TimeSpan? EndTime { get; set; }
        public TimeSpan? BirthTime { get; set; }
        public TimeSpan? AbortTime { get; set; }
        public DateTime? CreatedAt { get; set; }

        [Ignore]
        public ServiceType ServiceType => ServiceType.Find(ServiceTypeId);

        [Ignore]
        public Visit Visit { get; set; }
    }

    /// <summary>A medicine as the PC knows it.</summary>
    public class MedicineType
    {
        [PrimaryKey]
        public string MelveMexId { get; set; }
        public string Name { get; set; }
        public string PackageSize { get; set; }
        public bool IsFavorite { get; set; }
        public string CategoryId { get; set; }
    }

    /// <summary>A medicine handed over at a visit.</summary>
    public class Medicine : IStoredModel
    {
        [PrimaryKey]
        public Guid Id { get; set; }
        [Indexed]
        public Guid VisitId { get; set; }
        public string MedicineTypeId { get; set; }
        public int Quantity { get; set; } = 1;
        public DateTime? HandoverDate { get; set; }
        public DateTime? CreatedAt { get; set; }

        [Ignore]
        public MedicineType MedicineType { get; set; }

        [Ignore]
        public Visit Visit { get; set; }
    }
}
