/*
 * Holds two optional nested blocks: ZusatzinfosGKV fills ShiItem and ZusatzinfosPKV fills PhiItem,
 * and an absent element leaves its property null.
 */
namespace MelveMex.SmartCard.Core.Data.XmlFields
{
    using System.Xml.Serialization;

    [XmlType(AnonymousType = true, Namespace = "http://ws.gematik.de/fa/vsdm/vsd/v5.2")]
    public class ExtraData
    {
        [XmlElement("ZusatzinfosGKV", typeof(StatutoryInsuranceExtraData))]
        public StatutoryInsuranceExtraData ShiItem { get; set; }

        [XmlElement("ZusatzinfosPKV", typeof(PrivateInsuranceExtraData))]
        public PrivateInsuranceExtraData PhiItem { get; set; }
    }
}
