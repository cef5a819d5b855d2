/*
 * Runs a console host for a proxy manager, with Trace output compiled in by the TRACE define. At
 * startup it reads the third space-separated token of the first argument as base64 XML. If that
 * decodes to an Open command with NVR parameters, it subscribes to the manager's out messages and
 * opens the source. It then reads base64 XML commands from standard input one line at a time and
 * dispatches AddClient, Open and RemoveClient to the manager. It stops the manager on a blank
 * line, end of input, or X/EXIT. Manager messages go back out on standard output as base64-encoded
 * XML lines.
 */
#define TRACE
using System;
using System.Linq;
using System.Text;
using System.Net.Sockets;
using QRTSPProxyComponent;
using System.Diagnostics;
using DraneFen.Protocol.RTSP;
using System.IO;
using System.Net;
using System.Xml.Serialization;
using System.Xml;
using QRTSPProxyComponent.Command;
using DraneFen;



namespace QRTSPProxySession_sd_Lanviza
{
    class Program
    {


        /// <summary>
        /// Shared by the startup code, the command loop and, through its event, mm_OnOutMessage.
        /// </summary>
        private static CQRTSPManager_Proxy1 m_ProxyManager;
        /// <summary>
        /// Created in Main before the event is subscribed, so mm_OnOutMessage can rely on it.
        /// </summary>
        private static XmlSerializer m_Xml_OutMessgae;

        static void Main(string[] args)
        {
            // WebRequest objects created without an explicit proxy connect directly instead of
            // through a system-configured proxy.
            WebRequest.DefaultWebProxy = null;
            // The handler only logs; it does not keep the process from terminating.
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);

            m_ProxyManager = new CQRTSPManager_Proxy1();
            m_Xml_OutMessgae = new XmlSerializer(typeof(CQRTSPManager_Proxy_Messgae));
            Trace.WriteLine("eagle live 1");
            // One serializer is reused for the startup argument and for every command line read
            // later.
            XmlSerializer ser = new XmlSerializer(typeof(CQRTSPProxyCommand));

            try
            {

                string xml = "";
                Trace.WriteLine("eagle live 2");

                if (args.Length > 0)
                {
                    Trace.WriteLine(args[0]);

                    // For an argument such as "cmd mode DATA", xmls[2] is "DATA"; with fewer than
                    // three tokens the index throws and the catch below skips the startup open.
                    string[] xmls = args[0].Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries);
                    xml = Encoding.UTF8.GetString(Convert.FromBase64String(xmls[2]));
                    Trace.WriteLine(xml);

                }
                Trace.WriteLine("eagle live 3");
                // With no arguments, xml stays empty and Deserialize throws, so control goes to
                // the catch and the loop starts with the manager unopened.
                CQRTSPProxyCommand cmdd = (CQRTSPProxyCommand)ser.Deserialize(new MemoryStream(Encoding.UTF8.GetBytes(xml)));
                Trace.WriteLine(cmdd);
                if (cmdd.CommandType == CQRTSPProxyCommand.CommmandTypes.Open)
                {
                    if (cmdd.Param_NVR != null)
                    {
                        // The out-message handler is attached only here, so it is absent if the
                        // startup command fails or is not an Open.
                        m_ProxyManager.OnOutMessage += new CQRTSPManager_Proxy1.OutMessageDelegate(mm_OnOutMessage);

                        m_ProxyManager.Param = cmdd.Param_NVR;
                        m_ProxyManager.OpenSource();
                    }
                }






                Trace.WriteLine("eagle live 4");
            }

            catch (Exception ex)
            {
                Trace.WriteLine("eagle live 5");
                Trace.WriteLine(ex.Message);
                Trace.WriteLine(ex.StackTrace);
            }

