/*
 * Holds one device reading (EMStatus), per-metric bounds (EMThreshold) and a grouped threshold
 * setup (EMSetupNameValue), each assigned directly from constructor arguments. BlockEMDevice
 * displays EMStatus fields. It matches each EMThreshold by Name to the reading of the same metric
 * to pick a state colour.
 */
using System.Collections.Generic;

namespace HealthCheck
{
    public class EMStatus
    {
        public int ID { get; set; }
        public int DeviceID { get; set; }
        public string DeviceName { get; set; }
        public string IP { get; set; }
        public int Port { get; set; }
        public string DeviceStatus { get; set; }
        public int EMGroupID { get; set; }
        public int AreaID { get; set; }
        public string AreaName { get; set; }
        public int FloorID { get; set; }
        public string FloorName { get; set; }
        /// <summary>
        /// Readings are kept as strings, and BlockEMDevice parses them with Convert.ToSingle. Text
        /// that is not a number in the current culture makes that update throw, while null reads as
        /// 0.
        /// </summary>
        public string Temperature { get; set; }
        public string Humidity { get; set; }
        public string PM2_5 { get; set; }
        public string CO { get; set; }
        public string CO2 { get; set; }
        public string Reserved { get; set; }

        /// <summary>
        /// Reserved may be omitted, and then it holds an empty string.
        /// </summary>
        public EMStatus(int id, int deviceID, string deviceName, string ip, int port, string deviceStatus, int emGroupID, int areaID, string areaName, int floorID, string floorName
            , string temperature, string humidity, string pm2_5, string co, string co2, string reserved = "")
        {
            ID = id;
            DeviceID = deviceID;
            DeviceName = deviceName;
            IP = ip;
            Port = port;
            DeviceStatus = deviceStatus;
            EMGroupID = emGroupID;
            AreaID = areaID;
            AreaName = areaName;
            FloorID = floorID;
            FloorName = floorName;
            Temperature = temperature;
            Humidity = humidity;
            PM2_5 = pm2_5;
            CO = co;
            CO2 = co2;
            Reserved = reserved;
        }
    }

    public class EMSetupNameValue
    {
        public string Name { get; set; }
        /// <summary>
        /// These four lists are parallel, and nothing here checks that their lengths match.
        /// </summary>
        public List<int> ListID { get; set; }
        public List<string> UnitType { get; set; }
        public List<float> ThresholdModerate { get; set; }
        public List<float> ThresholdHigh { get; set; }

        public EMSetupNameValue(string name, List<int> listID, List<string> unitType, List<float> thresholdModerate, List<float> thresholdHigh)
        {
            Name = name;
            ListID = listID;
            UnitType = unitType;
            ThresholdModerate = thresholdModerate;
            ThresholdHigh = thresholdHigh;
        }
    }

    public class EMThreshold
    {
        public int ID { get; set; }
        /// <summary>
        /// BlockEMDevice uses an entry only if this is exactly "Temperature", "Humidity", "PM2.5",
        /// "CO" or "CO2", case included; it ignores other names.
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Inclusive lower bound of the Moderate band. High is the inclusive lower bound of the
        /// High band, and values below Moderate count as Normal.
        /// </summary>
        public float Moderate { get; set; }
        public float High { get; set; }

        public EMThreshold(int id, string name, float moderate, float high)
        {
            ID = id;
            Name = name;
            Moderate = moderate;
            High = high;
        }
    }
}
