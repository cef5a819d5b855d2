/*
 * Finds devices on the local network over UDP. Search calls Open to bind a receive socket on port
 * 3332 and create a broadcast send socket, sends one 204-byte query built by BuildSendData, and
 * stores each reply in m_RecvRaws until a receive times out. It then decodes each reply, either as
 * '&'-separated key=value text for the "MELBETRA-v1000" name or as the fixed binary layout through
 * ReadRecvData, and GetDeivceType may overwrite the Type. Results go into Devices, keyed by IP.
 * Close always runs at the end, and any exception is kept in Error while Search returns false.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text; 
using System.Runtime.InteropServices; 
using System.IO;
using System.Diagnostics;
using QMelbetraDeviceSearch.Define;


namespace QMelbetraDeviceSearch
{
    public class CQSearhDevice
    {
        /// <summary>
        /// Field order and sizes match the byte layout that BuildSendData writes and ReadRecvData
        /// reads. Pack = 1 leaves no padding between fields.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct tagBROADCAST_PROPERTIES
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
            public byte[] chSearchName;
            [MarshalAs(UnmanagedType.U1)]
            public byte bID;
            [MarshalAs(UnmanagedType.U1)]
            public byte bResult;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
            public byte[] bMAC;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
            public char[] chUsername;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
            public char[] chPassword;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] bIP;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] bNetmask;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] bGateway;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] bDns;
            [MarshalAs(UnmanagedType.U2)]
            public UInt16 wPort;
            [MarshalAs(UnmanagedType.U2)]
            public UInt16 wCheckSum;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
            public char[] chPrivate; 
        }

        public Exception Error { get; set; }
        public Dictionary<string, CQIPScanResultData> Devices { get; set; }


        /// <summary>
        /// Device ID values that GetDeivceType maps to labels. AVC_WEB_ID_718 has the same value as
        /// AVC_WEB_ID_787 (0x57), so that ID is labelled "16CH DVR". IDs with no case in the
        /// switch, such as 0x76 or 0xFF, come out as "UnKnown".
        /// </summary>
        private const int AVC_WEB_ID_733    = 0x01;
        private const int AVC_WEB_ID_732E   = 0x32;
        private const int AVC_WEB_ID_732S   = 0x3a;
        private const int AVC_WEB_ID_944     = 0x44;
        private const int AVC_WEB_ID_945     = 0x45;
        private const int AVC_WEB_ID_946     = 0x46;
        private const int AVC_WEB_ID_783     = 0x53;
        private const int AVC_WEB_ID_785     = 0x55;
        private const int AVC_WEB_ID_787     = 0x57;
        private const int AVC_WEB_ID_718     = 0x57;
        private const int AVC_WEB_ID_771W    = 0x71;
        private const int AVC_WEB_ID_772W    = 0x72;
        private const int AVC_WEB_ID_773W    = 0x73;
        private const int AVC_WEB_ID_776     = 0x76;
        private const int AVC_WEB_ID_777W    = 0x77;
        private const int AVC_WEB_ID_940     = 0x40;
        private const int AVC_WEB_ID_940W    = 0x4a;
        private const int AVC_WEB_ID_789     = 0x59;
        private const int AVC_WEB_ID_311     = 0x11;
        private const int AVC_WEB_ID_222     = 0x12;
        private const int AVC_WEB_ID_201P    = 0x20;
        private const int AVC_WEB_ID_211     = 0x21;
        private const int AVC_WEB_ID_812     = 0x23;
        private const int AVC_WEB_ID_701     = 0xa0;
        private const int AVC_WEB_ID_RTSP    = 0xFF;
        private const int AVC_WEB_ID_AVX91X  = 0xA1;
       
        private Socket m_Socket_Send;
        private Socket m_Socket_Recv;
        private List<CQIPScanResultData> m_List = new List<CQIPScanResultData>();
        /// <summary>
        /// Raw replies from the current search, filled by the receive loop and decoded after it;
        /// Search clears it at the start.
        /// </summary>
        private List<CQTempRecvData> m_RecvRaws; 

        public  CQSearhDevice()
        {
            Devices = new Dictionary<string, CQIPScanResultData>();
            m_RecvRaws = new List<CQTempRecvData>();
        }

       

        /// <summary>
        /// Builds the 204-byte query: 16+1+1+6+16+16+4×4+2+2+128. Only the name field and the ID
        /// byte (1) are set; every other byte stays zero. BinaryWriter writes the two UInt16 fields
        /// little-endian.
        /// </summary>
        private byte[] BuildSendData()
        {
            byte[] rtn = null;

            CQBroadcastProperties searcher = new CQBroadcastProperties();

            byte[] name = Encoding.UTF8.GetBytes("AV_SEARCH");
            // "AV_SEARCH" is 9 bytes, so bytes 9 to 15 of the 16-byte field stay zero. A name
            // longer than 16 bytes would make Array.Copy throw.
            Array.Copy(name, searcher.chSearchName, name.Length);
            searcher.bID = 1;

            using (MemoryStream ms = new MemoryStream())
            using (BinaryWriter bw = new BinaryWriter(ms))
            {
                bw.Write(searcher.chSearchName, 0, 16);
                bw.Write(searcher.bID);
                bw.Write(searcher.bResult);
                bw.Write(searcher.bMAC, 0, 6);
                bw.Write(searcher.chUsername, 0, 16);
                bw.Write(searcher.chPassword, 0, 16);
                bw.Write(searcher.bIP, 0, 4);
                bw.Write(searcher.bNetmask, 0, 4);
                bw.Write(searcher.bGateway, 0, 4);
                bw.Write(searcher.bDns, 0, 4);
                bw.Write(searcher.wPort);
                bw.Write(searcher.wCheckSum);
                bw.Write(searcher.chPrivate, 0, 128);
                rtn = ms.ToArray();
            }
             

            return rtn;
        }

        /// <summary>
        /// Reads the same fixed layout as BuildSendData, with UInt16 values read little-endian. The
        /// data passed in is the full 512-byte receive buffer, so fields past the received size
        /// read as zeros instead of running short.
        /// </summary>
        private CQBroadcastProperties ReadRecvData(byte[] data)
        {
            CQBroadcastProperties tag = new CQBroadcastProperties();

            MemoryStream ms = new MemoryStream(data);
            BinaryReader br = new BinaryReader(ms);

            tag.chSearchName = br.ReadBytes(16);
            tag.bID = br.ReadByte();
            tag.bResult = br.ReadByte();
            tag.bMAC = br.ReadBytes(6);
            tag.chUsername = br.ReadBytes(16);
            tag.chPassword = br.ReadBytes(16);
            tag.bIP = br.ReadBytes(4);
            tag.bNetmask = br.ReadBytes(4);
            tag.bGateway = br.ReadBytes(4);
            tag.bDns = br.ReadBytes(4);
            tag.wPort = br.ReadUInt16();
            tag.wCheckSum = br.ReadUInt16();
            tag.chPrivate = br.ReadBytes(128);
            return tag;
        }


        /// <summary>
        /// Returns true when the search completes; the results are in Devices. Returns false when
        /// anything outside the receive loop throws, with the exception in Error. Error is not
        /// reset here, so a failure from an earlier call stays visible after a later success.
        /// </summary>
        public bool Search(int max_time)
        {
            // Clamps the per-receive timeout to at least 1000 ms; for example, 300 becomes 1000.
            if (max_time < 1000)
            {
                max_time = 1000;
            }

            bool rtn = true;

            try
            {
                // Both collections are cleared first, so results never carry over from an earlier
                // search.
                m_RecvRaws.Clear();
                Devices.Clear(); 
                Open();

                // This replaces the 2000 ms default that Open sets. The timeout applies to each
                // ReceiveFrom, so the total wait can exceed max_time while replies keep arriving.
                m_Socket_Recv.ReceiveTimeout = max_time;

                byte[] data = BuildSendData();
                // Queries go to port 7777, and replies come back to port 3332, which Open binds.
                // The setting DeviceSearchAddress (appSettings) sends it to one address, such as 127.0.0.1,
                // instead of the broadcast.
                string address = ConfigurationManager.AppSettings["DeviceSearchAddress"];
                // IPAddress.Parse throws on a malformed setting, and the outer catch turns that
                // into a false return.
                IPEndPoint epSend = new IPEndPoint(string.IsNullOrEmpty(address) ? IPAddress.Broadcast : IPAddress.Parse(address), 7777);
                m_Socket_Send.SendTo(data, epSend);

                byte[] buf = new byte[512];
                EndPoint ep = new IPEndPoint(IPAddress.Any, 0);

                int size;
                
                try
                {
                    // The loop ends only through an exception, normally the receive timeout. Any
                    // exception here is swallowed, and decoding goes on with the replies gathered
                    // so far.
                    while (true)
                    {
                        size = m_Socket_Recv.ReceiveFrom(buf, ref ep);

                        m_RecvRaws.Add(new CQTempRecvData(buf, size));

                        Trace.WriteLine(size);

                        // A new buffer is needed because CQTempRecvData keeps a reference to the
                        // array it was given.
                        buf = new byte[512];
                    }
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(ex.Message);
                }

                CQBroadcastProperties recv_data;
                CQIPScanResultData new_data;

                foreach (CQTempRecvData item in m_RecvRaws)
                {
                    recv_data = ReadRecvData(item.Data);
                    new_data = new CQIPScanResultData();

                    item.SearchDevice = Encoding.UTF8.GetString(recv_data.chSearchName);
                    // Strips the NUL padding from the 16-byte name, so "AV_SEARCH" followed by
                    // seven zero bytes becomes "AV_SEARCH".
                    item.SearchDevice = item.SearchDevice.Replace("\0", "");

                    switch (item.SearchDevice)
                    {
                        case "MELBETRA-v1000":
                            // DeviceID is set only when the ID byte is 1 and otherwise stays 0.
                            // GetDeivceType then keeps the parsed Type only for ID 1; for 0 it
                            // sets "UnKnown".
                            if (recv_data.bID == 0x01)
                            {
                                item.DeviceID = recv_data.bID;
                            }

                            // The text part starts at byte 32 (0x20) and runs to the received
                            // size. A reply shorter than 32 bytes gives a negative count,
                            // GetString throws, and the whole search returns false.
                            string replyText = Encoding.UTF8.GetString(item.Data, 32, item.Size - 0x20);
                            // Type starts as the search name. A DEVICE_TYPE pair can replace it,
                            // and GetDeivceType runs later.
                            new_data.Type = item.SearchDevice;

                            string[] lines = replyText.Split(new string[] { " & ", "& ", " &", "&" }, StringSplitOptions.RemoveEmptyEntries);

                            foreach (string line in lines)
                            {
                                string[] parameters = line.Split(new string[] { " = ", "= ", " =", "=" }, StringSplitOptions.RemoveEmptyEntries);
                                // Pairs that split into anything other than two parts are skipped,
                                // such as a value that contains '=' or has no value. Keys are
                                // matched after ToUpper, so "port" and "PORT" are both accepted.
                                if (parameters.Count() == 2)
                                {
                                    switch (parameters[0].ToUpper())
                                    {
                                        case "IPADDRESS":
                                            new_data.IP = parameters[1];
                                            break;
                                        case "PORT":
                                            // A PORT value that is not numeric makes
                                            // Convert.ToInt32 throw, which ends the whole search
                                            // with false.
                                            new_data.Port = Convert.ToInt32(parameters[1]);
                                            break;
                                        case "MAC":
                                            new_data.MAC = parameters[1];
                                            break;
                                        case "DNS":
                                            new_data.DNS = parameters[1];
                                            break;
                                        case "DEVICE_TYPE":
                                            new_data.Type = parameters[1]; 
                                            break;
                                        case "GATEWAY":
                                            new_data.Gateway = parameters[1];
                                            break;
                                        case "NETMASK":
                                            new_data.Netmask = parameters[1];
                                            break;
                                    }
                                }
                            }


                            break;
                        default:
                            // In the binary layout the device ID is taken from the result byte,
                            // and only when the ID byte is 1.
                            if (recv_data.bID == 0x01)
                            {
                                item.DeviceID = recv_data.bResult;
                            }

                            new_data.IP = string.Format("{0}.{1}.{2}.{3}", recv_data.bIP[0], recv_data.bIP[1], recv_data.bIP[2], recv_data.bIP[3]);
                            new_data.Port = recv_data.wPort;
                            // Each MAC byte is printed as two uppercase hex digits, separated by
                            // colons; for example, 0x0A and 0x1B give "0A:1B".
                            new_data.MAC = string.Format("{0:X2}:{1:X2}:{2:X2}:{3:X2}:{4:X2}:{5:X2}", recv_data.bMAC[0], recv_data.bMAC[1], recv_data.bMAC[2], recv_data.bMAC[3], recv_data.bMAC[4], recv_data.bMAC[5]);
                            new_data.DNS = string.Format("{0}.{1}.{2}.{3}", recv_data.bDns[0], recv_data.bDns[1], recv_data.bDns[2], recv_data.bDns[3]);
                            new_data.Gateway = string.Format("{0}.{1}.{2}.{3}", recv_data.bGateway[0], recv_data.bGateway[1], recv_data.bGateway[2], recv_data.bGateway[3]);
                            new_data.Netmask = string.Format("{0}.{1}.{2}.{3}", recv_data.bNetmask[0], recv_data.bNetmask[1], recv_data.bNetmask[2], recv_data.bNetmask[3]);

                            break;
                    }

                    // Runs after decoding, so the ID-based label replaces any Type set above,
                    // except for a MELBETRA reply with ID 1.
                    GetDeivceType(item, new_data);

                    // Keyed by IP. A MELBETRA reply without IPADDRESS has a null IP, and
                    // Dictionary throws on a null key.
                    Devices[new_data.IP] = new_data;
                }
            }
            catch (Exception ex)
            {
                Error = ex;
                Trace.WriteLine(ex.Message);
                rtn = false;
            }
            finally
            {
                // Runs on success and on failure, so the port 3332 binding is released before the
                // next search.
                Close();
            }


            return rtn;

        }


        /// <summary>
        /// Bind throws if port 3332 is already bound, which makes Search return false. The receive
        /// socket is created first, so a failed bind leaves m_Socket_Send null, and Close allows
        /// for that.
        /// </summary>
        private void Open()
        {
            this.m_Socket_Recv = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            m_Socket_Recv.ReceiveTimeout = 2000;
            IPEndPoint ep = new IPEndPoint(IPAddress.Any, 3332);
            m_Socket_Recv.Bind(ep);

            this.m_Socket_Send = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            // EnableBroadcast and the Broadcast socket option set the same flag; either one lets
            // SendTo reach the broadcast address.
            this.m_Socket_Send.EnableBroadcast = true;
            this.m_Socket_Send.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast, true); 
        }

        /// <summary>
        /// The null checks cover an Open that failed part way. Setting the fields to null makes a
        /// second Close do nothing.
        /// </summary>
        private void Close()
        {
            if (this.m_Socket_Recv != null)
            {
                this.m_Socket_Recv.Close();
                this.m_Socket_Recv = null;
            }

            if (this.m_Socket_Send != null)
            {
                this.m_Socket_Send.Close();
                this.m_Socket_Send = null;
            }
        }

        /// <summary>
        /// Sets dst.Type from src.DeviceID, with "UnKnown" for any ID not listed. For ID 1 with the
        /// MELBETRA name it leaves the Type parsed from the reply text.
        /// </summary>
        private void GetDeivceType(CQTempRecvData src, CQIPScanResultData dst)
        {
            switch (src.DeviceID)
            {
                case AVC_WEB_ID_733: if (src.SearchDevice == "MELBETRA-v1000") { break; } else { dst.Type = "Video Server"; }; break;
                case AVC_WEB_ID_732E: dst.Type = "JPEG Video Server"; break;
                case AVC_WEB_ID_732S: dst.Type = "JPEG Video Server"; break;
		case AVC_WEB_ID_944:
                case AVC_WEB_ID_945:
                case AVC_WEB_ID_946:  dst.Type = "IP CAMERA"; break;
                case AVC_WEB_ID_783: dst.Type = "4CH DVR"; break;
                case AVC_WEB_ID_785: dst.Type = "8CH DVR"; break;
                case AVC_WEB_ID_787:  dst.Type = "16CH DVR"; break;
                case AVC_WEB_ID_940: dst.Type = "CMOS JPEG Video Server"; break;
                case AVC_WEB_ID_940W: dst.Type = "Wireless JPEG Video Server"; break;
                case AVC_WEB_ID_771W:
                case AVC_WEB_ID_772W:
                case AVC_WEB_ID_773W: dst.Type = "4CH NETWORK DVR"; break;
                case AVC_WEB_ID_777W: dst.Type = "16CH NETWORK DVR"; break;
                case AVC_WEB_ID_789: dst.Type = "9CH MPEG4 Video Server"; break;
                case AVC_WEB_ID_311: dst.Type = "IP CAMERA (DOME)"; break;
                case AVC_WEB_ID_222: dst.Type = "IP CAMERA (FIX)"; break;
                case AVC_WEB_ID_201P: dst.Type = "IP CAMERA (FIX)"; break;
                case AVC_WEB_ID_211: dst.Type = "IP CAMERA (FIX)"; break;
                case AVC_WEB_ID_812: dst.Type = "WIFI fixed"; break;
                case AVC_WEB_ID_701: dst.Type = "NVR"; break;
                case AVC_WEB_ID_AVX91X: dst.Type = "SWITCH"; break;
                
                
                default: dst.Type = "UnKnown"; break;

            }
        }

    }
}
