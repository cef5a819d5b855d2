/*
 * Describes a recorded-video request for one camera between Begin and End, built from a LiveData's
 * direct connection and login.
 */
using System;

namespace EventMonitorCommon.Define
{
    public class PlayBackData
    {
        /// <summary>
        /// Takes only IP, Port, login and Channel from the LiveData, so multicast and proxy
        /// settings are dropped. Begin is not checked against end.
        /// </summary>
        public PlayBackData(LiveData data, DateTime begin, DateTime end)
        {
            this.IP = data.IP;
            this.Port = data.Port;
            this.Account = data.Account;
            this.Password = data.Password;
            this.Channel = data.Channel;
            this.Begin = begin;
            this.End = end;
        }

        /// <summary>
        /// Starts false and is never set anywhere in this class.
        /// </summary>
        public bool IsOpen
        {
            get;
            set;
        }

        public DateTime Begin
        {
            get;
            set;
        }

        public DateTime End
        {
            get;
            set;
        }
       
        public int Channel
        {
            get;
            set;
        }

        public string IP
        {
            get;
            set;
        }
        public int Port
        {
            get;
            set;
        }
        public string Account
        {
            get;
            set;
        }
        public string Password
        {
            get;
            set;
        }
    }
}
