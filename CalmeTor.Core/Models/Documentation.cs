using System;
using System.Collections.Generic;
using System.ComponentModel;
using SQLite;

namespace CalmeTor.Core.Models.Documentation
{
    /// <summary>The documentation areas; the fields of an area are those of the catalogue with its name.</summary>
    public static class DocumentationGroupNames
    {
        public const string MasterData = "Stammdaten";
        public const string Anamnesis = "Anamnese";
        public const string Postpartum = "Wochenbett und Stillzeit";
        public const string Forms = "Formulare";
        public const string PreliminaryTalks = "Vorgespräche";
        public const string Consultation = "Beratung und SSV";
        public const string PregnancyExaminations = "Untersuchungen und Befunde in der Schwangerschaft";
        /// <summary>The fields documented for each child, opened from a child field.</summary>
        public const string Child = "Kind";
    }

    public enum EncounterType
    {
        [Description("Besuch in der Schwangerschaft")]
        Pregnancy,
        [Description("Besuch im Wochenbett")]
        Postpartum,
    }

    /// <summary>A visit of the midwife in a care case, from its start to its end; the documentation is entered with a visit.</summary>
    public class Encounter : IStoredModel
    {
        [PrimaryKey]
        public Guid Id { get; set; }
        [Indexed]
        public Guid MedicalCaseId { get; set; }
        public DateTime From { get; set; }
        public DateTime To { get; set; }
        public EncounterType EncounterType { get; set; }
        public DateTime? CreatedAt { get; set; }

        [Ignore]
        public string FromTo => $"{From:dd.MM.yyyy}, {From:HH:mm} – {To:HH:mm} Uhr";
    }

    /// <summary>A child of a care case as the documentation knows it; <see cref="Number"/> counts from 1.</summary>
    public class Child : IStoredModel
    {
        [PrimaryKey]
        public Guid Id { get; set; }
        [Indexed]
        public Guid MedicalCaseId { get; set; }
        public int Number { get; set; }
        public string Name { get; set; }
        public DateTime? DateOfBirth { get; set; }
        public DateTime? CreatedAt { get; set; }
    }

    /// <summary>An image or document attached to the documentation of a care case, kept in the encrypted database.</summary>
    public class Blob : IStoredModel
    {
        [PrimaryKey]
        public Guid Id { get; set; }
        [Indexed]
        public Guid MedicalCaseId { get; set; }
        public string BlobName { get; set; }
        public byte[] Data { get; set; }
        public DateTime? CreatedAt { get; set; }
    }

    /// <summary>A length measurement of a child, listed in her growth chart.</summary>
    public class ChildMeasurement
    {
        [PrimaryKey]
        public Guid Id { get; set; }
        [Indexed]
        public Guid MedicalCaseId { get; set; }
        public int Child { get; set; }
        public DateTime DateOfMeasurement { get; set; }
        public decimal Measurement { get; set; }
    }

    /// <summary>A value saved for a field in a visit, for the mother (child 0) or a child; a field's values are its history.</summary>
    public class DocumentationValue
    {
        [PrimaryKey]
        public Guid Id { get; set; }
        [Indexed]
        public Guid MedicalCaseId { get; set; }
        public Guid EncounterId { get; set; }
        public int Child { get; set; }
        public string Field { get; set; }
        public string Value { get; set; }
        public string Midwife { get; set; }
        public DateTime CreatedAt { get; set; }
    }

    /// <summary>How a field is entered, and so which tile shows it.</summary>
    public enum FieldKind
    {
        Label, Text, TextMultiline, Int, PhoneNumber, Bool, Date, Time, Child, Combobox, MultiChoice, PickerRadio, MultipleChoiceEnum, TextFormated,
        InfoButton, ConsultingTopicsList, PdfViewer,
    }

    /// <summary>A documentation field: its area, the section it shows in, its German name, kind, info text and choices.
    /// A formatted field's choices are its separator, the lengths of its two numeric parts, its unit (e.g. blood pressure 120/80 mmHg) and, for a
    /// child's weight or length, the growth chart its statistics show.</summary>
    public class DocumentationField
    {
        public DocumentationField(string group, string section, string name, FieldKind kind, string info, params string[] choices)
        {
            Group = group;
            Section = section;
            Name = name;
            Kind = kind;
            Info = info;
            Choices = choices;
        }

        public string Group { get; }
        public string Section { get; }
        public string Name { get; }
        public FieldKind Kind { get; }
        public string Info { get; }
        public string[] Choices { get; }
    }

    /// <summary>The documentation fields of each area.</summary>
    public static class DocumentationCatalogue
    {
        private const string Person = "Persönliche Angaben";
        private const string Health = "Gesundheit";
        private const string Findings = "Befunde";
        private const string Mother = "Mutter";
        private const string Children = "Kinder";

