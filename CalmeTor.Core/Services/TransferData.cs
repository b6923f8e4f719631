/*
 * Moves data between the local SQLite tables and the sync types in three steps. Collect builds the
 * outgoing package. MarkTransferred flags the tours and visits named in a package once the PC has
 * taken it. Store merges an incoming package. Collect sends the whole patient, case and insurant
 * tables, but only finished, untransferred tours and the visits, services and medicines that
 * belong to them. MarkTransferred flags exactly the ids it is given, so it needs the package that
 * Collect returned. Both writing steps run in one transaction each.
 */
using System;
using System.Linq;
using CalmeTor.Core.Models;
using SQLite;
using AppData = MelveMex.Sync.AppData;

namespace CalmeTor.Core.Services
{
    /// <summary>
    /// The data exchanged with MelveMex PC: the app sends its contacts and the finished tours not yet transferred (with
    /// their visits, services and medicines) and the telephone consultations; it takes the PC's patients, care cases,
    /// insurance data and medicine types.
    /// </summary>
    public static class TransferData
    {
        /// <summary>The version of the data the app sends.</summary>
        public const int DataVersionOut = 1;

        public static AppData.AppTransferData Collect(SQLiteConnection connection)
        {
            // The version of the outgoing format travels inside the package itself.
            var data = new AppData.AppTransferData { DataVersionOut = DataVersionOut };
            // ToList loads each table first, so the mapping to transfer objects runs in memory on
            // the loaded rows.
            data.Patients.AddRange(connection.Table<Patient>().ToList().Select(p => new AppData.Patient
            {
                Id = p.Id, MelveMexRechId = p.MelveMexRechId, Title = p.Title, FirstName = p.FirstName, LastName = p.LastName, Birthday = p.Birthday,
                Street = p.Street, PostalCode = p.PostalCode, City = p.City, CountryCode = p.CountryCode, PhoneNumber = p.PhoneNumber,
                SecondPhoneNumber = p.SecondPhoneNumber, Email = p.Email, Comment = p.Comment, CreatedAt = p.CreatedAt,
            }));
            // ChildEstimatedDate goes out as DeliveryDate, and Store maps DeliveryDate back into
            // it.
            data.MedicalCases.AddRange(connection.Table<MedicalCase>().ToList().Select(m => new AppData.MedicalCase
            {
                Id = m.Id, PatientId = m.PatientId, MelveMexRechId = m.MelveMexRechId, IsOpen = m.IsOpen, ChildBirthday = m.ChildBirthday,
                DeliveryDate = m.ChildEstimatedDate, ChildName = m.ChildName, Gravidity = m.Gravidity, Parity = m.Parity, Comment = m.Comment, CreatedAt = m.CreatedAt,
            }));
            data.Insurants.AddRange(connection.Table<Insurant>().ToList().Select(i => new AppData.Insurant
            {
                Id = i.Id, PatientId = i.PatientId, MelveMexRechId = i.MelveMexRechId, InsurantNumber = i.InsurantNumber, CardIk = i.CardIk,
                PayingAuthorityType = i.PayingAuthorityType, InsuranceEndDate = i.InsuranceEndDate, CardReadDate = i.CardReadDate, CreatedAt = i.CreatedAt,
            }));

            // Only finished tours (EndDate set) that are not yet transferred go out. A tour still
            // running stays local until it ends.
            var tours = connection.Table<Tour>().Where(t => t.EndDate != null && !t.IsTransferred).ToList();
            // The id set gives quick membership checks in the visit filter below.
            var tourIds = tours.Select(t => t.Id).ToHashSet();
            // The kilometre values are cast to float for the transfer type, so values beyond float
            // precision are rounded.
            data.Tours.AddRange(tours.Select(t => new AppData.Tour { Id = t.Id, KilometersWithoutPremium = (float)t.DayKm, KilometersWithPremium = (float)t.NightKm }));
            // && binds tighter than ||, so IsTransferred is tested only for visits with no tour
            // (TourId empty). Example: a visit on a tour sent now is included even if already
            // flagged, while a tourless visit already flagged is left out.
            var visits = connection.Table<Visit>().ToList().Where(v => tourIds.Contains(v.TourId) || v.TourId == Guid.Empty && !v.IsTransferred).ToList();
            var visitIds = visits.Select(v => v.Id).ToHashSet();
            data.Visits.AddRange(visits.Select(v => new AppData.Visit { Id = v.Id, TourId = v.TourId, MedicalCaseId = v.MedicalCaseId }));
            // Services and medicines follow the chosen visits, so none is sent for a visit that
            // stays behind. The category stays null when ServiceType is null.
            data.Services.AddRange(connection.Table<Service>().ToList().Where(s => visitIds.Contains(s.VisitId)).Select(s => new AppData.Service
            {
                Id = s.Id, VisitId = s.VisitId, StartDate = s.Date, MelveMexServiceTypeCategoryId = s.ServiceType?.Category, MelveMexServiceTypeId = s.ServiceTypeId,
                StartTime = s.StartTime, EndTime = s.EndTime, BirthTime = s.BirthTime, AbortTime = s.AbortTime, CreatedAt = s.CreatedAt,
            }));
            // HandoverDate falls back to the medicine's creation time and then to today, so it is
            // always set in the package.
            data.Materials.AddRange(connection.Table<Medicine>().ToList().Where(m => visitIds.Contains(m.VisitId)).Select(m => new AppData.Material
            {
                Id = m.Id, VisitId = m.VisitId, MelveMexMaterialTypeId = m.MedicineTypeId, Quantity = m.Quantity,
                HandoverDate = m.HandoverDate ?? m.CreatedAt ?? DateTime.Today, CreatedAt = m.CreatedAt,
            }));
            return data;
        }

