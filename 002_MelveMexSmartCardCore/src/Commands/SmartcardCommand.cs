/*
 * Base for the commands: each subclass sets Destination and the byte Sequence in its constructor.
 * It may also replace ExpectedAnswers or override the two byte-array hooks.
 */
using System.Collections;
using MelveMex.SmartCard.Core.Data;

namespace MelveMex.SmartCard.Core.Commands
{
    using System.Collections.Generic;

    public abstract class SmartcardCommand
    {
        #region Constructor

        protected SmartcardCommand()
        {
            // These are the default success words; a subclass that assigns ExpectedAnswers
            // replaces both rather than adding to them.
            ExpectedAnswers = new ushort[] { 0x9000, 0x9001 };
        }

        #endregion

        #region Properties

        public Destination Destination { get; set; }

        public byte[] Sequence { get; set; }

        public IEnumerable<ushort> ExpectedAnswers { get; set; }

        #endregion 

        #region Methods

        public virtual byte[] TrimData(byte[] data)
        {
            return data;
        }

        public virtual byte[] VirtualOutput(byte[] output)
        {
            return output;
        }

        #endregion
    }
}