        public static readonly IReadOnlyList<DocumentationField> Fields = new[]
        {
            new DocumentationField(DocumentationGroupNames.MasterData, Person, "Angaben der Patientin", FieldKind.Label, null),
            new DocumentationField(DocumentationGroupNames.MasterData, Person, "Beruf", FieldKind.Text, "Der zuletzt ausgeübte Beruf.", "Angestellte", "Selbstständige", "Studentin"),
            new DocumentationField(DocumentationGroupNames.MasterData, Person, "Familienstand", FieldKind.Combobox, "Der Familienstand laut Patientin.", "ledig", "verheiratet", "geschieden", "verwitwet"),
            new DocumentationField(DocumentationGroupNames.MasterData, Person, "Telefon Partner", FieldKind.PhoneNumber, "Eine Nummer für den Notfall."),
            new DocumentationField(DocumentationGroupNames.Anamnesis, Health, "Vorerkrankungen", FieldKind.MultiChoice, "Bekannte Erkrankungen vor der Schwangerschaft.", "Diabetes", "Bluthochdruck", "Schilddrüse", "Asthma"),
            new DocumentationField(DocumentationGroupNames.Anamnesis, Health, "Blutgruppe", FieldKind.PickerRadio, "Laut Mutterpass.", "A", "B", "AB", "0"),
            new DocumentationField(DocumentationGroupNames.Anamnesis, Health, "Raucherin", FieldKind.Bool, "Raucht die Patientin in der Schwangerschaft?"),
            new DocumentationField(DocumentationGroupNames.Anamnesis, Health, "Allergien", FieldKind.TextMultiline, "Allergien und Unverträglichkeiten, auch gegen Arzneimittel."),
            new DocumentationField(DocumentationGroupNames.PreliminaryTalks, "Vorgespräch", "Datum des Vorgesprächs", FieldKind.Date, "Der Tag des ersten Gesprächs."),
            new DocumentationField(DocumentationGroupNames.PreliminaryTalks, "Vorgespräch", "Besprochene Themen", FieldKind.MultipleChoiceEnum, "Die Themen des Gesprächs.", "Ernährung", "Geburtsvorbereitung", "Stillen", "Wochenbett"),
            new DocumentationField(DocumentationGroupNames.Consultation, "Beratung", "Beschwerden", FieldKind.MultiChoice, "Beschwerden, zu denen beraten wurde.", "Übelkeit", "Rückenschmerzen", "Wadenkrämpfe", "Sodbrennen"),
            new DocumentationField(DocumentationGroupNames.Consultation, "Beratung", "Dauer der Beratung (Minuten)", FieldKind.Int, "Die Dauer in Minuten."),
            new DocumentationField(DocumentationGroupNames.Consultation, "Beratung", "Beratungsthemen", FieldKind.ConsultingTopicsList, "Die Themen der Beratung in der Schwangerschaft.",
                "Ernährung und Bewegung", "Beschwerden", "Vorsorgeuntersuchungen", "Geburtsvorbereitung", "Stillen"),
            new DocumentationField(DocumentationGroupNames.PregnancyExaminations, Findings, "Schwangerschaftswoche", FieldKind.TextFormated, "Vollendete Wochen und Tage, z. B. 32+4.", "+", "2", "1", "SSW"),
            new DocumentationField(DocumentationGroupNames.PregnancyExaminations, Findings, "Blutdruck", FieldKind.TextFormated, "Systolisch/diastolisch in mmHg.", "/", "3", "3", "mmHg"),
            new DocumentationField(DocumentationGroupNames.PregnancyExaminations, Findings, "Uhrzeit der Untersuchung", FieldKind.Time, "Wann untersucht wurde."),
            new DocumentationField(DocumentationGroupNames.PregnancyExaminations, Findings, "Herztöne des Kindes", FieldKind.Bool, "Kindliche Herztöne gehört?"),
            new DocumentationField(DocumentationGroupNames.Postpartum, Mother, "Stillen", FieldKind.Combobox, "Wie das Kind ernährt wird.", "voll gestillt", "teilweise gestillt", "Flasche"),
            new DocumentationField(DocumentationGroupNames.Postpartum, Mother, "Rückbildung des Uterus", FieldKind.PickerRadio, "Der Stand der Gebärmutter.", "zeitgerecht", "verzögert"),
            new DocumentationField(DocumentationGroupNames.Postpartum, Mother, "Hinweise zur Rückbildung", FieldKind.InfoButton,
                "Rückbildungsgymnastik ab der 6. Woche nach der Geburt; bis dahin nicht schwer heben."),
            new DocumentationField(DocumentationGroupNames.Postpartum, Mother, "Merkblatt Stillen", FieldKind.PdfViewer, "Das Merkblatt für die Mutter.", "Merkblatt_Stillen.pdf"),
            new DocumentationField(DocumentationGroupNames.Postpartum, Children, "Kinder", FieldKind.Child, "Die Doku jedes Kindes."),
            new DocumentationField(DocumentationGroupNames.Child, "Kind", "Gewicht", FieldKind.TextFormated, "Das Gewicht in Gramm; die Statistik zeigt die Gewichtskurve.", "", "4", "0", "g", "weight"),
            new DocumentationField(DocumentationGroupNames.Child, "Kind", "Körperlänge", FieldKind.TextFormated, "Die Länge in cm; die Statistik zeigt die Wachstumskurve mit den Messungen.", "", "2", "0", "cm", "length"),
            new DocumentationField(DocumentationGroupNames.Child, "Kind", "Nabel", FieldKind.Combobox, "Der Zustand des Nabels.", "unauffällig", "gerötet", "nässend"),
            new DocumentationField(DocumentationGroupNames.Child, "Kind", "Gelbsucht", FieldKind.Bool, "Ist das Kind gelb?"),
            new DocumentationField(DocumentationGroupNames.Forms, "Verträge", "Hebammenhilfevertrag unterschrieben", FieldKind.Bool, "Der Vertrag liegt unterschrieben vor."),
            new DocumentationField(DocumentationGroupNames.Forms, "Verträge", "Datum der Unterschrift", FieldKind.Date, "Der Tag der Unterschrift."),
        };
    }
}

namespace HCalmeTor.Core.Models
{
    /// <summary>An entry of a field's history: the visit, when it was documented, by whom and the value.</summary>
    public class HistoryItems
    {
        public string VisitDate { get; set; }
        public string CreatedDate { get; set; }
        public string Midwife { get; set; }
        public string ValueInserted { get; set; }
    }
}
