/*
 * Holds one MLSD directory entry and renders it as a single fact line ending in CRLF, with the
 * modify time always written as yyyyMMddHHmmss under the invariant culture.
 */
using System;
namespace DraneFen.Protocol.FTP
{
    public class CQFtpMLSDCommandData
    {
        public string Type
        {
            get;
            set;
        }
        public Int64 Size
        {
            get;
            set;
        }
        public string FileName
        {
            get;
            set;

        }
        public DateTime Modify
        {
            get;
            set;

        }
        public override string ToString()
        {
            string _out = "";
            // Only the exact, case-sensitive value "dir" leaves out the size fact; any other type,
            // including null or "Dir", is written with size=, e.g.
            // "type=dir;modify=20240101120000; docs".
            if (Type == "dir")
            {
                _out = string.Format("type={0};modify={1}; {2}\r\n", Type, Modify.ToString("yyyyMMddHHmmss", System.Globalization.DateTimeFormatInfo.InvariantInfo), FileName);
            }
            else
            {
                // Facts are separated by ';' and the name follows a single space, e.g.
                // "type=file;modify=20240101120000;size=42; a.txt".
                _out = string.Format("type={0};modify={1};size={2}; {3}\r\n", Type, Modify.ToString("yyyyMMddHHmmss", System.Globalization.DateTimeFormatInfo.InvariantInfo), Size, FileName);

            }

            return _out;
        }
    }
}
