/*
 * Runs a TCP server that takes text requests from clients, logs each complete request to
 * tsData.txt and answers JSON requests before closing the connection. StartListening loops on the
 * calling thread and posts one accept at a time; AcceptCallback registers the client and starts
 * ReadCallback, which keeps reading until the text holds "<EOF>" or a blank line. A request ending
 * in "<EOF>" is routed by its "Mode" through JsonDataString to PraseEvent or PraseAlprState, and
 * the reply goes out through Send and SendCallback. These two parsers push events and save ALPR
 * camera settings through DataControl, and open sockets are tracked in ListClientSocket under its
 * own lock.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace LorvoLio
{
    /// <summary>
    /// Each instance owns its own socket list and DataControl, so clients of one listener are not
    /// seen by another.
    /// </summary>
    public class AsynchronousSocketListener
    {
        /// <summary>
        /// Gates the accept loop: it is reset before each BeginAccept and set by AcceptCallback, so
        /// only one accept is pending at a time.
        /// </summary>
        public ManualResetEvent allDone = new ManualResetEvent(false);
        /// <summary>
        /// The loop checks this only after each accepted connection, so clearing it ends listening
        /// once the next client arrives.
        /// </summary>
        public bool IsListening = false;

        private Socket listener = null;
        /// <summary>
        /// Holds sockets that are open; entries are added on accept and removed when a reply is
        /// sent, the peer closes or a blank-line request ends.
        /// </summary>
        private List<Socket> ListClientSocket = null;
        private DataControl DC = null;
        /// <summary>
        /// Static, so every listener in the process writes to the one tsData.txt file in turn.
        /// </summary>
        private static readonly object tsDataLock = new object();

        public AsynchronousSocketListener() 
        {
            ListClientSocket = new List<Socket>();
            DC = new DataControl();
        }

        /// <summary>
        /// Blocks the calling thread until IsListening is false or Bind, Listen or BeginAccept
        /// throws; the exception is only logged.
        /// </summary>
        public void StartListening(string strIP, int iPort)
        {
            IsListening = true;
            // strIP only picks the address family and the log text; the bind below uses every
            // local address on iPort.
            IPAddress IPAdd = IPAddress.Parse(strIP);
            IPEndPoint localEndPoint = new IPEndPoint(IPAddress.Any, iPort);
            listener = new Socket(IPAdd.AddressFamily, SocketType.Stream, ProtocolType.Tcp);

            System.Diagnostics.Debug.WriteLine("[Server] start at " + strIP + " : " + iPort);

            try
            {
                listener.Bind(localEndPoint);
                // Allows up to 100 connections to wait in the queue before being accepted.
                listener.Listen(100);

                while (IsListening)
                {
                    // Set the event to nonsignaled state.
                    allDone.Reset();

                    System.Diagnostics.Debug.WriteLine("Waiting for a connection...");
                    // The accept runs on a pool thread; AcceptCallback receives the listening
                    // socket back through AsyncState.
                    listener.BeginAccept(new AsyncCallback(AcceptCallback), listener);

                    // Wait until a connection is made before continuing.
                    allDone.WaitOne();
                }
            }
            catch (Exception e)
            {
                System.Diagnostics.Debug.WriteLine(e.ToString());
            }
            // Console.Read waits for input after the loop ends or an error is logged.
            System.Diagnostics.Debug.WriteLine("\nPress ENTER to continue...");
            Console.Read();
        }

        /// <summary>
        /// Runs on a pool thread for each accepted client and releases the accept loop before
        /// anything else, so a slow or failing client does not hold up the next accept.
        /// </summary>
        public void AcceptCallback(IAsyncResult ar)
        {
            try
            {
                // Signal the main thread to continue.
                allDone.Set();

                // Get the socket that handles the client request.
                Socket listener = (Socket)ar.AsyncState;
                // EndAccept returns a new socket for this client; the listening socket stays open.
                Socket handler = listener.EndAccept(ar);

                // Create the state object.
                StateObject state = new StateObject();
                state.workSocket = handler;

                //檢查是否有舊的通話紀錄
                lock (ListClientSocket)
                {
                    // RemoteEndPoint holds both address and port, so a socket counts as a
                    // duplicate only for the same address and port pair.
                    Socket soOlderSocket = ListClientSocket.FirstOrDefault(x => x.RemoteEndPoint.Equals(state.workSocket.RemoteEndPoint));
                    if (soOlderSocket == null) ListClientSocket.Add(state.workSocket);
                }
                // Starts the first read into an 8192-byte buffer; ReadCallback carries on from
                // there with the same StateObject.
                handler.BeginReceive(state.buffer, 0, StateObject.BufferSize, 0, new AsyncCallback(ReadCallback), state);
            }
            catch (Exception e)
            {
                System.Diagnostics.Debug.WriteLine("[CMSDataServer] Exception: " + e.ToString());
            }
        }

        /// <summary>
        /// Collects a request across as many reads as needed, keeping all text in state.sb, and
        /// decides from the text so far whether the request is complete.
        /// </summary>
        public void ReadCallback(IAsyncResult ar)
        {
            // Retrieve the state object and the handler socket
            // from the asynchronous state object.
            string content = "";
            StateObject state = (StateObject)ar.AsyncState;
            Socket handler = state.workSocket;

            // Read data from the client socket. 

            SocketError errorCode;
            // This overload reports socket errors through errorCode rather than throwing, so a
            // failed read returns 0 bytes and closes the connection below.
            int bytesRead = handler.EndReceive(ar, out errorCode);

            // Zero bytes means the peer closed its side or the read failed.
            if (bytesRead > 0)
            {
                // There might be more data, so store the data received so far.
                state.sb.Append(Encoding.UTF8.GetString(state.buffer, 0, bytesRead));


                // Check for end-of-file tag. If it is not there, read 
                // more data.
                content = state.sb.ToString();
                // "<EOF>" is checked before the blank line, so text holding both takes this branch
                // and gets a reply.
                if (content.IndexOf("<EOF>") > -1)
                {
                    // All the data has been read from the 
                    // client. Display it on the console.

                    System.Diagnostics.Debug.WriteLine(string.Format("Read {0} bytes from socket. ", content.Length));
                    // The logged text still holds the "<EOF>" marker; it is removed only for
                    // parsing.
                    AppendTsData(content);

                    // Example: "{\"Mode\":\"SendEvent\",...}<EOF>" becomes the bare JSON object
                    // passed on for parsing.
                    content = content.Replace("<EOF>", "").Trim();

                    // The second argument is the text before the first ':' of the client's
                    // endpoint.
                    string strAckContent = JsonDataString(content, handler.RemoteEndPoint.ToString().Split(':')[0]);
                    System.Diagnostics.Debug.WriteLine("[CMSSocketServer] " + strAckContent);
                    // The end code is empty, so the reply carries no "<EOF>" marker; SendCallback
                    // closes the connection once it is sent.
                    Send(handler, strAckContent, "");
                }
                else if (content.IndexOf("\r\n\r\n") > -1)
                {
                    // All the data has been read from the 
                    // client. Display it on the console.

                    System.Diagnostics.Debug.WriteLine(string.Format("Read {0} bytes from socket. ", content.Length));
                    // A request ending in a blank line is only logged; the connection is closed
                    // without any reply.
                    AppendTsData(content);
                    lock (ListClientSocket) ListClientSocket.Remove(handler);
                    handler.Shutdown(SocketShutdown.Both);
                    handler.Close();
                }
                else
                {
                    // Not all data received. Get more.
                    handler.BeginReceive(state.buffer, 0, StateObject.BufferSize, 0, new AsyncCallback(ReadCallback), state);
                }
            }
            else
            {
                // Close without Shutdown, since the peer has already ended or the read failed.
                lock (ListClientSocket) ListClientSocket.Remove(handler);
                handler.Close();
            }
        }

        /// <summary>
        /// Appends a request to tsData.txt in the working folder; requests that end at the same time
        /// take turns.
        /// </summary>
        private void AppendTsData(string content)
        {
            // The check for the file and the write sit under one lock, so two requests cannot both
            // find the file missing and overwrite each other.
            lock (tsDataLock)
            {
                // Only the first request ever written has no separator before it.
                if (!File.Exists("tsData.txt"))
                    File.WriteAllText("tsData.txt", content);
                else
                {
                    // AppendAllLines puts a line break after the separator, so the next request
                    // starts on its own line.
                    File.AppendAllLines("tsData.txt", new string[] { "\n =================RR=============== \n" });
                    File.AppendAllText("tsData.txt", content);
                }
            }
        }

        /// <summary>
        /// Text is encoded as ASCII, so any character above 127 is sent as '?'; strEndCode is
        /// appended after the data.
        /// </summary>
        private void Send(Socket handler, String data, string strEndCode = "<EOF>")
        {
            // Convert the string data to byte data using ASCII encoding.
            byte[] byteData = Encoding.ASCII.GetBytes(data + strEndCode);

            // Begin sending the data to the remote device.
            handler.BeginSend(byteData, 0, byteData.Length, 0, new AsyncCallback(SendCallback), handler);
        }

        /// <summary>
        /// Ends the exchange: after the reply is sent, the socket is removed from the list and
        /// closed, so each connection carries one request and one reply.
        /// </summary>
        private void SendCallback(IAsyncResult ar)
        {
            try
            {
                // Retrieve the socket from the state object.
                Socket handler = (Socket)ar.AsyncState;

                // Complete sending the data to the remote device.
                int bytesSent = handler.EndSend(ar);
                System.Diagnostics.Debug.WriteLine(string.Format("Sent {0} bytes to client.", bytesSent));

                lock (ListClientSocket) ListClientSocket.Remove(handler);
                handler.Shutdown(SocketShutdown.Both);
                handler.Close();
            }
            catch (Exception e)
            {
                System.Diagnostics.Debug.WriteLine(e.ToString());
            }
        }

        public void SendClient()
        {
        }

        /// <summary>
        /// Parses the request and picks a handler by the "Mode" value, turning parse errors into
        /// "400 Bad Request" text.
        /// </summary>
        private string JsonDataString(string strReq, string strEnd)
        {
            JObject request;
            string requestName = "";
            try
            {
                request = JObject.Parse(strReq);
                // A missing "Mode" key gives a null token, so ToString throws
                // NullReferenceException and the second catch returns 400.
                requestName = request["Mode"].ToString();
            }
            catch (JsonReaderException e)
            {
                System.Diagnostics.Debug.WriteLine("[CMSDataServer] Exception: " + e.ToString());
                return "400 Bad Request\n" + "Invalid request JSON.\n" + e.Message;
            }
            catch (NullReferenceException e)
            {
                System.Diagnostics.Debug.WriteLine("[CMSDataServer] Exception: " + e.ToString());
                return "400 Bad Request\n" + "Invalid request JSON.\n" + e.Message;
            }
            catch (Exception e)
            {
                System.Diagnostics.Debug.WriteLine("[CMSDataServer] Exception: " + e.ToString());
                return "400 Bad Request\n" + e.Message;
            }

            // The comparison is case sensitive: "sendevent" falls through to "Unknown action."
            if(requestName == "SendEvent")
            {
                return PraseEvent(request);
            }
            else if (requestName == "SendAlprState")
            {
                return PraseAlprState(request);
            }
            else if (string.IsNullOrEmpty(requestName))
            {
                // Reached when "Mode" is present but its text is empty, for example "Mode": "".
                return "404 Not Found\n" + "Invalid data.";
            }
            else
            {
                return "404 Not Found\n" + "Unknown action.";
            }
        }

        /// <summary>
        /// Handles only "ALPR" events; any other EventType, or any exception such as a missing key,
        /// returns the empty string.
        /// </summary>
        private string PraseEvent(JObject request)
        {
            string strResult = "";

            try
            {
                // Every key read here must be present, even ones not used later, or ToString on a
                // null token throws and the result is the empty string.
                string strDeviceIP = request["DeviceIP"].ToString();
                string strDevicePort = request["DevicePort"].ToString();
                string strDeviceChannel = request["DeviceChannel"].ToString();
                string strEvent = request["EventType"].ToString();
                string strTime = request["EventTime"].ToString();
                string strRecord = request["PlaybackFile"].ToString();
                string strSnapshot = request["Snapshot"].ToString();
                string strMemo = request["Memo"].ToString();

                //Check event type
                if (strEvent == "ALPR")
                {
                    // Memo must be a JSON object holding a "Detection" property; if it is not, the
                    // cast or the Property lookup throws and the empty string is returned.
                    JObject joMemo = (JObject)request["Memo"];

                    // Each insert anchors on the property added just before, so the Memo keeps the
                    // order Detection, AlprIP, AlprPort, PlaybackFile.
                    joMemo.Property("Detection").AddAfterSelf(new JProperty("AlprIP", strDeviceIP));
                    joMemo.Property("AlprIP").AddAfterSelf(new JProperty("AlprPort", DC.GetAlprServerPort(strDeviceIP)));
                    // Forward slashes become backslashes, for example "rec/a.mp4" becomes
                    // "rec\a.mp4".
                    joMemo.Property("AlprPort").AddAfterSelf(new JProperty("PlaybackFile", strRecord.Replace("/", "\\")));

                    strMemo = joMemo.ToString();

                    Device DevALPR = DC.GetALPRDevice(strDeviceIP, strDeviceChannel);

                    int iPushResult = 0;
                    // DevALPR is stored as memo text only after the three properties are inserted
                    // above.
                    System.Diagnostics.Debug.WriteLine("[Push ALPR Device Event] " + DevALPR);
                    if (DevALPR != null)
                        iPushResult = DC.PushEvent(DevALPR, "LPR", strTime, strSnapshot, strMemo);

                    // Both answers start with "200 OK"; a device that is not found and a push
                    // returning 0 or less both add "Push Failed.".
                    if (iPushResult > 0)
                        return "200 OK";
                    else
                        return "200 OK\n" + "Push Failed.";
                }
            }
            catch (Exception e)
            {
                System.Diagnostics.Debug.WriteLine(e.ToString());
            }

            return strResult;
        }

        /// <summary>
        /// Always answers "200 OK", whether the state is known or parsing fails; only "ALPR_System"
        /// states change the stored config.
        /// </summary>
        private string PraseAlprState(JObject request)
        {
            string strResult = "200 OK";

            try
            {
                string strDeviceIP = request["DeviceIP"].ToString();
                string strDevicePort = request["DevicePort"].ToString();
                string strDeviceChannel = request["DeviceChannel"].ToString();
                string strState = request["State"].ToString();
                string strTime = request["Time"].ToString();
                string strMemo = request["Memo"].ToString();

                //Get state
                if (strState == "ALPR_System")
                {
                    // The config is loaded once, updated in place line by line and saved after
                    // every line has been tried.
                    ALPR_Config ALPR_Config = DC.GetSingleConfig(strDeviceIP);
                    // Each "[ALPR_UVR]" marker starts a new line, and each line is parsed in its
                    // own try, so one bad line does not stop the rest.
                    string[] strMemoSplin = strMemo.Trim().Replace("[ALPR_UVR]", "\n").Split('\n');
                    foreach (string strInfo in strMemoSplin)
                    {
                        try
                        {

                            System.Diagnostics.Debug.WriteLine(strInfo);
                            if (strInfo.StartsWith("[CAMNUM:"))
                            {
                                int iCamCount = 0;
                                string[] strInfoSplin = strInfo.Replace("[", "").Split(']');
                                for (int i = 0; i < strInfoSplin.Length; i++)
                                {
                                    if (!string.IsNullOrEmpty(strInfoSplin[i]) && !strInfoSplin[i].Contains("CAMNUM:"))
                                    {
                                        try
                                        {
                                            LPR_Cam LPRCam = new LPR_Cam();
                                            string[] strCamSplin = strInfoSplin[i].Replace(":rtsp:", "\n").Split('\n');
                                            LPRCam.Description = strCamSplin[0].Split(':')[0];
                                            System.Diagnostics.Debug.WriteLine("[rr get description] " + LPRCam.Description);
                                            LPRCam.Site = strCamSplin[0].Split(':')[1];
                                            LPRCam.RTSP = "rtsp:" + strCamSplin[1];

                                            string stralprIP;
                                            // Cameras whose RTSP address maps to no device (ID 0
                                            // or less) are skipped and do not take a channel
                                            // number.
                                            int DeviceID = DC.GetDeviceIdFromRTSP(LPRCam.RTSP, out stralprIP);
                                            if (DeviceID > 0)
                                            {
                                                iCamCount++;
                                                // Channels are numbered 1, 2, 3 in the order matched
                                                // cameras appear; an existing entry with that
                                                // channel is updated, otherwise a new one is added.
                                                var MatchCamera = ALPR_Config.ListCamera.FirstOrDefault(x => x.ALPR_Ch == iCamCount);
                                                if (MatchCamera != null)
                                                {
                                                    MatchCamera.DeviceID = DeviceID;
                                                    MatchCamera.Description = LPRCam.Description;
                                                    MatchCamera.Site = LPRCam.Site;
                                                    // RTSP holds the address given back by the lookup,
                                                    // while FullRTSP keeps the whole stream address.
                                                    MatchCamera.RTSP = stralprIP;
                                                    MatchCamera.FullRTSP = LPRCam.RTSP;
                                                }
                                                else
                                                {
                                                    // The first argument is -1 and the fourth is empty
                                                    // for cameras added here.
                                                    ALPR_Config.ListCamera.Add(new LPR_Camera(-1, iCamCount, DeviceID, "",
                                                              LPRCam.Description, LPRCam.Site, stralprIP, LPRCam.RTSP));
                                                }
                                            }
                                        }
                                        catch (Exception e)
                                        {
                                            System.Diagnostics.Debug.WriteLine(e.ToString());
                                        }
                                    }
                                }
                                // Keeps only the first iCamCount list entries: with 2 matched
                                // cameras and 3 stored, the third entry is dropped; with none
                                // matched, the list is emptied.
                                if (ALPR_Config.ListCamera.Count > iCamCount)
                                    ALPR_Config.ListCamera.RemoveRange(iCamCount, ALPR_Config.ListCamera.Count - iCamCount);
                            }
                            else if (strInfo.StartsWith("[FRAMERESOLUTION:"))
                            {
                                // Width and height are split at '*', for example
                                // "[FRAMERESOLUTION:1920*1080]" gives "1920" and "1080]".
                                string strResW = strInfo.Split(':')[1].Split('*')[0];
                                string strResH = strInfo.Split(':')[1].Split('*')[1];
                            }
                            else if (strInfo.StartsWith("[PARKING_PLACE:"))
                            {
                                string strParkingPlace = strInfo.Split(':')[1];
                            }
                            else if (strInfo.StartsWith("[PARKING_AREA:"))
                            {
                                string strParkingArea = strInfo.Split(':')[1];
                            }
                            else if (strInfo.StartsWith("[PICTURES_FOLDER:"))
                            {
                                // Folder paths may hold ':', so the prefix is removed and the text
                                // cut at the last ']', rather than split on ':';
                                // "[VIDEOS_FOLDER:D:\v]" gives "D:\v".
                                string strPicturesFolder = strInfo.Replace("[PICTURES_FOLDER:", "");
                                strPicturesFolder = strPicturesFolder.Substring(0, strPicturesFolder.LastIndexOf("]"));
                                ALPR_Config.SnapshotFolder = strPicturesFolder;
                            }
                            else if (strInfo.StartsWith("[VIDEOS_FOLDER:"))
                            {
                                string strVideosFolder = strInfo.Replace("[VIDEOS_FOLDER:", "");
                                strVideosFolder = strVideosFolder.Substring(0, strVideosFolder.LastIndexOf("]"));
                                ALPR_Config.VideoFolder = strVideosFolder;
                            }
                            else if (strInfo.StartsWith("[MEMBERCAR_FOLDER:"))
                            {
                                string strMemberCarFolder = strInfo.Replace("[MEMBERCAR_FOLDER:", "");
                                strMemberCarFolder = strMemberCarFolder.Substring(0, strMemberCarFolder.LastIndexOf("]"));
                                ALPR_Config.MemberFolder = strMemberCarFolder;
                            }
                            else if (strInfo.StartsWith("[BUSINESSVISITORCAR_FOLDER:"))
                            {
                                string strBusinessVisitorCarFolder = strInfo.Replace("[BUSINESSVISITORCAR_FOLDER:", "");
                                strBusinessVisitorCarFolder = strBusinessVisitorCarFolder.Substring(0, strBusinessVisitorCarFolder.LastIndexOf("]"));
                                ALPR_Config.BusinessFolder = strBusinessVisitorCarFolder;
                            }
                            else if (strInfo.StartsWith("[BOOKEDCAR_FOLDER:"))
                            {
                                string strBookedCarFolder = strInfo.Replace("[BOOKEDCAR_FOLDER:", "");
                                strBookedCarFolder = strBookedCarFolder.Substring(0, strBookedCarFolder.LastIndexOf("]"));
                                ALPR_Config.BookedFolder = strBookedCarFolder;
                            }
                        }
                        catch (Exception e)
                        {
                            System.Diagnostics.Debug.WriteLine(e.ToString());
                        }
                    }

                    // Runs even when the CAMNUM line is missing, saving whatever folder settings
                    // were parsed.
                    DC.SetSingleConfig(ALPR_Config);
                }
            }
            catch (Exception e)
            {
                System.Diagnostics.Debug.WriteLine(e.ToString());
            }

            return strResult;
        }
    }

    // State object for reading client data asynchronously
    public class StateObject
    {
        // Client  socket.
        public Socket workSocket = null;
        // Size of receive buffer.
        public const int BufferSize = 8192;
        // Receive buffer.
        public byte[] buffer = new byte[BufferSize];
        // Received data string.
        public StringBuilder sb = new StringBuilder();
    }

    /// <summary>
    /// Holds a client's endpoint, its IP and port as separate values, and the time of its last
    /// contact.
    /// </summary>
    public class ClientInfo //緩存客戶端信息
    {
        public IPEndPoint RemotePoint { get; set; } //客戶端套接字地址
        public string IpAddress { get; set; } //客戶端IP和端口
        public int Port { get; set; }
        public DateTime LastConnectionTime { get; set; } //最近一次心跳時間

        /// <summary>
        /// Copies each argument into its property without any checks, so a null endpoint or IP is
        /// kept as given.
        /// </summary>
        public ClientInfo(IPEndPoint remotePoint, string strIp, int iPort, DateTime lastConnectionTime)
        {
            RemotePoint = remotePoint;
            IpAddress = strIp;
            Port = iPort;
            LastConnectionTime = lastConnectionTime;
        }
    }
}
