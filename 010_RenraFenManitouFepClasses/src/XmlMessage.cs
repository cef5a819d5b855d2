namespace RenraFen.Manitou.FepClasses
{
    using System;

    /// <summary>
    /// One message of the XML protocol: a parsed signal, telemetry or gps alarm with the header of its packet, or a
    /// heartbeat, ACK or NAK, which go out as an empty element (&lt;heartbeat /&gt;, &lt;ack /&gt;, &lt;nak /&gt;).
    /// </summary>
    public class XmlMessage : FepMessage
    {
        #region " Enumerations "

        public enum XmlMessageType
        {
            Heartbeat = 0,
            Ack,
            Nak,
            Signal,
            Telemetry,
            Gps
        }

        /// <summary>
        /// The element whose text the parser reads next.
        /// </summary>
        public enum XmlElement
        {
            Unknown = 0,
            Area, AreaInfo, Zone, PointId, Sensor, User, UserInfo, Tag, MinAgo, Date,
            Unit, Value,
            Speed, Heading, Power, Comment, Latitude, Longitude,
            Binary, Data
        }

        #endregion " Enumerations "

        public XmlMessage(XmlMessageType type)
        {
            this.Type = type;
        }

        #region " Properties "

        public XmlMessageType Type { get; private set; }

        // Packet header
        public string Id { get; set; }
        public string SDnis { get; set; }
        public int Line { get; set; }
        public string CallerId { get; set; }

        // Attributes of the signal, telemetry or gps element
        public string EventType { get; set; }
        public string Event { get; set; }

        // Signal and telemetry
        public string Area { get; set; }
        public string AreaInformation { get; set; }
        public string Zone { get; set; }
        public string PointId { get; set; }
        public string Sensor { get; set; }
        public string User { get; set; }
        public string UserInformation { get; set; }
        public string Tag { get; set; }
        public int MinutesAgo { get; set; }
        public DateTime Date { get; set; }
        public string Unit { get; set; }
        public string Value { get; set; }

        // Gps
        public string Speed { get; set; }
        public string Heading { get; set; }
        public string Power { get; set; }
        public string Comment { get; set; }
        public string LatitudeDirection { get; set; }
        public int LatitudeDegrees { get; set; }
        public int LatitudeMinutes { get; set; }
        public int LatitudeSeconds { get; set; }
        public int LatitudeTenths { get; set; }
        public string LongitudeDirection { get; set; }
        public int LongitudeDegrees { get; set; }
        public int LongitudeMinutes { get; set; }
        public int LongitudeSeconds { get; set; }
        public int LongitudeTenths { get; set; }

        // Binary
        public int BinaryType { get; set; }
        public string BinaryExtension { get; set; }
        public char BinaryDataType { get; set; }
        public int BinaryUnencodedLength { get; set; }
        public char[] BinaryData { get; set; }

        #endregion " Properties "

        public override string FormatFepMessage()
        {
            return "<" + this.Type.ToString().ToLower() + " />";
        }
    }
}
