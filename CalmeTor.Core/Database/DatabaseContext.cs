using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Runtime.CompilerServices;
using CalmeTor.Core.Models;
using CalmeTor.Core.Models.Documentation;
using CalmeTor.Core.Services;
using MvvmCross;
using SQLite;

namespace CalmeTor.Core.Database
{
    /// <summary>
    /// The app's database, encrypted with the PIN (SQLite3 Multiple Ciphers). It opens once the PIN has logged in.
    /// </summary>
    public class DatabaseContext : IDisposable
    {
        public const string DatabaseName = "calmetor.db";

        /// <summary>The app's tables, created when the database is created or opened.</summary>
        private static readonly Type[] Tables =
        {
            typeof(Patient), typeof(Insurant), typeof(MedicalCase), typeof(Tour), typeof(Visit), typeof(Service), typeof(Medicine), typeof(MedicineType),
            typeof(Encounter), typeof(Child), typeof(DocumentationValue), typeof(ChildMeasurement), typeof(Blob),
        };

        private static string _pin;
        private readonly string _path;
        private SQLiteConnection _connection;

        static DatabaseContext()
        {
            // sqlite-net sets its own plain SQLite provider when first used; the cipher provider must come after it.
            RuntimeHelpers.RunClassConstructor(typeof(SQLiteConnection).TypeHandle);
            SQLitePCL.Batteries_V2.Init();
        }

        public DatabaseContext() : this(Mvx.IoCProvider.Resolve<IPathsService>().GetDatabasePath(DatabaseName))
        {
        }

        public DatabaseContext(string path)
        {
            _path = path;
        }

        public static bool IsLoggedIn => _pin != null;

        public bool Exists => File.Exists(_path);

        /// <summary>The open connection of the logged-in session.</summary>
        public SQLiteConnection Connection => _connection ??= Connect(_pin ?? throw new InvalidOperationException("Die Datenbank ist gesperrt: bitte mit der PIN anmelden."));

        /// <summary>Opens the database with the PIN; true and logged in if the PIN decrypts it.</summary>
        public bool Login(string pin)
        {
            try
            {
                using (var connection = Connect(pin))
                {
                    connection.ExecuteScalar<int>("SELECT count(*) FROM sqlite_master");
                    connection.CreateTables(CreateFlags.None, Tables);
                }
            }
            catch (SQLiteException)
            {
                return false;
            }
            _pin = pin;
            return true;
        }

        /// <summary>Creates the database with the PIN, or re-encrypts the logged-in one with it.</summary>
        public void SetPin(string pin)
        {
            if (Exists && IsLoggedIn)
            {
                Connection.ExecuteScalar<string>($"PRAGMA rekey = '{pin.Replace("'", "''")}'");
            }
            else
            {
                Directory.CreateDirectory(Path.GetDirectoryName(_path));
                using (var connection = Connect(pin))
                {
                    connection.Execute("CREATE TABLE IF NOT EXISTS Info (Key TEXT PRIMARY KEY, Value TEXT)");
                    connection.CreateTables(CreateFlags.None, Tables);
                }
            }
            _pin = pin;
        }

        public static void Logout() => _pin = null;

        public void Dispose() => _connection?.Dispose();

        private SQLiteConnection Connect(string pin) => new SQLiteConnection(new SQLiteConnectionString(_path, true, key: pin));
    }

    /// <summary>Reads models with the models they belong to.</summary>
    public static class Queries
    {
        public static MedicalCase WithPatient(this SQLiteConnection connection, MedicalCase medicalCase)
        {
            medicalCase.Patient = connection.Find<Patient>(medicalCase.PatientId);
            return medicalCase;
        }

        /// <summary>The open care cases, each with its patient.</summary>
        public static List<MedicalCase> OpenMedicalCases(this SQLiteConnection connection)
            => connection.Table<MedicalCase>().Where(m => m.IsOpen).ToList().Select(connection.WithPatient).Where(m => m.Patient != null).ToList();

        /// <summary>The children of a care case as the documentation knows them; without any, the child that MelveMex PRO knows.</summary>
        public static List<Child> Children(this SQLiteConnection connection, MedicalCase medicalCase)
        {
            var children = connection.Table<Child>().Where(c => c.MedicalCaseId == medicalCase.Id).OrderBy(c => c.Number).ToList();
            return children.Count > 0 ? children
                : new List<Child> { new Child { MedicalCaseId = medicalCase.Id, Number = 1, Name = medicalCase.ChildName, DateOfBirth = medicalCase.ChildBirthday } };
        }

        /// <summary>The documentation of a care case: the newest value of each field in each visit, for the mother and each child.</summary>
        public static List<DocumentationValue> CurrentValues(this SQLiteConnection connection, Guid medicalCaseId)
            => connection.Table<DocumentationValue>().Where(v => v.MedicalCaseId == medicalCaseId).ToList()
                .GroupBy(v => (v.EncounterId, v.Child, v.Field)).Select(g => g.OrderByDescending(v => v.CreatedAt).First())
                .Where(v => v.Value != null).OrderBy(v => v.Child).ToList();

        /// <summary>A visit with its tour and its care case with the patient.</summary>
        public static Visit WithTourAndCase(this SQLiteConnection connection, Visit visit)
        {
            visit.Tour = connection.Find<Tour>(visit.TourId);
            var medicalCase = connection.Find<MedicalCase>(visit.MedicalCaseId);
            visit.MedicalCase = medicalCase == null ? null : connection.WithPatient(medicalCase);
            return visit;
        }
    }
}
