/*
 * Debug tracing helper that formats one line and writes it with Debug.WriteLine. The line holds a
 * timestamp, two thread identifiers, a title and a method name, followed by the caller's values
 * joined by commas. Every line also gets "ProcessName_Pid : id" entries, found by scanning all
 * processes for a thread whose id equals the current thread's managed id or hash code. If nothing
 * matches, a "Pid : null" entry is added instead. The dictionary overloads turn their pairs into
 * "key : value" strings and pass them on to the params overload. QEZ_Write does the same with a
 * fixed title.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Collections.Generic;
using System.Linq;

namespace VMS
{
    internal class TimeLog
    {
        private static string QEZ_Connect_EXE = "QEZ_Connect.exe";
        private static string QEZ_Connect_Str = "QEZ_Connect_MAX";


        /// <summary>
        /// Every call walks through each thread of every running process, so its cost grows with
        /// system load. Dictionary.Add throws ArgumentException if two matching threads belong to
        /// processes with the same name.
        /// </summary>
        private static Dictionary<string, string> AutoMessage()
        {
            bool bCheckMSG = false;
            Dictionary<string, string> dicMessage = new Dictionary<string, string>();
            foreach (Process p in Process.GetProcesses())
            {
                foreach (ProcessThread pt in p.Threads)
                {
                    if (Thread.CurrentThread.ManagedThreadId == pt.Id || Thread.CurrentThread.GetHashCode() == pt.Id)
                    {
                        dicMessage.Add(string.Format("{0}_Pid", p.ProcessName), p.Id.ToString());
                        bCheckMSG = true;
                    }
                }
            }
            if (bCheckMSG == false)
            {
                dicMessage.Add(string.Format("Pid"), "null");
            }
            return dicMessage;
        }

        /// <summary>
        /// Turns each pair into "key : value", or into the value alone when the key is null or
        /// empty. For example, {"Pid": "null"} becomes "Pid : null".
        /// </summary>
        private static object[] DictionarToObjectArr(Dictionary<string, string> param)
        {
            object[] objArrstr = new object[param.Count];
            int _index = 0;
            foreach (KeyValuePair<string, string> kvp in param)
            {
                string _temp = "";
                if (!string.IsNullOrEmpty(kvp.Key) )
                {
                    _temp = string.Format("{0} : {1}", kvp.Key, kvp.Value);
                }
                else
                {
                    _temp = string.Format("{0}", kvp.Value);
                }
                objArrstr[_index++] = _temp;
            }
            return objArrstr; 
        }

        public static void WriteLine(string title, string method ,params object[] param)
        {
            // The process entries are placed after the caller's own values. Since AutoMessage
            // always returns at least one entry, param is never empty from here on.
            param = param.Concat<object>(DictionarToObjectArr(AutoMessage())).ToArray<object>();

            string _PreMSGFormat = "[{0}-{1}-{2}]-{3}=>";
            // The result has the shape "[<now>-ThreadID : <OS thread id>;<managed hash
            // code>-<title>]-<method>=>".
            string _PreMSG = string.Format(_PreMSGFormat, 
                                            DateTime.Now.ToString(), 
                                            string.Format("ThreadID : {0};{1}",AppDomain.GetCurrentThreadId(),Thread.CurrentThread.GetHashCode()) , 
                                            title, 
                                            method);

            _PreMSGFormat = "";
            int _index = 0;
            int max = param.Count();

            // Builds one placeholder per value, so three values give "{0},{1},{2}". Because values
            // are passed as arguments rather than joined into the format string, braces inside a
            // value are not read as format items.
            for (int i = 0; i < max; ++i)
            {
                if (i > 0)
                {
                    _PreMSGFormat += ",";
                }

                _PreMSGFormat += "{" + _index++ + "}";
            }

            _PreMSG += string.Format(_PreMSGFormat, param);

            Debug.WriteLine(_PreMSG);
        }

        /// <summary>
        /// Formats the pairs the same way DictionarToObjectArr does, then hands them to the params
        /// overload, which adds the process entries.
        /// </summary>
        public static void WriteLine(string title, string method, Dictionary<string,string> param)
        {
            object[] objArrstr = new object[param.Count];
            int _index = 0;
            foreach (KeyValuePair<string, string> kvp in param)
            {
                string _temp = "";
                if (!string.IsNullOrEmpty(kvp.Key))
                {
                    _temp = string.Format("{0} : {1}", kvp.Key, kvp.Value);
                }
                else
                {
                    _temp = string.Format("{0}", kvp.Value);
                }
                objArrstr[_index++] = _temp;
            }
            WriteLine(title, method, objArrstr);
        }

        /// <summary>
        /// Fixes the title to QEZ_Connect_Str so that all of these traces share one prefix.
        /// </summary>
        public static void QEZ_Write(string method,params object[] param)
        {
            WriteLine(QEZ_Connect_Str, method, param);
        }

        public static void QEZ_Write(string method, Dictionary<string, string> param)
        {
            WriteLine(QEZ_Connect_Str, method, param);
        }

    }
}
