/*
 * Values that Patient.GenderString maps to and from M and F.
 */
namespace MelveMex.SmartCard.Core.Data.XmlFields
{
    public enum Gender
    {
        Male,

        Female,
    }
}
