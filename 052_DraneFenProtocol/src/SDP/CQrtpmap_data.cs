namespace DraneFen.Protocol.SDP
{
    /// <summary>
    /// One rtpmap attribute: payload number, codec name, clock rate and optional channel count.
    /// </summary>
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
        /// Parse always returns true and sets none of the properties.
        /// </summary>
        public bool Parse(string data)
        {
            //a = rtpmap:< payload type><encoding name>/<clock rate>[/<encoding parameters>]

            return true;
        }
        public override string ToString()
        {
            string _Out = "a=rtpmap: ";
            _Out += Payload + " ";
            _Out += Codec + "/" + ClockRate;
            // The channel part is written only above one, e.g. 96, "opus", 48000, 2 gives
            // "a=rtpmap: 96 opus/48000/2".
            if (Channle > 1)
            {
                _Out += "/" + Channle;
            }
            return _Out;
        }
         
    }
}
