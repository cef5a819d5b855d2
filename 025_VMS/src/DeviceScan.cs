using System;
using System.Collections.Generic;
using System.Linq;
using CGICommand;
using QMelbetraDeviceSearch;
using QMelbetraDeviceSearch.Define;

namespace VMS
{
    /// <summary>
    /// The scan tab's work, free of WPF: the devices that answer 014's search on the network (to the address of the
    /// setting DeviceSearchAddress, else broadcast), and a found or typed device added to the CMS database as the
    /// device table adds one (DataBase.AddDevice).
    /// </summary>
    public class DeviceScan
    {
        /// <summary>
        /// How long the search waits for the devices' replies (ms).
        /// </summary>
        public const int SearchTime = 2000;

        public string Name;
        public string Model;
        public string IP;
        public int Port;
        public string Account;
        public string Password;
        public string MAC;

        /// <summary>
        /// The devices found, by IP; the search's error message in error when it failed.
        /// </summary>
        public static List<CQIPScanResultData> Search(out string error)
        {
            CQSearhDevice search = new CQSearhDevice();
            error = null;
            if (!search.Search(SearchTime))
            {
                error = search.Error.Message;
                return new List<CQIPScanResultData>();
            }
            return search.Devices.Values.OrderBy(d => d.IP).ToList();
        }

        /// <summary>
        /// A found device to add: named by the prefix and its IP, its model the type it reported.
        /// </summary>
        public static DeviceScan Found(CQIPScanResultData found, string prefix, string account, string password)
        {
            return new DeviceScan { Name = prefix + found.IP, Model = found.Type, IP = found.IP, Port = found.Port, Account = account, Password = password, MAC = found.MAC ?? "" };
        }

        /// <summary>
        /// Adds the device with its channel count; the new device id, 0 when it could not be added.
        /// </summary>
        public int Add(DB.DataBase db)
        {
            return db.AddDevice(Name, Model, IP, Port, Account, Password, Channels(), MAC);
        }

        /// <summary>
        /// The channels of the device: the count its model names ("4CH DVR"), else the video sources its login page
        /// reports (Video-NbrOfSources of /cgi-bin/guest/Login.cgi), else 1.
        /// </summary>
        public int Channels()
        {
            int index = Model.IndexOf("CH ", StringComparison.OrdinalIgnoreCase), channels;
            if (index > 0 && int.TryParse(Model.Substring(0, index), out channels))
                return channels;
            channels = 1;
            string reply = "";
            CGI cgi = new CGI { IP = IP, Port = Port, Account = Account, Password = Password, TimeOut = 3000 };
            if (cgi.HTTP_Get(string.Format("http://{0}:{1}/cgi-bin/guest/Login.cgi", IP, Port), "", ref reply))
                cgi.GetItemValue(reply, "Video-NbrOfSources", ref channels);
            return channels;
        }
    }
}
