/*
 * Maps a recording's descriptive fields to XML elements under a METADATA root for XmlSerializer.
 * Every value, including the numbers and the timestamp, is kept as a plain string.
 */
using System.Xml.Serialization;
using IpFuncLib.Helpers;

namespace Spectr.Models
{
    [XmlRoot("METADATA")]
    public class PileHitMetadata : ICustomSerializable
    {
        [XmlElement(ElementName = "OBJECT_NAME")]
        public string ObjectName { get; set; }

        [XmlElement(ElementName = "PILE_NUM")]
        public string PileNum { get; set; }

        [XmlElement(ElementName = "HIT_NUM")]
        public string HitNum { get; set; }

        [XmlElement(ElementName = "COMMENT")]
        public string Comment { get; set; }

        [XmlElement(ElementName = "DATA_TIME")]
        public string Datetime { get; set; }
    }
}
