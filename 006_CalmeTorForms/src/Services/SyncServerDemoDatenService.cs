/*
 * Holds five lists of demo data and moves them to and from one text blob, each list serialized by
 * SerializationService and joined with an asterisk. SerializeDemoData writes the blob to a file.
 * DeserializeDemoData reads it back from an embedded resource and fills the lists by position, so
 * both sides must keep the same order.
 */
using CalmeTor.Core.ViewModels.Documentation;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using SyncServer.Contracts.Models;
using SyncServer.Contracts.Services;

namespace CalmeTor.Forms.Services
{
    public class SyncServerDemoDatenService : ISyncServerDemoDatenService
    {
        public List<Guid> UserIds { get; set; }
        public List<Guid> PatientIds { get; set; }
        public List<string> RegistrationTokens { get; set; }
        public List<RsaKeys> RsaKeysList { get; set; }
        public List<Guid> DokumentationIds { get; set; }

        /// <summary>
        /// Must not occur inside any serialized list, since Split would then produce extra pieces
        /// and shift every later index.
        /// </summary>
        private const char _separator = '*';

       public void SerializeDemoData(string filePath)
        {
            var serializer = new SerializationService();

            // Writes UserIds, RegistrationTokens, RsaKeysList, DokumentationIds and PatientIds in
            // that order, which WriteSerializedDemoToProperties reads back as indices 0 to 4.
            File.WriteAllText(
                filePath, $"{serializer.SerializeChanges(UserIds)}{_separator}" +
                          $"{serializer.SerializeChanges(RegistrationTokens)}{_separator}" +
                          $"{serializer.SerializeChanges(RsaKeysList)}{_separator}" +
                          $"{serializer.SerializeChanges(DokumentationIds)}{_separator}" +
                          $"{serializer.SerializeChanges(PatientIds)}", Encoding.UTF8);
        }

        public void DeserializeDemoData()
        {
            var demoDataString = ReadDemoDataFromResource();

            var demoData = demoDataString.Split(_separator);

            WriteSerializedDemoToProperties(demoData);
        }

        private void WriteSerializedDemoToProperties(string[] demoData)
        {
            var serializer = new SerializationService();

            UserIds = serializer.DeserializeChanges<List<Guid>>(demoData[0]);
            RegistrationTokens = serializer.DeserializeChanges<List<string>>(demoData[1]);
            RsaKeysList = serializer.DeserializeChanges<List<RsaKeys>>(demoData[2]);
            DokumentationIds = serializer.DeserializeChanges<List<Guid>>(demoData[3]);
            PatientIds = serializer.DeserializeChanges<List<Guid>>(demoData[4]);
        }

        private string ReadDemoDataFromResource()
        {
            var assembly = Assembly.GetExecutingAssembly();

            // The name follows the manifest resource convention of namespace, folder and file. If
            // it does not match, the stream is null and the StreamReader constructor throws.
            using var stream = assembly.GetManifestResourceStream("CalmeTor.Forms.Resources.SyncServerDemoDaten.txt");
            
            using var reader = new StreamReader(stream, Encoding.UTF8);

            return reader.ReadToEnd();
        }
    }
}
