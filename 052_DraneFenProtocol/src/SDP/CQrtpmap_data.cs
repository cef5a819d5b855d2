/*
 * Reads and writes the SDP rtpmap attribute, which maps a payload number to a codec name, a clock
 * rate and a channel count.
 */
namespace DraneFen.Protocol.SDP
{
    public class CQrtpmap_data
    {
      
        public int Payload
        {
            get;set;

        }
        public string Codec
        {
            get;
            set;

        }
        public int ClockRate
        {
            get;
            set;

        }
        public int Channle
        {
            get;
            set;
        }
        /// <summary>
        /// Reads the attribute, with or without its "a=rtpmap:" prefix; false without a payload number and codec.
        /// </summary>
        public bool Parse(string data)
        {
            //a = rtpmap:< payload type><encoding name>/<clock rate>[/<encoding parameters>]
            int colon = data.IndexOf("rtpmap:", System.StringComparison.Ordinal);
            // The text after "rtpmap:", or the whole string if it is absent, is trimmed and split
            // at the first space only, e.g. "a=rtpmap:96 H264/90000" gives "96" and "H264/90000".
            string[] vs = data.Substring(colon < 0 ? 0 : colon + 7).Trim().Split(new char[] { ' ' }, 2);
            int payload, value;
            if (vs.Length < 2 || !int.TryParse(vs[0], out payload))
            {
                // On failure no property is changed, so the object keeps its earlier values.
                return false;
            }
            string[] codec = vs[1].Trim().Split('/');
            Payload = payload;
            Codec = codec[0];
            // A missing or unreadable clock rate becomes 0 and missing channels become 1, e.g.
            // "PCMU/8000" gives Codec "PCMU", ClockRate 8000 and Channle 1.
            ClockRate = (codec.Length > 1 && int.TryParse(codec[1], out value)) ? value : 0;
            Channle = (codec.Length > 2 && int.TryParse(codec[2], out value)) ? value : 1;
            return true;
        }
        public override string ToString()
        {
            string _Out = "a=rtpmap: ";
            _Out += Payload + " ";
            _Out += Codec + "/" + ClockRate;
            // A channel count of 1 or less is left out, so "PCMU/8000" parsed and written back
            // gives "a=rtpmap: 96 PCMU/8000"; Parse trims the space after the colon when reading
            // it again.
            if (Channle > 1)
            {
                _Out += "/" + Channle;
            }
            return _Out;
        }
         
    }
}
