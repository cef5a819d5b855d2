/*
 * Holds a column's number, name and type, filled through the constructor or through the property
 * setters.
 */
using System;

namespace QSQLite.Define
{
    public class CQTableInfo
    {
        public int cid { get; set; }
        public string Name { get; set; }
        public string Type { get; set; }
        public CQTableInfo()
        {
        }
        public CQTableInfo(int cid, string name, string type)
        {
            this.cid = cid;
            this.Name = name;
            this.Type = type;
        }
    }
}
