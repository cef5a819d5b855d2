/*
 * Holds the fields of one query or reply packet as raw byte arrays. The constructor sizes each
 * array to its slot in the 204-byte layout, zero-filled.
 */
using System;

namespace QMelbetraDeviceSearch.Define
{
    internal class CQBroadcastProperties
    {
        public byte[] chSearchName;
        public byte bID;
        public byte bResult;
        public byte[] bMAC;
        public byte[] chUsername;
        public byte[] chPassword;
        public byte[] bIP;
        public byte[] bNetmask;
        public byte[] bGateway;
        public byte[] bDns;
        public UInt16 wPort;
        public UInt16 wCheckSum;
        public byte[] chPrivate; 

        /// <summary>
        /// Pre-sized arrays let BuildSendData write fixed counts without null checks.
        /// </summary>
        public CQBroadcastProperties()
        {
            this.chSearchName = new byte[16];
            this.bMAC = new byte[6];
            this.chUsername = new byte[16];
            this.chPassword = new byte[16];
            this.bIP = new byte[4];
            this.bNetmask = new byte[4];
            this.bGateway = new byte[4];
            this.bDns = new byte[4];
            this.chPrivate = new byte[128]; 
        }
    }
}
