/*
 * Turns inbound XML text into XmlMessage objects and answers a parsed batch with an ACK or NAK.
 * ProcessLine hands the inherited m_InboundMessage text to ParseXmlString. The parser walks the
 * text node by node with an XmlReader, creating a message at each heartbeat, signal, telemetry or
 * gps element and filling its fields from the text of the child elements that follow. Attributes
 * of packet and binary elements are held in locals and copied onto the messages created after
 * them. ProcessLine raises XmlMessageProcessed for each queued message, then queues the reply
 * through EnqueueFepMessage, and the overrides and the parser swallow their exceptions.
 */
namespace RenraFen.Manitou.FepClasses
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Xml;

    /// <summary>
    /// The host, port and establish flag go straight to ConnectionBase; this class adds the
    /// parsing, the ACK or NAK reply and the XmlMessageProcessed event.
    /// </summary>
    public class FepXmlDriver : ConnectionBase
    {
        public FepXmlDriver(string hostName, string portNumber, bool establish) : base(hostName, portNumber, establish) 
        {
        }

        /// <summary>
        /// The empty finalizer does no cleanup; it only makes instances finalizable.
        /// </summary>
        ~FepXmlDriver() { }

        #region " Methods overridden from ConnectionBase "

        /// <summary>
        /// Events are raised in document order before any reply is queued. An ACK goes out when at
        /// least one message was parsed, and a NAK when none was, including when the text was
        /// malformed. Only the ACK path sets the state to Up and stamps m_LastMessageReceived, so a
        /// run of NAKs leaves both as they were.
        /// </summary>
        protected override void ProcessLine()
        {
            int messagesProcessed = 0;
            XmlMessage xmlMessage = null;

            // ParseXmlString clears and refills this queue through the ref parameter.
            Queue<XmlMessage> parsedXmlMessages = new Queue<XmlMessage>();

            try
            {
                // Parse failures do not reach the catch below. Malformed XML returns an empty
                // queue and leads to a NAK, while other parser exceptions return the messages
                // queued before them.
                this.ParseXmlString(m_InboundMessage.ToString(), ref parsedXmlMessages);

                // Counted before the loop empties the queue; this count alone chooses ACK or NAK.
                messagesProcessed = parsedXmlMessages.Count;

                while (parsedXmlMessages.Count > 0)
                {
                    xmlMessage = parsedXmlMessages.Dequeue();

                    // With no subscriber the messages are dequeued and dropped. A handler that
                    // throws leaves the loop, and the catch then skips both ACK and NAK.
                    if (XmlMessageProcessed != null)
                    {
                        // The event time is the moment of raising, not the message's own Date
                        // field, so messages from one batch carry close but different stamps.
                        XmlMessageProcessed(this, new XmlMessageEventArgs(DateTime.Now, xmlMessage));
                    }
                }

                // Send ACK or NAK based on messages processed above
                if (messagesProcessed > 0)
                {
                    // ACK
                    xmlMessage = new XmlMessage(XmlMessage.XmlMessageType.Ack);
                    // Heartbeats are queued as messages, so text holding only a heartbeat element
                    // is answered with an ACK and also marks the connection Up.
                    this.EnqueueFepMessage(xmlMessage);

                    this.SetConnectionState(ConnectionState.Up, "");
                    m_LastMessageReceived = DateTime.Now;
                }
                else
                {
                    // NAK
                    xmlMessage = new XmlMessage(XmlMessage.XmlMessageType.Nak);
                    // Text that yields no queued message, such as a packet element alone or a
                    // signal lacking evtype or event, is answered with a NAK.
                    this.EnqueueFepMessage(xmlMessage);
                }
            }
            catch (System.Exception)
            {
                // Ignore exceptions
            }
            finally
            {
                
            }
        }

        /// <summary>
        /// Runs the base background work unchanged; exceptions from it stop here instead of
        /// reaching the caller.
        /// </summary>
        protected override void DoBackground()
        {
            try
            {
                base.DoBackground();
            }
            catch (System.Exception)
            {
                // Ignore exceptions
            }
        }

        /// <summary>
        /// Wraps the base enqueue so that a failure while queuing the ACK or NAK in ProcessLine
        /// goes no further.
        /// </summary>
        public override void EnqueueFepMessage(FepMessage fepMessage)
        {
            try
            {
                base.EnqueueFepMessage(fepMessage);
            }
            catch (System.Exception)
            {
                // Ignore exceptions
            }
        }

        /// <summary>
        /// Locals carry state for the whole call: the last packet's attributes, the held binary
        /// attributes, the current message and the child element whose text comes next. A message
        /// is queued as soon as its start tag is read, and later Text nodes write into that same
        /// instance, so its fields fill in after queuing. The current message is not cleared when
        /// its element closes; it stays current until the next heartbeat, packet, signal, telemetry
        /// or gps start tag. XmlException empties the queue, and any other exception ends parsing
        /// and keeps the messages queued so far.
        /// </summary>
        private void ParseXmlString(string xml, ref Queue<XmlMessage> xmlMessageQueue)
        {
            // Scratch target for every int.TryParse below; it is read only after a successful
            // parse.
            int value = 0;
            DateTime date;

            // XML element attribute values
            string id = string.Empty;
            // With id above, these keep the last packet element's attributes for the rest of the
            // call. A later packet overwrites only the attributes it carries, so a packet without
            // callerid keeps the previous packet's caller id.
            string sdnis = string.Empty;
            string line = string.Empty;
            string callerId = string.Empty;

            // Binary attributes held for the wrapped message or the nested data element
            int? binaryType = null;
            // Null means the attribute was not given; only non-null values are copied onto a
            // message, and all four return to null when a binary element closes.
            int? binaryLength = null;
            string binaryExtension = null;
            char? binaryDataType = null;

            // Holds the direction-and-degrees, minutes, seconds and tenths parts returned by
            // SplitCoordinate.
            string[] elements;

            // Used to create events
            XmlMessage xmlMessage = null;

            // Used to store information about the XML element currently being parsed
            XmlMessage.XmlElement xmlElement = XmlMessage.XmlElement.Unknown;

            try
            {
                // Clearing first means the queue ends up holding only messages from this text,
                // even if the caller passed it in non-empty.
                xmlMessageQueue.Clear();

                // Default reader settings require a single document, so a second top-level
                // element, as in two heartbeats side by side, raises XmlException and empties the
                // queue. Whitespace between tags arrives as Whitespace nodes, which the switch
                // ignores.
                XmlReader xmlReader = XmlReader.Create(new StringReader(xml));

                // One forward pass over the text, so a child's text can only attach to a message
                // created earlier in the text.
                while (xmlReader.Read())
                {
                    switch (xmlReader.NodeType)
                    {
                        case XmlNodeType.XmlDeclaration:

                            // <?xml version="1.0"?>

                            break;

                        // Start tags and empty tags both arrive here; an empty tag such as a
                        // self-closed heartbeat has no matching EndElement node, so the EndElement
                        // reset below does not run for it.
                        case XmlNodeType.Element:

                            // <signal id="10234" sdnis="310" line="1">
                            //   <area>11</area>
                            //   <areainfo>LOCALITY</areainfo>
                            //   <zone>2</zone>
                            //   <pointid>201</pointid>
                            //   <sensor>24</sensor>
                            //   <user>220</user>
                            //   <userinfo></userinfo>
                            //   <tag>5904123</tag>
                            //   <minago>14</minago>
                            //   <date>1/10/2009 11:31:17 AM</date>
                            // </signal>

                            // -OR-

                            // <stat id="10183" sdnis="310" line="3">
                            //   <date>7/31/2008 2:36:37 PM</date>
                            //   <unit>deactivate</unit>
                            //   <value>1</value>
                            // </stat>

                            // -OR-

                            // <gps id="10186" sdnis="*3184" line="5">
                            //   <date>7/31/2008 2:36:35 PM</date>
                            //   <speed>0 mph</speed>
                            //   <heading>N</heading>
                            //   <power>26.1 volts</power>
                            //   <zone>2</zone>
                            //   <latitude>N361749.7839</latitude>
                            //   <longitude>W0815508.2552</longitude>
                            // </gps>

                            switch (xmlReader.Name.ToLower())
                            {
                                // The current message is cleared after queuing so that child text
                                // following a heartbeat is not written into an earlier signal.
                                case "heartbeat":

                                    // <heartbeat />

                                    xmlMessage = new XmlMessage(XmlMessage.XmlMessageType.Heartbeat);
                                    xmlMessageQueue.Enqueue(xmlMessage);

                                    xmlMessage = null;

                                    break;

                                case "packet":

                                    // Packet header carries id, sdnis, line and caller id

                                    xmlMessage = null;

                                    // Attribute names are lowered before matching, so callerId and
                                    // CALLERID both fill callerId, and other attributes are
                                    // skipped. Values are kept as text, with line parsed later for
                                    // each message.
                                    if (xmlReader.MoveToFirstAttribute())
                                    {
                                        do
                                        {
                                            switch (xmlReader.Name.ToLower())
                                            {
                                                case "id":
                                                    id = xmlReader.Value;
                                                    break;
                                                case "sdnis":
                                                    sdnis = xmlReader.Value;
                                                    break;
                                                case "line":
                                                    line = xmlReader.Value;
                                                    break;
                                                case "callerid":
                                                    callerId = xmlReader.Value;
                                                    break;
                                            }
                                        } while (xmlReader.MoveToNextAttribute());
                                    }

                                    break;

                                // signal, telemetry and gps take one path and differ only in the
                                // message type created below.
                                case "signal":
                                case "telemetry":
                                case "gps":

                                    // Create a new message
                                    xmlMessage = null;

                                    // A message needs an id from an earlier packet element.
                                    // Without one the current message stays null and the child
                                    // text that follows is dropped. Attributes such as id, sdnis
                                    // and line on this element are not read; those values come
                                    // from the last packet.
                                    if (id != null && id != string.Empty)
                                    {
                                        // Record Signal, Telemetry, or GPS message

                                        switch (xmlReader.Name.ToLower())
                                        {
                                            case "signal":
                                                xmlMessage = new XmlMessage(XmlMessage.XmlMessageType.Signal);
                                                break;
                                            case "telemetry":
                                                xmlMessage = new XmlMessage(XmlMessage.XmlMessageType.Telemetry);
                                                break;
                                            case "gps":
                                                xmlMessage = new XmlMessage(XmlMessage.XmlMessageType.Gps);
                                                break;
                                        }

                                        xmlMessage.Id = id;
                                        xmlMessage.SDnis = sdnis;

                                        // line="5" sets Line to 5; text that is not an integer
                                        // leaves Line as the constructor set it.
                                        if (int.TryParse(line, out value))
                                        {
                                            xmlMessage.Line = value;
                                        }

                                        xmlMessage.CallerId = callerId;

                                        // Applied at creation, so a signal inside a binary element
                                        // receives that element's type, length, ext and datatype;
                                        // with no binary element open all held values are null and
                                        // nothing is copied.
                                        ApplyBinaryAttributes(xmlMessage, binaryType, binaryLength, binaryExtension, binaryDataType);

                                        if (xmlReader.MoveToFirstAttribute())
                                        {
                                            do
                                            {
                                                switch (xmlReader.Name.ToLower())
                                                {
                                                    case "evtype":
                                                        xmlMessage.EventType = xmlReader.Value;
                                                        break;
                                                    case "event":
                                                        xmlMessage.Event = xmlReader.Value;
                                                        break;
                                                }
                                            } while (xmlReader.MoveToNextAttribute());
                                        }

                                        // Both evtype and event must be present and non-empty for
                                        // the message to be queued; otherwise it is dropped along
                                        // with the text of its children and does not count toward
                                        // an ACK.
                                        if (xmlMessage.EventType != null && xmlMessage.EventType != string.Empty &&
                                            xmlMessage.Event != null && xmlMessage.Event != string.Empty)
                                        {
                                            // Queued before its children are read; the Text case
                                            // below keeps writing into this same object.
                                            xmlMessageQueue.Enqueue(xmlMessage);
                                        }
                                        else
                                        {
                                            // With the current message cleared, the dropped
                                            // message's child text and any following data element
                                            // are ignored rather than written into an object that
                                            // is not queued.
                                            xmlMessage = null;
                                        }
                                    }

                                    break;

                                // These cases only record which field the next Text node fills;
                                // the values are stored in the Text case.
                                case "area":
                                    xmlElement = XmlMessage.XmlElement.Area;
                                    break;
                                case "areainfo":
                                    xmlElement = XmlMessage.XmlElement.AreaInfo;
                                    break;
                                case "zone":
                                    xmlElement = XmlMessage.XmlElement.Zone;
                                    break;
                                case "pointid":
                                    xmlElement = XmlMessage.XmlElement.PointId;
                                    break;
                                case "sensor":
                                    xmlElement = XmlMessage.XmlElement.Sensor;
                                    break;
                                case "user":
                                    xmlElement = XmlMessage.XmlElement.User;
                                    break;
                                case "userinfo":
                                    xmlElement = XmlMessage.XmlElement.UserInfo;
                                    break;
                                case "tag":
                                    xmlElement = XmlMessage.XmlElement.Tag;
                                    break;
                                case "minago":
                                    xmlElement = XmlMessage.XmlElement.MinAgo;
                                    break;
                                case "date":
                                    xmlElement = XmlMessage.XmlElement.Date;
                                    break;
                                case "unit":
                                    xmlElement = XmlMessage.XmlElement.Unit;
                                    break;
                                case "value":
                                    xmlElement = XmlMessage.XmlElement.Value;
                                    break;
                                case "speed":
                                    xmlElement = XmlMessage.XmlElement.Speed;
                                    break;
                                case "heading":
                                    xmlElement = XmlMessage.XmlElement.Heading;
                                    break;
                                case "power":
                                    xmlElement = XmlMessage.XmlElement.Power;
                                    break;
                                case "comment":
                                    xmlElement = XmlMessage.XmlElement.Comment;
                                    break;
                                case "latitude":
                                    xmlElement = XmlMessage.XmlElement.Latitude;
                                    break;
                                case "longitude":
                                    xmlElement = XmlMessage.XmlElement.Longitude;
                                    break;
                                // Binary attributes are held until the wrapped message or the
                                // nested data element receives them.
                                case "binary":

                                    // <binary type="0" length="108">
                                    //   <signal id="18460" sdnis="310" line="5">
                                    //     <area>101</area>
                                    //     <areainfo>CURRENT</areainfo>
                                    //     <zone>143</zone>
                                    //     <pointid>143090</pointid>
                                    //     <sensor>43</sensor>
                                    //     <user>4090</user>
                                    //     <userinfo>BATT</userinfo>
                                    //     <tag>654161</tag>
                                    //     <minago>456</minago>
                                    //     <date>12/31/1969 4:50:20 PM</date>
                                    //   </signal>
                                    // </binary>

                                    // -OR-

                                    // <binary type="2">
                                    //  <data datatype="2" ext="manitou">
                                    //     relative/path/filename.ext
                                    //   </data>
                                    // </binary>

                                    xmlElement = XmlMessage.XmlElement.Binary;

                                    // The attributes are held here and applied to the wrapped
                                    // message, or to the current message at the data element.
                                    if (xmlReader.MoveToFirstAttribute())
                                    {
                                        do
                                        {
                                            switch (xmlReader.Name.ToLower())
                                            {
                                                // type and length must parse as integers; a value
                                                // that does not parse leaves the held value as it
                                                // was.
                                                case "type":
                                                    if (int.TryParse(xmlReader.Value, out value))
                                                    {
                                                        binaryType = value;
                                                    }
                                                    break;
                                                case "ext":
                                                    // ext is kept as given; a data element inside may
                                                    // replace it.
                                                    binaryExtension = xmlReader.Value;
                                                    break;
                                                case "datatype":
                                                    char dataType;
                                                    // char.TryParse accepts only a one-character string,
                                                    // so datatype="2" holds the character '2', and a
                                                    // value such as "12" is ignored.
                                                    if (char.TryParse(xmlReader.Value, out dataType))
                                                    {
                                                        binaryDataType = dataType;
                                                    }
                                                    break;
                                                case "length":
                                                    // The held length reaches the message as
                                                    // BinaryUnencodedLength through
                                                    // ApplyBinaryAttributes.
                                                    if (int.TryParse(xmlReader.Value, out value))
                                                    {
                                                        binaryLength = value;
                                                    }
                                                    break;
                                            }
                                        } while (xmlReader.MoveToNextAttribute());
                                    }

                                    break;

                                case "data":

                                    // The data attributes join those held from the binary element
                                    // and are applied to the current message.
                                    xmlElement = XmlMessage.XmlElement.Data;

                                    // ext and datatype here replace those held from the binary
                                    // element and stay held until the binary element closes; type
                                    // and length come only from the binary element.
                                    if (xmlReader.MoveToFirstAttribute())
                                    {
                                        do
                                        {
                                            switch (xmlReader.Name.ToLower())
                                            {
                                                case "ext":
                                                    binaryExtension = xmlReader.Value;
                                                    break;
                                                case "datatype":
                                                    char dataKind;
                                                    if (char.TryParse(xmlReader.Value, out dataKind))
                                                    {
                                                        binaryDataType = dataKind;
                                                    }
                                                    break;
                                            }
                                        } while (xmlReader.MoveToNextAttribute());
                                    }

                                    // The current message is whichever was created last, even if
                                    // its element has already closed; with none yet, the
                                    // attributes stay held and reach no message.
                                    if (xmlMessage != null)
                                    {
                                        ApplyBinaryAttributes(xmlMessage, binaryType, binaryLength, binaryExtension, binaryDataType);
                                    }

                                    break;
                            }

                            break;

                        // Text goes to the field of the last child element opened, and only when
                        // the current message's type owns that field; text meant for another type
                        // is dropped. For example, a zone value is kept for signal and gps
                        // messages but not for telemetry.
                        case XmlNodeType.Text:
                            switch (xmlElement)
                            {
                                case XmlMessage.XmlElement.Area:
                                    // Area, AreaInfo, PointId, User and UserInfo belong to signal
                                    // messages only.
                                    if (xmlMessage != null && xmlMessage.Type == XmlMessage.XmlMessageType.Signal)
                                    {
                                        xmlMessage.Area = xmlReader.Value;
                                    }
                                    break;
                                case XmlMessage.XmlElement.AreaInfo:
                                    if (xmlMessage != null && xmlMessage.Type == XmlMessage.XmlMessageType.Signal)
                                    {
                                        xmlMessage.AreaInformation = xmlReader.Value;
                                    }
                                    break;
                                case XmlMessage.XmlElement.Zone:
                                    if (xmlMessage != null && (xmlMessage.Type == XmlMessage.XmlMessageType.Signal ||
                                                               xmlMessage.Type == XmlMessage.XmlMessageType.Gps))
                                    {
                                        xmlMessage.Zone = xmlReader.Value;
                                    }
                                    break;
                                case XmlMessage.XmlElement.PointId:
                                    if (xmlMessage != null && xmlMessage.Type == XmlMessage.XmlMessageType.Signal)
                                    {
                                        xmlMessage.PointId = xmlReader.Value;
                                    }
                                    break;
                                // Sensor, Tag and MinAgo belong to signal and telemetry messages.
                                case XmlMessage.XmlElement.Sensor:
                                    if (xmlMessage != null && (xmlMessage.Type == XmlMessage.XmlMessageType.Signal ||
                                                               xmlMessage.Type == XmlMessage.XmlMessageType.Telemetry))
                                    {
                                        xmlMessage.Sensor = xmlReader.Value;
                                    }
                                    break;
                                case XmlMessage.XmlElement.User:
                                    if (xmlMessage != null && xmlMessage.Type == XmlMessage.XmlMessageType.Signal)
                                    {
                                        xmlMessage.User = xmlReader.Value;
                                    }
                                    break;
                                case XmlMessage.XmlElement.UserInfo:
                                    if (xmlMessage != null && xmlMessage.Type == XmlMessage.XmlMessageType.Signal)
                                    {
                                        xmlMessage.UserInformation = xmlReader.Value;
                                    }
                                    break;
                                case XmlMessage.XmlElement.Tag:
                                    if (xmlMessage != null && (xmlMessage.Type == XmlMessage.XmlMessageType.Signal ||
                                                               xmlMessage.Type == XmlMessage.XmlMessageType.Telemetry))
                                    {
                                        xmlMessage.Tag = xmlReader.Value;
                                    }
                                    break;
                                case XmlMessage.XmlElement.MinAgo:
                                    if (xmlMessage != null && (xmlMessage.Type == XmlMessage.XmlMessageType.Signal ||
                                                               xmlMessage.Type == XmlMessage.XmlMessageType.Telemetry))
                                    {
                                        // minago="14" sets MinutesAgo to 14; a non-integer leaves
                                        // it as it was.
                                        if (int.TryParse(xmlReader.Value, out value))
                                        {
                                            xmlMessage.MinutesAgo = value;
                                        }
                                    }
                                    break;
                                case XmlMessage.XmlElement.Date:
                                    if (xmlMessage != null && (xmlMessage.Type == XmlMessage.XmlMessageType.Signal ||
                                                               xmlMessage.Type == XmlMessage.XmlMessageType.Telemetry ||
                                                               xmlMessage.Type == XmlMessage.XmlMessageType.Gps))
                                    {
                                        // The date is parsed with the current culture, so a sample
                                        // such as "1/10/2009 11:31:17 AM" depends on the machine's
                                        // date format. A gps date is stored the same way.
                                        if (DateTime.TryParse(xmlReader.Value, out date))
                                        {
                                            xmlMessage.Date = date;
                                        }
                                    }
                                    break;
                                case XmlMessage.XmlElement.Unit:
                                    // Unit and Value are kept as raw text for telemetry, such as
                                    // "deactivate" and "1".
                                    if (xmlMessage != null && xmlMessage.Type == XmlMessage.XmlMessageType.Telemetry)
                                    {
                                        xmlMessage.Unit = xmlReader.Value;
                                    }
                                    break;
                                case XmlMessage.XmlElement.Value:
                                    if (xmlMessage != null && xmlMessage.Type == XmlMessage.XmlMessageType.Telemetry)
                                    {
                                        xmlMessage.Value = xmlReader.Value;
                                    }
                                    break;
                                case XmlMessage.XmlElement.Speed:
                                    // Gps speed, heading and power are stored as given, units
                                    // included, such as "0 mph" and "26.1 volts".
                                    if (xmlMessage != null && xmlMessage.Type == XmlMessage.XmlMessageType.Gps)
                                    {
                                        xmlMessage.Speed = xmlReader.Value;
                                    }
                                    break;
                                case XmlMessage.XmlElement.Heading:
                                    if (xmlMessage != null && xmlMessage.Type == XmlMessage.XmlMessageType.Gps)
                                    {
                                        xmlMessage.Heading = xmlReader.Value;
                                    }
                                    break;
                                case XmlMessage.XmlElement.Power:
                                    if (xmlMessage != null && xmlMessage.Type == XmlMessage.XmlMessageType.Gps)
                                    {
                                        xmlMessage.Power = xmlReader.Value;
                                    }
                                    break;
                                // This text comes from a comment element, not from XML comment
                                // nodes, which the reader reports as a separate node type that
                                // this switch skips.
                                case XmlMessage.XmlElement.Comment:
                                    if (xmlMessage != null && xmlMessage.Type == XmlMessage.XmlMessageType.Gps)
                                    {
                                        xmlMessage.Comment = xmlReader.Value;
                                    }
                                    break;
                                case XmlMessage.XmlElement.Latitude:
                                    if (xmlMessage != null && xmlMessage.Type == XmlMessage.XmlMessageType.Gps)
                                    {
                                        // Latitude format is "Ndegrees.minutes.seconds.tenths", or
                                        // the packed "NDDMMSS.ffff"
                                        elements = SplitCoordinate(xmlReader.Value);
                                        // Parts are taken by position: 0 is direction plus
                                        // degrees, 1 is minutes, 2 is seconds and 3 is tenths.
                                        // Parts past the fourth are ignored, and missing ones
                                        // leave their fields unset. N361749.7839 yields N, 36, 17,
                                        // 49 and 7.
                                        for (int i = 0; i < elements.Count(); i++)
                                        {
                                            switch (i)
                                            {
                                                case 0:
                                                    xmlMessage.LatitudeDirection = elements[i].Substring(0, 1);
                                                    // Everything after the one-letter direction is the
                                                    // degrees, so "N36" gives 36. An empty first part
                                                    // makes Substring throw, which ends parsing through
                                                    // the general catch.
                                                    string degrees1 = elements[i].Substring(1, elements[i].Length - 1);
                                                    if (int.TryParse(degrees1, out value))
                                                    {
                                                        xmlMessage.LatitudeDegrees = value;
                                                    }
                                                    break;
                                                case 1:
                                                    if (int.TryParse(elements[i], out value))
                                                    {
                                                        xmlMessage.LatitudeMinutes = value;
                                                    }
                                                    break;
                                                case 2:
                                                    if (int.TryParse(elements[i], out value))
                                                    {
                                                        xmlMessage.LatitudeSeconds = value;
                                                    }
                                                    break;
                                                case 3:
                                                    if (int.TryParse(elements[i], out value))
                                                    {
                                                        xmlMessage.LatitudeTenths = value;
                                                    }
                                                    break;
                                            }
                                        }
                                    }
                                    break;
                                case XmlMessage.XmlElement.Longitude:
                                    if (xmlMessage != null && xmlMessage.Type == XmlMessage.XmlMessageType.Gps)
                                    {
                                        // Longitude format is "Wdegrees.minutes.seconds.tenths", or
                                        // the packed "WDDDMMSS.ffff"
                                        elements = SplitCoordinate(xmlReader.Value);
                                        // Same positional mapping as latitude: W0815508.2552
                                        // yields W, 81 from "081", 55, 8 from "08", and 2.
                                        for (int i = 0; i < elements.Count(); i++)
                                        {
                                            switch (i)
                                            {
                                                case 0:
                                                    xmlMessage.LongitudeDirection = elements[i].Substring(0, 1);
                                                    string degrees1 = elements[i].Substring(1, elements[i].Length - 1);
                                                    if (int.TryParse(degrees1, out value))
                                                    {
                                                        xmlMessage.LongitudeDegrees = value;
                                                    }
                                                    break;
                                                case 1:
                                                    if (int.TryParse(elements[i], out value))
                                                    {
                                                        xmlMessage.LongitudeMinutes = value;
                                                    }
                                                    break;
                                                case 2:
                                                    if (int.TryParse(elements[i], out value))
                                                    {
                                                        xmlMessage.LongitudeSeconds = value;
                                                    }
                                                    break;
                                                case 3:
                                                    if (int.TryParse(elements[i], out value))
                                                    {
                                                        xmlMessage.LongitudeTenths = value;
                                                    }
                                                    break;
                                            }
                                        }
                                    }
                                    break;
                                // The text is stored whole, including any newline and indentation
                                // around it as in the data sample. This case has no
                                // current-message check, so with no message yet the assignment
                                // throws and parsing ends with the queue kept.
                                case XmlMessage.XmlElement.Data:
                                    // Used for encoded data (Binary) or filename (Data)
                                    xmlMessage.BinaryData = xmlReader.Value.ToCharArray();
                                    break;
                            }
                            break;

                        case XmlNodeType.EndElement:
                            // Any closing tag ends text routing, so text after a child closes and
                            // before the next one opens is not stored.
                            xmlElement = XmlMessage.XmlElement.Unknown;
                            // Closing binary drops the held attributes so they do not reach later
                            // messages. Closing data does not, so data's ext and datatype last
                            // until the enclosing binary closes.
                            if (xmlReader.Name.ToLower() == "binary")
                            {
                                binaryType = null;
                                binaryLength = null;
                                binaryExtension = null;
                                binaryDataType = null;
                            }
                            break;

                        // Read does not stop on attributes, which are reached only through
                        // MoveToFirstAttribute above, so this case and EndEntity do nothing.
                        case XmlNodeType.Attribute:
                            break;

                        case XmlNodeType.EndEntity:
                            break;
                    }
                }
            }
            catch (XmlException)
            {
                // Bad XML format - Ignore...
                xmlMessageQueue.Clear();
            }
            catch (System.Exception)
            {
                // Ignore exceptions
            }
        }

        /// <summary>
        /// Copies only the values that are set, so an absent attribute leaves the message's own
        /// value alone; length maps to BinaryUnencodedLength. Called when a message is created and
        /// again at a data element, where data's ext and datatype may have replaced the binary
        /// element's.
        /// </summary>
        private static void ApplyBinaryAttributes(XmlMessage xmlMessage, int? binaryType, int? binaryLength, string binaryExtension, char? binaryDataType)
        {
            if (binaryType.HasValue)
            {
                xmlMessage.BinaryType = binaryType.Value;
            }
            if (binaryLength.HasValue)
            {
                xmlMessage.BinaryUnencodedLength = binaryLength.Value;
            }
            if (binaryExtension != null)
            {
                xmlMessage.BinaryExtension = binaryExtension;
            }
            if (binaryDataType.HasValue)
            {
                xmlMessage.BinaryDataType = binaryDataType.Value;
            }
        }

        /// <summary>
        /// The packed form holds degrees, minutes and seconds before its one dot, as in
        /// "N361749.7839"; it is split into the dotted form's four parts, the first digit of the
        /// fraction giving the tenths.
        /// </summary>
        private static string[] SplitCoordinate(string value)
        {
            // A value with no dot comes back as one part and passes through unchanged.
            string[] elements = value.Split('.');
            // Only a two-part value whose first part is longer than five characters counts as
            // packed; the dotted form splits into four parts and is returned as split.
            if (elements.Length == 2 && elements[0].Length > 5)
            {
                string packed = elements[0];
                // Minutes and seconds are the last four characters of the first part, and the rest
                // is direction plus degrees, so two- and three-digit degrees both work: N361749
                // gives N36, 17, 49 and W0815508 gives W081, 55, 08. An empty fraction gives an
                // empty tenths part, which then fails to parse.
                elements = new string[] { packed.Substring(0, packed.Length - 4), packed.Substring(packed.Length - 4, 2),
                    packed.Substring(packed.Length - 2), elements[1].Length > 0 ? elements[1].Substring(0, 1) : "" };
            }
            return elements;
        }

        #endregion " Methods overridden from ConnectionBase "

        //
        // Events
        //
        public event EventHandler<XmlMessageEventArgs> XmlMessageProcessed;
    }
}