        /// <summary>After the PC has taken the data: its tours and visits are transferred, and the tours locked.</summary>
        public static void MarkTransferred(SQLiteConnection connection, AppData.AppTransferData sent)
        {
            // Runs in one transaction, so if an update throws, none of the flags are kept.
            connection.RunInTransaction(() =>
            {
                // Ids that are no longer in the database are skipped by the null check. A flagged
                // tour drops out of the next Collect. A flagged visit stays out only when it has
                // no tour, because visits on tours are picked through their tour.
                foreach (var tour in sent.Tours.Select(t => connection.Find<Tour>(t.Id)).Where(t => t != null))
                {
                    tour.IsTransferred = true;
                    connection.Update(tour);
                }
                foreach (var visit in sent.Visits.Select(v => connection.Find<Visit>(v.Id)).Where(v => v != null))
                {
                    visit.IsTransferred = true;
                    connection.Update(visit);
                }
            });
        }

        /// <summary>Stores the PC's data: new records are added, known ones take the PC's values; the medicine types are the PC's list.</summary>
        public static void Store(SQLiteConnection connection, AppData.PcTransferData data)
        {
            // One transaction covers all three tables and the medicine types, so a failure
            // part-way keeps none of the changes.
            connection.RunInTransaction(() =>
            {
                foreach (var p in data.Patients)
                {
                    // An existing record is found by the PC's id and keeps its own CreatedAt,
                    // which nothing below overwrites. A new record takes the PC's creation time,
                    // or now when that is null.
                    var patient = connection.Find<Patient>(p.Id) ?? new Patient { Id = p.Id, CreatedAt = p.CreatedAt ?? DateTime.Now };
                    patient.MelveMexRechId = p.MelveMexRechId;
                    patient.Title = p.Title;
                    patient.FirstName = p.FirstName;
                    patient.LastName = p.LastName;
                    patient.Birthday = p.Birthday;
                    patient.Street = p.Street;
                    patient.PostalCode = p.PostalCode;
                    patient.City = p.City;
                    patient.CountryCode = p.CountryCode;
                    patient.PhoneNumber = p.PhoneNumber;
                    patient.SecondPhoneNumber = p.SecondPhoneNumber;
                    patient.Email = p.Email;
                    patient.Comment = p.Comment;
                    // InsertOrReplace writes the whole row. Columns not assigned above keep the
                    // value that Find read, or the default for a new record.
                    connection.InsertOrReplace(patient);
                }
                foreach (var m in data.MedicalCases)
                {
                    // Follows the same merge as patients, with DeliveryDate written back into
                    // ChildEstimatedDate.
                    var medicalCase = connection.Find<MedicalCase>(m.Id) ?? new MedicalCase { Id = m.Id, CreatedAt = m.CreatedAt ?? DateTime.Now };
                    medicalCase.PatientId = m.PatientId;
                    medicalCase.MelveMexRechId = m.MelveMexRechId;
                    medicalCase.IsOpen = m.IsOpen;
                    medicalCase.ChildEstimatedDate = m.DeliveryDate;
                    medicalCase.ChildBirthday = m.ChildBirthday;
                    medicalCase.ChildName = m.ChildName;
                    medicalCase.Gravidity = m.Gravidity;
                    medicalCase.Parity = m.Parity;
                    medicalCase.Comment = m.Comment;
                    connection.InsertOrReplace(medicalCase);
                }
                foreach (var i in data.Insurants)
                {
                    var insurant = connection.Find<Insurant>(i.Id) ?? new Insurant { Id = i.Id, CreatedAt = i.CreatedAt ?? DateTime.Now };
                    insurant.PatientId = i.PatientId;
                    insurant.MelveMexRechId = i.MelveMexRechId;
                    insurant.InsurantNumber = i.InsurantNumber;
                    insurant.CardIk = i.CardIk;
                    insurant.PayingAuthorityType = i.PayingAuthorityType;
                    insurant.InsuranceEndDate = i.InsuranceEndDate;
                    insurant.CardReadDate = i.CardReadDate;
                    connection.InsertOrReplace(insurant);
                }
                // Medicine types are replaced, not merged: all local rows are deleted first. A
                // type missing from the package therefore disappears from the app.
                connection.DeleteAll<MedicineType>();
                // The false argument keeps InsertAll from opening its own transaction, since this
                // call already runs inside one.
                connection.InsertAll(data.MaterialTypes.Select(t => new MedicineType
                {
                    MelveMexId = t.MelveMexId, Name = t.Name, PackageSize = t.PackageSize, IsFavorite = t.IsFavorite, CategoryId = t.CategoryId,
                }), false);
            });
        }
    }
}
