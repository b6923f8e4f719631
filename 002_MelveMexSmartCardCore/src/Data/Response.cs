/*
 * Wraps the outcome of one exchange: a status, the payload and, for card reads, an EhealthCard.
 * Given accepted status words and a transport Ok, the constructor strips the trailing status word
 * and classifies it. Otherwise the bytes and the given code stay unchanged.
 */
namespace MelveMex.SmartCard.Core.Data
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public struct Response
    {
        #region Properties

        public StatusCode StatusCode { get; set; }

        public byte[] RawStatusCode { get; set; }

        public byte[] Content { get; set; }

        public EhealthCard EhealthCard { get; set; }

        #endregion

        #region Constructor

        public Response(StatusCode returnCode, byte[] content, IEnumerable<ushort> expectedStatusCodes = null)
            : this()
        {
            if (expectedStatusCodes != null && returnCode == StatusCode.Ok)
            {
                // For example, five bytes leave a three-byte Content, while one byte or none
                // leaves Content empty and yields NoResponseToParse.
                var arraySize = Math.Max(0, content.Length - 2);

                Content = content.Take(arraySize).ToArray();
                StatusCode = MessageStatus(content, expectedStatusCodes);
            }
            else
            {
                Content = content;
                StatusCode = returnCode;
                RawStatusCode = null;
            }

            EhealthCard = null;
        }

        public Response(EhealthCard ehealthCard)
            : this()
        {
            StatusCode = StatusCode.Ok;
            Content = new byte[] { };
            RawStatusCode = new byte[] { };
            EhealthCard = ehealthCard;
        }

        #endregion

        #region Methods

        private StatusCode MessageStatus(byte[] content, IEnumerable<ushort> expectedStatusCodes)
        {
            if (content == null || content.Length <= 1)
            {
                // This code is used for this.StatusCodes - it is returned in StatusCode - never in RawStatusCode.
                return StatusCode.NoResponseToParse;
            }

            var skipSize = Math.Max(0, content.Length - 2);
            RawStatusCode = content.Skip(skipSize).ToArray();

            // The word is big-endian, so reversing before BitConverter reads it on a little-endian
            // host turns 0x90 0x00 into 0x9000, which gives Ok if that word is accepted.
            var statusCodesInBytes = RawStatusCode.Reverse().ToArray();
            var responseStatusCodeValue = BitConverter.ToUInt16(statusCodesInBytes, 0);

            if (expectedStatusCodes.Contains(responseStatusCodeValue))
            {
                return StatusCode.Ok;
            }

            // A word that is not accepted is cast directly, so 0x6982 becomes
            // CantDeleteAPhysicalCard, and a word with no named member keeps its bare numeric
            // value.
            return (StatusCode)responseStatusCodeValue;
        }

        #endregion

        #region Overrides

        public static implicit operator bool(Response response)
        {
            return response.StatusCode == StatusCode.Ok;
        }

        #endregion
    }
}
