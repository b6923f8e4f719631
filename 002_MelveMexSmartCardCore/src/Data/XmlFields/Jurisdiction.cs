/*
 * XmlEnum maps the text 1 and 9 to these members; any other text makes XmlSerializer throw.
 */
namespace MelveMex.SmartCard.Core.Data.XmlFields
{
    using System.Xml.Serialization;

    public enum Jurisdiction
    {
        [XmlEnum("1")]
        WestGermany = 1,
        
        [XmlEnum("9")]
        EastGermany = 9,   
    }
}
