/*
 * Holds the connection details, map placement and status of a Denso device, plus its list of CGI
 * commands. Constructing one always fills that list with the same eight default commands, whatever
 * arguments are passed. DensoCgiCommand is a plain record for one command: its group, its content
 * and an optional area and device binding, all set only through its constructor or the public
 * setters.
 */
using System;
using System.Windows.Documents;
using System.Collections.Generic;

namespace CMSDataModel
{
    public class Denso
    {
        public int ID { get; set; }
        public String Name { get; set; }
        public String IP { get; set; }
        public int Port { get; set; }
        public String Uid { get; set; }
        public String PW { get; set; }
        public int DeviceMappingID { get; set; }        
        public int X { get; set; }
        public int Y { get; set; }
        public int Angle { get; set; }
        public String CurrentStatus { get; set; }
        /// <summary>
        /// Assigned in the constructor, so it is non-null after construction unless a caller
        /// replaces it through the public setter.
        /// </summary>
        public List<DensoCgiCommand> CgiCommandList { get; set; }

        /// <summary>
        /// Every argument is stored unchanged with no validation; x, y and angle default to 0 when
        /// omitted.
        /// </summary>
        public Denso(int id, string name, string ip, int port, String uid, String pw, int deviceMappingID,  String currentStatus, int x = 0, int y = 0, int angle = 0)
        {
            this.ID = id;
            this.Name = name;
            this.IP = ip;
            this.Port = port;
            this.Uid = uid;
            this.PW = pw;    
            this.DeviceMappingID = deviceMappingID;
            this.X = x;
            this.Y = y;
            this.Angle = angle;
            this.CurrentStatus = currentStatus;
 
            // A fresh list per instance, so adding to one device's commands never affects another
            // device.
            CgiCommandList = new List<DensoCgiCommand>();

            // Builds eight commands with ID and CgiID running 1 to 8, all in CgiGroupID 1, each
            // with content ending in EVENT plus the same number (command 3 holds EVENT3); deviceID
            // 0 and an empty deviceName leave each one unbound to any device.
            DensoCgiCommand D1 = new DensoCgiCommand(1, 1, 1, "http://127.0.0.1:3333/EVENT1", 0, "");
            CgiCommandList.Add(D1);

            D1 = new DensoCgiCommand(2, 1, 2, "http://127.0.0.1:3333/EVENT2", 0, "");
            CgiCommandList.Add(D1);

            D1 = new DensoCgiCommand(3, 1, 3, "http://127.0.0.1:3333/EVENT3", 0, "");
            CgiCommandList.Add(D1);

            D1 = new DensoCgiCommand(4, 1, 4, "http://127.0.0.1:3333/EVENT4", 0, "");
            CgiCommandList.Add(D1);

            D1 = new DensoCgiCommand(5, 1, 5, "http://127.0.0.1:3333/EVENT5", 0, "");
            CgiCommandList.Add(D1);

            D1 = new DensoCgiCommand(6, 1, 6, "http://127.0.0.1:3333/EVENT6", 0, "");
            CgiCommandList.Add(D1);

            D1 = new DensoCgiCommand(7, 1, 7, "http://127.0.0.1:3333/EVENT7", 0, "");
            CgiCommandList.Add(D1);

            D1 = new DensoCgiCommand(8, 1, 8, "http://127.0.0.1:3333/EVENT8", 0, "");
            CgiCommandList.Add(D1);
        }


    }

    /// <summary>
    /// One CGI command entry; CgiGroupID groups commands and CgiID numbers them within the group.
    /// </summary>
    public class DensoCgiCommand
    {
        public int ID { get; set; }
        public int CgiGroupID { get; set; }
        public int CgiID { get; set; }
        public string CgiContent { get; set; }
        public int AreaID { get; set; }
        public string AreaName { get; set; }
        public int DeviceID { get; set; }
        public string DeviceName { get; set; }
        public string Reserved { get; set; }
        /// <summary>
        /// areaID, areaName and reserved fall back to 0 and empty strings when omitted.
        /// </summary>
        public DensoCgiCommand(int id, int cgiGroupID, int cgiID, string cgiContent, int deviceID, string deviceName, int areaID = 0, string areaName = "", string reserved = "")
        {
            this.ID = id;
            this.CgiGroupID = cgiGroupID;
            this.CgiID = cgiID;
            this.CgiContent = cgiContent;
            this.AreaID = areaID;
            this.AreaName = areaName;
            this.DeviceID = deviceID;
            this.DeviceName = deviceName;
            this.Reserved = reserved;
        }
    }
}
