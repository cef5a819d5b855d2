/*
 * Holds one FTP LIST entry as plain settable properties: a type, an integer size, a name and a
 * time; nothing in this class fills or checks them.
 */
using System;
namespace DraneFen.Protocol.FTP
{
    public class CQFTPListCommandData
    {
        public string Type
        {
            get;
            set;
        }
        public int FileSize
        {
            get;
            set;
        }
        public string FileName
        {
            get;
            set;

        }
        public DateTime Time
        {
            get;
            set;
        }

        public override string ToString()
        {

            return "";
        }
    }
}
