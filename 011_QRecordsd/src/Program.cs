using System;
using System.Linq;
using System.Text;
using QRecordComponent;

using System.Xml;
using System.Xml.Serialization;
using System.IO;
using System.Diagnostics;

namespace QRecord_sd
{
    class Program
    {
        private static CQRecordParam qargs = null;
        private static CQRecordCommand recordcommand = null;

        private static System.Xml.Serialization.XmlSerializer xml_recordcommand = null;
        private static System.Xml.Serialization.XmlSerializer xml_recordparam = null;
        static CQRecord m_Record;
        static System.Xml.Serialization.XmlSerializer m_Xml_OutMessgae = null;

        static void Main(string[] args)
        {
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);

            xml_recordcommand = new System.Xml.Serialization.XmlSerializer(typeof(CQRecordCommand));
            xml_recordparam = new System.Xml.Serialization.XmlSerializer(typeof(CQRecordParam));
            m_Xml_OutMessgae = new System.Xml.Serialization.XmlSerializer(typeof(CQMessgae));

            m_Record = new CQRecord();
            m_Record.OnOutMessage += new CQRecord.OutMessageDelegate(m_Record_OnOutMessage);

            #region еепие│╪╠х
            try
            {
                string arg = "";
                if (args.Length > 0)
                {
                    // The first argument is split on spaces and only its second token is decoded,
                    // as Base64 of UTF-8 XML for CQRecordParam. A missing token or bad data throws
                    // into the catch below, so Start is skipped but the command loop still runs.
                    string[] key = args[0].Split(new []{" "},StringSplitOptions.RemoveEmptyEntries);
                    arg = System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(key[1]));
                }

                // With no arguments, arg stays empty and deserializing it throws, which lands in
                // the same catch.
                qargs = (CQRecordParam)xml_recordparam.Deserialize(new MemoryStream(Encoding.UTF8.GetBytes(arg)));

                m_Record.Start(qargs);
            }
            catch (Exception ex)
            {
                Trace.WriteLine("QRecord_sd Err0");
                Trace.WriteLine(ex.Message);
                Trace.WriteLine(ex.StackTrace);
            }

            try
            {
                while (true)
                {
                    string key = Console.ReadLine();
                    // Null from end of input, or an empty line, ends the loop and leads to Stop.
                    if (string.IsNullOrEmpty(key))
                    {
                        break;
                    }
                    // The original casing is kept because Base64 is case-sensitive; only the
                    // keyword checks use the upper-cased copy.
                    string rawKey = key;
                    key = key.ToUpper();

                    Trace.WriteLine("recv_args:" + key);
                    if (key == "X" || key == "EXIT")
                    {
                        break;
                    }

                    // SE and SM switch between event and continuous recording without any encoded
                    // payload.
                    if (key == "SE")
                    {
                        CQRecordCommand c = new CQRecordCommand();
                        c.IsEnableEventRecord = true;
                        m_Record.RecordChange(c);
                        continue;
                    }
                    else if (key == "SM")
                    {
                        CQRecordCommand c = new CQRecordCommand();
                        c.IsEnableEventRecord = false;
                        m_Record.RecordChange(c);
                        continue;
                    }

                    // Any other line must be Base64 of UTF-8 XML for CQRecordCommand. A malformed
                    // line throws out of the whole loop, so one bad command ends the session.
                    string keys = System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(rawKey));
                    recordcommand = (CQRecordCommand)xml_recordcommand.Deserialize(new MemoryStream(Encoding.UTF8.GetBytes(keys)));
                    m_Record.RecordChange(recordcommand);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("QRecord_sd Err1");
                Trace.WriteLine(ex.Message);
                Trace.WriteLine(ex.StackTrace);

            }
            // Stop runs whether the loop ended normally or by exception, and even if Start failed.
            m_Record.Stop();
            #endregion
        }

        /// <summary>
        /// Each recorder message goes out as a single Base64 line on standard output, so a reader
        /// can split messages by line.
        /// </summary>
        static void m_Record_OnOutMessage(CQMessgae msg)
        {
            using (MemoryStream _Stream = new MemoryStream())
            {
                using (XmlWriter writer = XmlWriter.Create(_Stream))
                {
                    m_Xml_OutMessgae.Serialize(writer, msg);

                    Console.WriteLine(Convert.ToBase64String(_Stream.ToArray()));

                    writer.Close();
                }
            }
        }

        static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            Exception ex = e.ExceptionObject as Exception;

            if (ex != null)
            {
                Trace.WriteLine("QRecord_sd UnhandledException");
                Trace.WriteLine(ex.Message);
                Trace.WriteLine(ex.StackTrace);
            }
        }
    }
}
