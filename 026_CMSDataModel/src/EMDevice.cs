/*
 * Plain data records for environmental-monitoring devices, their groups and setup registers,
 * name-to-id lookups and device user accounts. Only EMDevice's constructor does more than copy
 * arguments: it builds GroupNum identical placeholder groups and a fixed table of thirteen setup
 * entries. Each setup entry stores the device's own ID, linking it back to its owner. The other
 * classes copy their constructor arguments into properties, and optional arguments default to 0 or
 * empty strings.
 */
using System;
using System.Windows.Documents;
using System.Collections.Generic;

namespace CMSDataModel
{
    public class EMDevice
    {
        public int ID { get; set; }
        public int DeviceID { get; set; }
        public String Name { get; set; }
        public String IP { get; set; }
        public int Port { get; set; }
        public String Uid { get; set; }
        public String PW { get; set; }
        public int GroupID { get; set; }       
        public int X { get; set; }
        public int Y { get; set; }
        public int Angle { get; set; }
        public String CurrentStatus { get; set; }
        /// <summary>
        /// Read once by the constructor to decide how many EMGroup entries to create; changing it
        /// later does not resize EMGroupList.
        /// </summary>
        public int GroupNum { get; set; }
        public List<EMGroup> EMGroupList { get; set; }
        public List<EMSetup> EMSetupList { get; set; }

        /// <summary>
        /// groupNum, x, y and angle default to 0 when omitted; all other values are stored as
        /// passed, with no checks.
        /// </summary>
        public EMDevice(int id, int deviceID, string name, string ip, int port, String uid, String pw, int groupID, String currentStatus, int groupNum = 0, int x = 0, int y = 0, int angle = 0)
        {
            this.ID = id;
            this.DeviceID = deviceID;
            this.Name = name;
            this.IP = ip;
            this.Port = port;
            this.Uid = uid;
            this.PW = pw;
            this.GroupID = groupID;
            this.X = x;
            this.Y = y;
            this.Angle = angle;
            this.CurrentStatus = currentStatus;
            this.GroupNum = groupNum;

            EMGroupList = new List<EMGroup>();

            EMGroup G1;
            // The loop runs GroupNum times, so 0 or a negative value leaves the list empty. With
            // 3, it adds three entries, each with ID 1, GroupID 1, content "AA" and AreaID 0.
            for (int i = 0; i < GroupNum; i++) {
                G1 = new EMGroup(1, 1, "AA", 0);
                EMGroupList.Add(G1);
            }

            // Must run after ID is assigned above, because every entry copies this.ID into EM_ID;
            // each setup's own ID is 0. Holding registers run in order from 40001 to 40013. Only
            // Temperature passes Digit 1; the rest take the default 0, and every entry gets an
            // empty Value and Note and Sid "1".
            EMSetupList = new List<EMSetup>();            
            EMSetupList.Add(new EMSetup(0, this.ID, 40001, 1, "Temperature", "°C", 1));
            EMSetupList.Add(new EMSetup(0, this.ID, 40002, 3, "Humidity", "%"));
            EMSetupList.Add(new EMSetup(0, this.ID, 40003, 4, "CO", "ppm"));
            EMSetupList.Add(new EMSetup(0, this.ID, 40004, 5, "CO2", "ppm"));
            EMSetupList.Add(new EMSetup(0, this.ID, 40005, 6, "PM2.5", "μg/m3"));
            EMSetupList.Add(new EMSetup(0, this.ID, 40006, 7, "Humidity Setup", "%"));
            EMSetupList.Add(new EMSetup(0, this.ID, 40007, 8, "CO Setup", "ppm"));
            EMSetupList.Add(new EMSetup(0, this.ID, 40008, 9, "CO2 Setup", "ppm"));
            EMSetupList.Add(new EMSetup(0, this.ID, 40009, 10, "PM2.5 Setup", "μg/m3"));
            EMSetupList.Add(new EMSetup(0, this.ID, 40010, 11, "Dehumidifier", "On/Off"));
            EMSetupList.Add(new EMSetup(0, this.ID, 40011, 12, "Fresh Air Exchanger", "On/Off"));
            EMSetupList.Add(new EMSetup(0, this.ID, 40012, 12, "Fresh Air Exchanger", "On/Off"));
            EMSetupList.Add(new EMSetup(0, this.ID, 40013, 13, "Air Purifier", "On/Off"));            
        }
    }

    /// <summary>
    /// A group record whose area fields and Reserved default to 0 or empty strings.
    /// </summary>
    public class EMGroup
    {
        public int ID { get; set; }
        public int GroupID { get; set; }
        public string GroupContent { get; set; }
        public int AreaID { get; set; }
        public string AreaName { get; set; }
        public string Reserved { get; set; }
        
        public EMGroup(int id, int groupID, string groupContent, int areaID = 0, string areaName = "", string reserved = "")
        {
            this.ID = id;
            this.GroupID = groupID;
            this.GroupContent = groupContent;
            this.AreaID = areaID;
            this.AreaName = areaName;
            this.Reserved = reserved;
        }
    }

    /// <summary>
    /// One setup entry tied to a device through EM_ID and addressed by HoldingReg; the name_id
    /// argument is stored in NameID.
    /// </summary>
    public class EMSetup
    {
        public int ID { get; set; }
        public int EM_ID { get; set; }
        public int HoldingReg { get; set; }
        public int NameID { get; set; }
        public String Name { get; set; }
        public String Unit { get; set; }
        public int Digit { get; set; }
        /// <summary>
        /// Kept as a string; the constructor defaults it to empty, so a new entry carries no value
        /// until one is assigned.
        /// </summary>
        public String Value { get; set; }
        public String Note { get; set; }
        /// <summary>
        /// Defaults to "1" rather than empty when the argument is omitted.
        /// </summary>
        public String Sid { get; set; }

        public EMSetup(int id, int em_ID, int holdingReg, int name_id, string name, string unit, int digit = 0, String value = "", String note = "", String sid = "1")
        {
            this.ID = id;
            this.EM_ID = em_ID;            
            this.HoldingReg = holdingReg;
            this.NameID = name_id;
            this.Name = name;
            this.Unit = unit;
            this.Digit = digit;
            this.Value = value;
            this.Note = note;
            this.Sid = sid;

        }
    }

    /// <summary>
    /// Pairs a name with a list of ids and a list of unit strings.
    /// </summary>
    public class EMSetupNameValue
    {
        public string Name { get; set; }        
        public List<int> ListID { get; set; }
        public List<String> UnitType { get; set; }
        /// <summary>
        /// Stores the list references passed in, so later changes a caller makes to those lists are
        /// visible through this object.
        /// </summary>
        public EMSetupNameValue(string name, List<int> listID, List<String> unitType)
        {
            this.Name = name;
            this.ListID = listID;
            this.UnitType = unitType;            
        }
    }

    /// <summary>
    /// A user account on a device, keyed by DeviceID; Level and Lifetime are free-form strings that
    /// default to empty.
    /// </summary>
    public class DeviceAccount
    {
        public int DeviceID { get; set; }
        public string UserName { get; set; }
        public string Level { get; set; }
        public string Lifetime { get; set; }

        public DeviceAccount(int deviceID, string userName, string level="", string lifetime="")
        {
            this.DeviceID = deviceID;
            this.UserName = userName;
            this.Level = level;
            this.Lifetime = lifetime;
        }
    }


}
