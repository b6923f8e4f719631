/*
 * Base for insurance reads whose response starts with a four-byte header that gives the span to
 * keep.
 */
namespace MelveMex.SmartCard.Core.Commands
{
    using System.IO;
    using System.Linq;

    public abstract class InsuranceDataSmartcardCommand : SmartcardCommand
    {
        #region Methods

        public override byte[] TrimData(byte[] data)
        {
            if (data.Length < 2)
            {
                throw new InvalidDataException();
            }

            var encodedLength = (data[0] << 8) + data[1];
            if (data.Length < encodedLength)
            {
                throw new InvalidDataException();
            }

            // The first header pair is the start offset and the second is the inclusive end
            // offset; e.g. 0x0004 and 0x000A skip four bytes and take 10 - 4 + 1 = 7.
            return data.Skip(encodedLength).Take((data[2] << 8) + data[3] - encodedLength + 1).ToArray();
        }

        #endregion
    }
}
