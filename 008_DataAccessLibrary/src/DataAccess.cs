/*
 * Wraps one of two database backends behind a single set of calls, choosing SQLite or MySQL once
 * at construction and then forwarding every query, insert and update to the chosen object. Only
 * one of the two backend fields is created, and IsLite records which. Every method tests IsLite
 * before delegating, so the other field stays null for the life of the instance. Methods taking an
 * IP and port reach the MySQL backend's remote variants, while on SQLite they run the same
 * statement against the local database without the address. Results pass straight back from the
 * backend.
 */
using System;
using System.Data;
using System.Collections.Generic;

namespace DataAccessLibrary
{
    public class DataAccess
    {
        /// <summary>
        /// Set once in the constructor; true sends every later call to LiteDataAccess, false to
        /// MyDataAccess.
        /// </summary>
        private bool IsLite;
        private SQLite_DataAccess LiteDataAccess;
        private MySQL_DataAccess MyDataAccess;
        /// <summary>
        /// Keeps this default when SQLite is chosen; the MySQL branch replaces it with the host
        /// held by the MySQL backend.
        /// </summary>
        public string StrDBIP = "127.0.0.1"; 
        public DataAccess(string dbClass, string dbPath)
        {
            IsLite = true;
            // Case-sensitive substring test: a dbClass such as "MySQL_DataAccess" picks MySQL,
            // while "SQLite", "mysql" or any other text falls to SQLite; a null dbClass throws
            // here.
            if (dbClass.Contains("MySQL"))
            {
                IsLite = false;
            }
            if (IsLite)
            {
                // An empty dbPath uses the backend's default location; any other value, including
                // null, goes to the path-taking constructor.
                if (dbPath == "") LiteDataAccess = new SQLite_DataAccess();
                else LiteDataAccess = new SQLite_DataAccess(dbPath);
            }
            else
            {
                if (dbPath == "") MyDataAccess = new MySQL_DataAccess();
                else MyDataAccess = new MySQL_DataAccess(dbPath);
                // Copied right after the MySQL backend is built, so StrDBIP shows that backend's
                // host rather than the default.
                StrDBIP = MyDataAccess.strDBHost_;
            }
        }
        public int AddInfoData(string strSQL)
        {
            if (IsLite) return LiteDataAccess.AddInfoData(strSQL);
            else return MyDataAccess.AddInfoData(strSQL);
        }
        public int AddRemoteInfoData(string strSQL, string strIp, string strPort)
        {
            if (IsLite) return LiteDataAccess.AddRemoteInfoData(strSQL, strIp, strPort);
            else return MyDataAccess.AddRemoteInfoData(strSQL, strIp, strPort);
        }
        public bool AddBatchInfoData(List<string> listSQL)
        {
            if (IsLite) return LiteDataAccess.AddBatchInfoData(listSQL);
            else return MyDataAccess.AddBatchInfoData(listSQL);
        }        
        /// <summary>
        /// On SQLite the address is dropped and the list runs as one local transaction through
        /// AddBatchInfoData; only MySQL receives strIp and strPort.
        /// </summary>
        public bool AddRemoteBatchInfoData(List<string> listSQL, string strIp, string strPort)
        {
            if (IsLite) return LiteDataAccess.AddBatchInfoData(listSQL);
            else return MyDataAccess.AddRemoteBatchInfoData(listSQL, strIp, strPort);
        }        
        public int AddLogoInfoData(string strSQL, byte[] byteLogo, byte[] byteAdImage)
        {
            if (IsLite) return LiteDataAccess.AddLogoInfoData(strSQL, byteLogo, byteAdImage);
            else return MyDataAccess.AddLogoInfoData(strSQL, byteLogo, byteAdImage);
        }        
        public int AddRemoteLogoInfoData(string strSQL, byte[] byteLogo, byte[] byteAdImage ,string strIp, string strPort)
        {
            // SQLite has no remote form here, so the local blob insert runs with the same
            // statement and images.
            if (IsLite) return LiteDataAccess.AddLogoInfoData(strSQL, byteLogo, byteAdImage);
            else return MyDataAccess.AddRemoteLogoInfoData(strSQL, byteLogo, byteAdImage, strIp, strPort);
        }        
        public int AddMapInfoData(string strSQL, byte[] byteMap)
        {
            if (IsLite) return LiteDataAccess.AddMapInfoData(strSQL,byteMap);
            else return MyDataAccess.AddMapInfoData(strSQL,byteMap);
        }        
        public int AddRemoteMapInfoData(string strSQL, byte[] byteMap, string strIp, string strPort)
        {
            // As above, SQLite stores the map locally and ignores strIp and strPort.
            if (IsLite) return LiteDataAccess.AddMapInfoData(strSQL, byteMap);
            else return MyDataAccess.AddRemoteMapInfoData(strSQL, byteMap, strIp, strPort);
        }        
        public int AddOVImageInfoData(string strSQL, byte[] byteMap)
        {
            if (IsLite) return LiteDataAccess.AddOVImageInfoData(strSQL, byteMap);
            else return MyDataAccess.AddOVImageInfoData(strSQL, byteMap);
        }        
        public int AddRemoteOVImageInfoData(string strSQL, byte[] byteMap, string strIp, string strPort)
        {
            if (IsLite) return LiteDataAccess.AddOVImageInfoData(strSQL, byteMap);
            else return MyDataAccess.AddRemoteOVImageInfoData(strSQL, byteMap, strIp, strPort);
        }        
        public DataSet GetInfoData(string strSQL)
        {
            if (IsLite) return LiteDataAccess.GetInfoData(strSQL);
            else return MyDataAccess.GetInfoData(strSQL);
        }        
        /// <summary>
        /// Parameterised forms for new SQL: each "?" in strSQL takes the next of values, in order.
        /// </summary>
        public DataSet GetInfoData(string strSQL, params object[] values)
        {
            // Both backends get the same values array, so placeholder order in strSQL must match
            // the array order on either database.
            if (IsLite) return LiteDataAccess.GetInfoData(strSQL, values);
            else return MyDataAccess.GetInfoData(strSQL, values);
        }
        public bool UpdateInfoData(string strSQL, params object[] values)
        {
            if (IsLite) return LiteDataAccess.UpdateInfoData(strSQL, values);
            else return MyDataAccess.UpdateInfoData(strSQL, values);
        }
        public int AddInfoData(string strSQL, params object[] values)
        {
            if (IsLite) return LiteDataAccess.AddInfoData(strSQL, values);
            else return MyDataAccess.AddInfoData(strSQL, values);
        }
        public DataSet GetRemoteInfoData(string strSQL,string strIp,string strPort)
        {
            if (IsLite) return LiteDataAccess.GetRemoteInfoData(strSQL, strIp, strPort);
            else return MyDataAccess.GetRemoteInfoData(strSQL, strIp, strPort);
        }
        public bool UpdateInfoData(string strSQL)
        {
            if (IsLite) return LiteDataAccess.UpdateInfoData(strSQL);
            else return MyDataAccess.UpdateInfoData(strSQL);
        }        
        public bool UpdateRemoteInfoData(string strSQL, string strIp, string strPort)
        {
            if (IsLite) return LiteDataAccess.UpdateRemoteInfoData(strSQL, strIp, strPort);
            else return MyDataAccess.UpdateRemoteInfoData(strSQL, strIp, strPort);
        }        
        public bool UpdateBatchInfoData(List<string> listSQL)
        {
            if (IsLite) return LiteDataAccess.UpdateBatchInfoData(listSQL);
            else return MyDataAccess.UpdateBatchInfoData(listSQL);
        }        
        public bool UpdateRemoteBatchInfoData(List<string> listSQL, string strIp, string strPort)
        {
            // As with the other remote methods, SQLite applies the batch locally and ignores strIp
            // and strPort.
            if (IsLite) return LiteDataAccess.UpdateBatchInfoData(listSQL);
            else return MyDataAccess.UpdateRemoteBatchInfoData(listSQL, strIp, strPort);
        }        
    }
}
