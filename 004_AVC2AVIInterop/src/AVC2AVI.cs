/*
 * Converts a list of AVC inputs into an AVI by writing a job description as XML and running an
 * external converter executable found in the application folder, then reading progress from its
 * standard output. The two Transfome methods differ only in the executable started and the default
 * job file name. Each ensures at least one OSD entry exists, serializes the job, creates the
 * target directories and waits up to the timeout. Output lines carrying "progress=value;" update
 * Progress and raise OnProgress and OnProgress1. CQAVITestODS and OSDData define the XML shape of
 * the job file.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace AVC2AVI_Interop
{
    /// <summary>
    /// Holds the last progress value and the increment baseline, so one instance should run one
    /// conversion at a time.
    /// </summary>
    public class AVC2AVI
    {
        /// <summary>
        /// Native callback type marshaled as cdecl; a delegate passed to native code must stay
        /// referenced while it may still be called.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void Filter(int state, int percent);

        /// <summary>
        /// Native entry point; both path strings are marshaled as UTF-16, and server and client
        /// pass as raw pointers.
        /// </summary>
        [DllImport("AVC2AVI.dll", CharSet = CharSet.Unicode)]
        public static extern int TransformFile(string input, string output, Filter ff, IntPtr server, IntPtr client);

        /// <summary>
        /// The handler ignores the bool returned by subscribers.
        /// </summary>
        public delegate bool ProgressDelegate(double data);
        public event ProgressDelegate OnProgress;

        /// <summary>
        /// Receives the current value and its increase since the previous OnProgress1 report; for
        /// example, reports of 10 then 25 give increments 10 then 15.
        /// </summary>
        public delegate bool ProgressDelegate1(double progress,double inc);
        public event ProgressDelegate1 OnProgress1;
        
        /// <summary>
        /// Written from the output-reading thread while the converter runs.
        /// </summary>
        public double Progress { get; set; }
        
        /// <summary>
        /// Returns true when AVITest.exe exits within the timeout and false when it is killed for
        /// running over; any other failure is rethrown to the caller.
        /// </summary>
        public bool TransfomeAVI_NoOSD(CQAVITestODS data, string name, TimeSpan timeout)
        {
            Process proc = new Process();
            bool result = true;
            Exception exception = null;

            if (string.IsNullOrEmpty(name))
            {
                // A relative name resolves against the current working directory, while the
                // executable is looked up under ApplicationBase.
                name = "BackupTr.txt";

            }

            try
            {
                // The placeholder OSD, with empty text at position 0, is added to the caller's
                // object and stays there after the call.
                if (data.OSDs.Count == 0)
                {
                    data.OSDs.Add(new OSDData() { OSD="", OSDType=OSDData.OSDTypes.OSD, Pos = 0 });
                }
                // FileMode.Create overwrites an existing job file; the using block closes it
                // before the converter opens it.
                XmlSerializer serializer = new XmlSerializer(typeof(CQAVITestODS));

                using (FileStream sw = new FileStream(name, FileMode.Create))
                {
                    serializer.Serialize(sw, data);
                }


                if (!string.IsNullOrEmpty(data.TempAVI))
                {
                    FileInfo tmpFile = new FileInfo(data.TempAVI);
                    // DirectoryInfo.Create also makes any missing parent directories.
                    if (!tmpFile.Directory.Exists)
                    {
                        tmpFile.Directory.Create();

                    }
                }

                if (!string.IsNullOrEmpty(data.OutputAVI))
                {
                    FileInfo tmpFile2 = new FileInfo(data.OutputAVI);
                    if (!tmpFile2.Directory.Exists)
                    {
                        tmpFile2.Directory.Create();

                    }
                }
                {

                    // The path is built by plain concatenation, so ApplicationBase must end with a
                    // directory separator.
                    ProcessStartInfo info = new ProcessStartInfo(AppDomain.CurrentDomain.SetupInformation.ApplicationBase + "AVITest.exe");
                    info.CreateNoWindow = true;
                    // Redirecting output requires UseShellExecute to be false.
                    info.RedirectStandardOutput = true;

                    info.UseShellExecute = false;
                    // Quoting keeps a job path containing spaces as a single argument.
                    info.Arguments = "\"" + name + "\"";
                    proc.OutputDataReceived += new DataReceivedEventHandler(avitest_process_OutputDataReceived);
                    proc.StartInfo = info;

                    proc.Start();
                    // Must follow Start; asynchronous reading cannot begin before the process
                    // exists.
                    proc.BeginOutputReadLine();
                    // The timeout is cast to whole milliseconds, so two minutes waits 120000 ms.
                    if (!proc.WaitForExit((int)timeout.TotalMilliseconds))
                    {
                        // A timed-out converter is killed and the conversion reported as failed.
                        proc.Kill();
                        result = false;

                    }
                    else
                    {
                        // The converter has ended: its last output lines are read before returning.
                        proc.WaitForExit();
                    }
                }

            }
            catch (Exception e)
            {
                exception = e;
                result = false;

            }
            finally
            {
                // Runs on every path, including after a kill or an exception.
                proc.Close();
                proc.Dispose();

                proc = null;

            }

            // The exception is rethrown only after the process handle is released; a caught
            // failure surfaces as an exception, a timed-out converter as false.
            if (exception != null)
            {
                throw exception;
            }

            return result;
        }

        /// <summary>
        /// Same sequence as TransfomeAVI_NoOSD, but starts AVITest_OSD.exe and defaults to
        /// BackupTrOSD.txt.
        /// </summary>
        public bool TransfomeAVI_OSD(CQAVITestODS data, string name, TimeSpan timeout)
        {
            Process proc = new Process();
            bool result = true;
            Exception exception = null;

            if (string.IsNullOrEmpty(name))
            {
                name = "BackupTrOSD.txt";

            }

            try
            {


                if (data.OSDs.Count == 0)
                {
                    data.OSDs.Add(new OSDData() { OSD="", OSDType=OSDData.OSDTypes.OSD, Pos = 0 });
                }
               
               
                XmlSerializer serializer = new XmlSerializer(typeof(CQAVITestODS));

                using (FileStream sw = new FileStream(name, FileMode.Create))
                {
                    serializer.Serialize(sw, data);
                }

               

                if (!string.IsNullOrEmpty(data.TempAVI))
                {
                    FileInfo tmpFile = new FileInfo(data.TempAVI);
                    if (!tmpFile.Directory.Exists)
                    {
                        tmpFile.Directory.Create();

                    }
                }

                if (!string.IsNullOrEmpty(data.OutputAVI))
                {
                    FileInfo tmpFile2 = new FileInfo(data.OutputAVI);
                    if (!tmpFile2.Directory.Exists)
                    {
                        tmpFile2.Directory.Create();

                    }
                }

                {

                    // Resolved against ApplicationBase like AVITest.exe.
                    ProcessStartInfo info = new ProcessStartInfo(AppDomain.CurrentDomain.SetupInformation.ApplicationBase + "AVITest_OSD.exe");
                    info.CreateNoWindow = true;
                    info.RedirectStandardOutput = true;
                  

                    info.UseShellExecute = false;
                    info.Arguments = "\"" + name + "\"";
                    proc.OutputDataReceived += new DataReceivedEventHandler(avitest_process_OutputDataReceived);
                    proc.StartInfo = info;

                    proc.Start();
                    proc.BeginOutputReadLine();
                    // A timed-out converter is killed and the conversion reported as false.
                    if (!proc.WaitForExit((int)timeout.TotalMilliseconds))
                    {
                        proc.Kill();
                        result = false;

                    }
                    else
                    {
                        // The converter has ended: its last output lines are read before returning.
                        proc.WaitForExit();
                    }
                }

            }
            catch (Exception e)
            {
                exception = e;
                result = false;

            }
            finally
            {
                proc.Close();
                proc.Dispose();

                proc = null;

            }

            // A caught failure surfaces as an exception only after the process handle is released.
            if (exception != null)
            {
                throw exception;
            }

            return result;
        }

        /// <summary>
        /// Baseline for OnProgress1 increments; it is updated only when OnProgress1 has subscribers
        /// and is never reset, so it carries over into later conversions.
        /// </summary>
        double m_OldPorgress = 0;

        /// <summary>
        /// Runs on a thread-pool thread, so the progress events are raised off the caller's thread.
        /// </summary>
        void avitest_process_OutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            // A null Data marks the end of the output stream; empty lines are skipped as well.
            if (!string.IsNullOrEmpty(e.Data))
            {
                Trace.WriteLine(e.Data);
                string feed = "progress=";
                // The marker may appear anywhere in the line, and only its first occurrence is
                // read.
                int index = e.Data.IndexOf(feed);
                if (index >= 0)
                {
                    index += feed.Length;
                    // Expects lines shaped like "progress=42.5;"; without the ";" the value runs
                    // to the end of the line.
                    int end = e.Data.IndexOf(";", index);
                    if (end < 0) end = e.Data.Length;
                    string value=e.Data.Substring(index, end - index);
                    double dataValue;
                    // Parsing uses the current culture; a value that fails to parse is ignored
                    // without raising any event. For "progress=42.5;" the parsed text is "42.5".
                    if (double.TryParse(value, out dataValue))
                    {
                        Progress = dataValue;
                        if (OnProgress != null)
                        {
                            OnProgress(Progress);

                        }
                        if (OnProgress1 != null)
                        {
                            // The increment is taken before the baseline moves, so going from 30
                            // to 42.5 reports 12.5.
                            OnProgress1(Progress,Progress-m_OldPorgress);
                            m_OldPorgress = dataValue;
                        }
                    }

                }
            }

        }


        
    }



    /// <summary>
    /// Serialized as an AVITestODS root element, with Col, Row, OutputAVI and TempAVI as attributes
    /// and OSD and AVC items nested under OSDs and AVCs.
    /// </summary>
    [XmlRoot("AVITestODS")]
    public class CQAVITestODS
    {
        [XmlAttribute("Col")]
        public int Col { get; set; }
        [XmlAttribute("Row")]
        public int Row { get; set; }
        [XmlArray("OSDs")]
        [XmlArrayItem("OSD")]
        public List<OSDData> OSDs { get; set; }

        [XmlArray("AVCs")]
        [XmlArrayItem("AVC")]

        
        public List<string> AVCs { get; set; }
        
        [XmlAttribute("OutputAVI")]
        public string OutputAVI { get; set; }
        [XmlAttribute("TempAVI")]
        public string TempAVI { get; set; }

        public CQAVITestODS()
        {
            // Both lists start empty rather than null, so Count checks and Add calls work on a
            // fresh object.
            AVCs = new List<string>();
            OSDs = new List<OSDData>();
            // A 3 by 3 default, replaced during deserialization when Col and Row attributes are
            // present.
            this.Col = this.Row = 3;
        }
    }

    public class OSDData
    {
        public enum OSDTypes
        {
            OSD,
            AutoTime
        }
   
     
        /// <summary>
        /// Kept out of the XML; OSDType_XML carries its value instead.
        /// </summary>
        [XmlIgnore]
        public OSDTypes OSDType { get; set; }
        /// <summary>
        /// The enum is written as an integer: OSD is 0 and AutoTime is 1.
        /// </summary>
        [XmlAttribute("OSDType")]
        public int OSDType_XML
        {
            set
            {
                // The cast does not validate, so an out-of-range integer is kept as an undefined
                // enum value.
                this.OSDType = (OSDTypes)value;
            }
            get
            {
                return (int)OSDType;
            }
        }

        [XmlAttribute("Pos")]
        public int Pos { get; set; }

        [XmlAttribute("OSD")]
        public string OSD { get; set; }

    }
}
