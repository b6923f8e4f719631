using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using CalmeTor.Core.Database;
using CalmeTor.Core.Models;
using CalmeTor.Core.Models.Documentation;
using MvvmCross.Commands;
using Xamarin.Essentials;

namespace CalmeTor.Core.Services
{
    /// <summary>The documentation of a care case as a document in the app folder, handed on to print or share it: in detail every visit with its
    /// values, or as an overview each field's value of the latest visit by area.</summary>
    public static class DocumentationPrint
    {
        public static string Write(MedicalCase medicalCase, List<Encounter> encounters, List<DocumentationValue> values, bool detailed)
        {
            var html = new StringBuilder("<html><head><meta charset=\"utf-8\"></head><body>");
            html.Append($"<h1>Dokumentation {(detailed ? "ausführlich" : "Übersicht")}: {Encode(medicalCase.Patient?.NameWithComma)}</h1>");
            if (detailed)
            {
                foreach (var encounter in encounters.OrderBy(e => e.From))
                {
                    html.Append($"<h2>Besuch: {encounter.FromTo}</h2>");
                    Table(html, values.Where(v => v.EncounterId == encounter.Id));
                }
            }
            else
            {
                var from = encounters.ToDictionary(e => e.Id, e => e.From);
                foreach (var area in values.OrderByDescending(v => from.GetValueOrDefault(v.EncounterId)).GroupBy(v => Area(v)).OrderBy(g => g.Key))
                {
                    html.Append($"<h2>{Encode(area.Key)}</h2>");
                    Table(html, area);
                }
            }
            var path = Path.Combine(FileSystem.AppDataDirectory, $"Dokumentation_{(detailed ? "ausfuehrlich" : "Uebersicht")}_{medicalCase.Id:N}.html");
            File.WriteAllText(path, html.Append("</body></html>").ToString());
            return path;
        }

        /// <summary>The commands "Doku ausführlich" and "Doku Übersicht" of a case: its document is written and shared.</summary>
        public static (IMvxAsyncCommand All, IMvxAsyncCommand Overview) Commands(Func<DatabaseContext> databaseFactory, IExternalApplicationsService externalApplicationsService,
            Func<MedicalCase> medicalCase)
        {
            async Task PrintAsync(bool detailed)
            {
                var path = await Task.Run(() =>
                {
                    using var database = databaseFactory();
                    var connection = database.Connection;
                    var id = medicalCase().Id;
                    return Write(connection.WithPatient(connection.Find<MedicalCase>(id)), connection.Table<Encounter>().Where(e => e.MedicalCaseId == id).ToList(),
                        connection.CurrentValues(id), detailed);
                });
                await externalApplicationsService.ShareFile(path, "Dokumentation", "text/html");
            }

            return (new MvxAsyncCommand(() => PrintAsync(true)), new MvxAsyncCommand(() => PrintAsync(false)));
        }

        /// <summary>The values as rows of field and value, a child's marked; each field once, with its first value (a visit's newest save, the
        /// overview's ordered by visit, the latest first).</summary>
        private static void Table(StringBuilder html, IEnumerable<DocumentationValue> values)
        {
            html.Append("<table>");
            foreach (var value in values.GroupBy(v => (v.Child, v.Field)).Select(g => g.First()).OrderBy(v => v.Child))
            {
                html.Append($"<tr><td>{(value.Child == 0 ? "" : $"Kind {value.Child}: ")}{Encode(value.Field)}</td><td>{Encode(value.Value)}</td></tr>");
            }
            html.Append("</table>");
        }

        private static string Area(DocumentationValue value)
            => DocumentationCatalogue.Fields.FirstOrDefault(f => f.Name == value.Field && (value.Child == 0) == (f.Group != DocumentationGroupNames.Child))?.Group ?? "Weitere";

        private static string Encode(string text) => WebUtility.HtmlEncode(text);
    }
}
