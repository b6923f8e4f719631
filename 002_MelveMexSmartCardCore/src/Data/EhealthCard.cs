using MelveMex.SmartCard.Core.Helpers;
using MelveMex.SmartCard.Core.Data.XmlFields;

namespace MelveMex.SmartCard.Core.Data
{
    /// <summary>
    /// Reprsents an eHealth card.
    /// </summary>
    public class EhealthCard
    {
        /// <summary>
        /// The card's insurant status.
        /// </summary>
        public InsurantStatus InsurantStatus { get; set; }
        /// <summary>
        /// Date specific for the card holder; only availalbe in compressed form on the card.
        /// </summary>
        public PatientData PatientData { get; set; }
        /// <summary>
        /// Data regarding the insurance. Only available in compressed form on the card.
        /// </summary>
        public PublicInsuranceData PublicInsuranceData { get; set; }
        /// <summary>
        /// Protected data regarding the insurance. Only available in compressed form on the card.
        /// </summary>
        public ProtectedInsuranceData ProtectedInsuranceData { get; set; }

        public EhealthCard()
        {

        }

        /// <summary>
        /// Builds the card from raw reads. Patient and public insurance data arrive compressed and
        /// are decoded here. Protected insurance data is optional.
        /// </summary>
        public EhealthCard(byte[] insurantStatusData, byte[] compressedPatientData, byte[] compressedPublicInsuranceData, byte[] compressedProtectedInsuranceData = null)
        {
            InsurantStatus = new InsurantStatus(insurantStatusData);
            PatientData = EhealthCardParser.DecodePatientData(compressedPatientData);
            PublicInsuranceData = EhealthCardParser.DecodePublicInsuranceData(compressedPublicInsuranceData);
            // When no protected data is passed, ProtectedInsuranceData stays null and nothing is
            // decoded.
            if (compressedProtectedInsuranceData != null)
            {
                ProtectedInsuranceData = EhealthCardParser.DecodeProtectedInsuranceData(compressedProtectedInsuranceData);
            }
        }
    }
}