            Trace.WriteLine("eagle live 6");
            // ReadLine returns null at end of input, and IsNullOrEmpty treats that like a blank
            // line, ending the loop.
            while (true)
            {
                string input = Console.ReadLine();
                if (string.IsNullOrEmpty(input))
                {
                    Trace.WriteLine("eagle live 7");
                    break;
                }

                // Upper-casing makes "x", "exit" and "Exit" all end the loop.
                string t = input.ToUpperInvariant();
                if ((t == "X") || (t == "EXIT"))
                {
                    break;
                }


                #region ### Add target ###
                Socket sock = null;
                try
                {
                    string xml = Encoding.UTF8.GetString(Convert.FromBase64String(input));
                    Trace.WriteLine(xml);
                    using (MemoryStream xmlSR = new
                MemoryStream(Encoding.UTF8.GetBytes(xml)))
                    {
                        CQRTSPProxyCommand cmd = (CQRTSPProxyCommand)ser.Deserialize(xmlSR);

                        if (cmd.CommandType == CQRTSPProxyCommand.CommmandTypes.AddClient)
                        {

                            // Rebuilds a socket from the SocketInformation carried in the command,
                            // the form produced by Socket.DuplicateAndClose in another process.
                            sock = new Socket(cmd.ChildData.SocketInfo);

                            // The command's data buffer is passed with its full length; only when
                            // CheckHttpTarget returns false is the socket wrapped in a session and
                            // added as a target.
                            if (m_ProxyManager.CheckHttpTarget(sock, cmd.ChildData.Data, cmd.ChildData.Data.Length) == false)
                            {
                                CQRTSPSession_Proxy target = new CQRTSPSession_Proxy(sock);

                                m_ProxyManager.AddTarget(target, cmd.ChildData.Data, cmd.ChildData.Data.Length);
                            }

                        }
                        else if (cmd.CommandType == CQRTSPProxyCommand.CommmandTypes.Open)
                        {
                            m_ProxyManager.OpenSource();

                        }
                        else if (cmd.CommandType == CQRTSPProxyCommand.CommmandTypes.RemoveClient)
                        {
                            m_ProxyManager.RemoveTarget(cmd.RemoveClientData);


                        }

                    }
                   



                }
                catch (Exception ex)
                {
                    // A bad line is only logged, and the loop goes on to read the next one.
                    Trace.WriteLine(ex.Message);
                    Trace.WriteLine(ex.StackTrace);

                   


                }


                #endregion

            }

            // Reached only through one of the loop's exit conditions.
            m_ProxyManager.Stop();
            Trace.WriteLine("Exit....QQQQQQQQQQQQQQQQQQQQQq");
        }

        private static void acceptargs_Completed(object sender, SocketAsyncEventArgs e)
        {
        }


        static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // ExceptionObject need not be an Exception; in that case nothing is logged.
            Exception ex = e.ExceptionObject as Exception;
            if (ex != null)
            {
                Trace.WriteLine("CurrentDomain_UnhandledException " + ex.Message);
                Trace.WriteLine(ex.StackTrace);
            }
        }

        /// <summary>
        /// Static flag, so the timestamp below is written once per process.
        /// </summary>
        static bool m_FirstFrame = true;

        #region
        /// <summary>
        /// Logs the time of the first frame, empties the video stream, and logs the size of
        /// non-empty audio before emptying it too.
        /// </summary>
        static void client_OnGetRTPFrame(CQRTSPClient sender, MemoryStream video, bool key, MemoryStream audio)
        {
            if (m_FirstFrame == true)
            {
                m_FirstFrame = false;
                Trace.WriteLine(DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss.fff", System.Globalization.DateTimeFormatInfo.InvariantInfo));
            }

            if (video != null)
            {
                video.SetLength(0);

            }




            if (audio != null && audio.Length > 0)
            {
                string msg = string.Format("audio size:{0}", audio.Length);
                Trace.WriteLine(msg);

                audio.SetLength(0);

            }

        }

        static void client_OnOutMessgae(CQRTSPClinetMessgae msg)
        {
            // Writes the message's ToString text to standard output.
            Console.WriteLine(msg);


        }
        #endregion




        static void mm_OnOutMessage(CQRTSPManager_Proxy_Messgae data)
        {

            // The message is serialized into memory first, so it can be base64-encoded as a whole.
            using (MemoryStream xmlSR = new
            MemoryStream())
            {


                using (XmlWriter wt = XmlWriter.Create(xmlSR))
                {
                    m_Xml_OutMessgae.Serialize(wt, data);
                    Trace.WriteLine(data.SourceMessage);
                    // Base64 keeps the XML, which may contain line breaks, on a single output
                    // line.
                    Console.WriteLine(Convert.ToBase64String(xmlSR.ToArray()));
                   
                }



            }



        }





    }









}
