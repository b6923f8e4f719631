/*
 * Holds the insurant status block as properties. The byte-array constructor lets
 * InsurantStatusParser decode the bytes and copies each parsed value and Objects across, so parse
 * errors surface from the constructor.
 */
using System;
using System.Collections.Generic;
using MelveMex.SmartCard.Core.Helpers;

namespace MelveMex.SmartCard.Core.Data
{
    public class InsurantStatus
    {
        #region Properties

        public bool TransactionsOpen { get; set; }

        /// <summary>
        /// The dates here are not nullable, so a date the parser leaves unset arrives as
        /// default(DateTime).
        /// </summary>
        public DateTime LastUpdateTime { get; set; }

        public int XmlVersion { get; set; }

        public int VsdVersion { get; set; }

        public DateTime ReadDate { get; set; }

        public string TerminalProductId { get; set; }

        protected Dictionary<byte, byte[]> Objects { get; set; }

        #endregion

        #region Constructor

        public InsurantStatus()
        {
        }

        public InsurantStatus(byte[] rawData)
        {
            var parser = new InsurantStatusParser(rawData);

            Objects = parser.Objects;
            TransactionsOpen = parser.TransactionsOpen;
            LastUpdateTime = parser.LastUpdateTime;
            XmlVersion = parser.XmlVersion;
            VsdVersion = parser.VsdVersion;
            ReadDate = parser.ReadDate;
            TerminalProductId = parser.TerminalProductId;
        }

        #endregion
    }
}
