/*
 * Hosts the recorder's control panel: it loads cameras from the database, drives a recording
 * engine (RecordManager), and receives disk, stream-state and event callbacks from it through the
 * implemented interfaces. Background workers handle slow work off the UI thread: reload, clearing
 * a partition, starting all cameras, pushing events, and the two failover loops. The failover
 * client answers a remote server over TCP, and the failover server watches sources and takes over
 * their cameras. All of them share the bound m_MainUI model; bound collections are changed only
 * through Dispatcher.Invoke. UserControl_Loaded must run first, because it creates m_DB,
 * RecordManager, m_Thread_Reload and m_MainUI, which every other path uses.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using System.Xml.Serialization;
using IQRecordService;
using QCommon.Log;
using QCommon.Win32;
using QRecordComponent.DB;
using QRecordComponent.DB.Define;
using QRecordUIDB.CGI;
using QRecordUIDB.Define;
using QRecordUIDB.FOS;
using QRecordUI_CMS.Setting;
namespace QRecordUI_CMS
{
	public partial class UserControl1 : UserControl, IQRecordControl, IQRecordManager_RecordState, IQRecordManager_HDD, IQServerControl, IQRecordManager_Trigger
	{
		/// <summary>
		/// Bound view model, set as DataContext in UserControl_Loaded; it stays null until then,
		/// which is why IsAllStop falls back to true.
		/// </summary>
		private UIData.MainUI m_MainUI;
		/// <summary>
		/// Recording engine. AddRecord, RemoveRecord and ChangeDiskMap go to it, and it reports
		/// back through HDDEvents, RecordStateEvents and the save-dir and event delegates hooked in
		/// UserControl_Loaded.
		/// </summary>
		private QServer_Interop.QServer RecordManager;
		private QRecordUI_CMS.DB.CQDataBase m_DB;
		private BackgroundWorker m_Thread_Reload;
		/// <summary>
		/// Receives the partition name (an HDDName) as its argument and deletes that partition's
		/// recordings.
		/// </summary>
		private BackgroundWorker m_Thread_ClearDisk;
		private CQHttpService m_HttpService;
		private QRecordService.FTP.CQFTPService m_FtpService;
		private BackgroundWorker m_Thread_StartAllRecord;
		private CQRecordCMS_Setting m_Setting;
		private BackgroundWorker m_Thread_FOS_Server;
		private BackgroundWorker m_Thread_FOS_Client;
		/// <summary>
		/// Drains m_SaveEvent one event per pass. RecordManager_OnEventTrigger starts it whenever
		/// it is idle.
		/// </summary>
		private BackgroundWorker m_Thread_SaveEvent;
		/// <summary>
		/// Set as the final step of the client loop, so code that calls CancelAsync can WaitOne
		/// until the sockets are closed; an AutoResetEvent releases one waiter per Set.
		/// </summary>
		private AutoResetEvent m_Thread_FOS_ClientExitEvent = new AutoResetEvent(false);
		/// <summary>
		/// Set after the server loop has disposed every source's check, for the same
		/// wait-after-cancel pattern as the client event.
		/// </summary>
		private AutoResetEvent m_Thread_FOS_ServerExitEvent = new AutoResetEvent(false);
		/// <summary>
		/// Only the first reload may auto-start from the settings file; later reloads restart just
		/// the cameras that were recording before.
		/// </summary>
		private bool m_FirstOpen = true;
		private DateTime m_LastReloadTime = DateTime.MaxValue;
		private object m_SaveEventLock = new object();
		/// <summary>
		/// Per-camera event queues in arrival order, guarded by m_SaveEventLock.
		/// RecordManager_OnEventTrigger fills them; the save-event worker removes one event at a
		/// time.
		/// </summary>
		private Dictionary<CameraData, List<CQEventManagerData>> m_SaveEvent = new Dictionary<CameraData, List<CQEventManagerData>>();
		/// <summary>
		/// Toggled by EnableSaveEvent; it gates only the database write, while queueing for push
		/// and the HTTP push still happen.
		/// </summary>
		private bool m_IsSaveEvent = true;
		/// <summary>
		/// Requests that the next synchronous pass of the client loop send the full camera list
		/// with a Start command; that pass clears it again.
		/// </summary>
		private bool m_IsUpdateFosDataToServer;
		/// <summary>
		/// Failover target the client worker was last started for; reload compares it with the
		/// database to decide whether the client must restart.
		/// </summary>
		private string m_FOS_Server_IP;
		private int m_FOP_Server_Port;
		public bool IsAllStop
		{
			get
			{
				bool result = true;
				if (this.m_MainUI != null)
				{
					result = this.m_MainUI.IsAllStop;
				}
				return result;
			}
		}
		public string MySQLIP
		{
			get;
			set;
		}
		/// <summary>
		/// Repeating test-push timer, created on the first click of Button_ccc1.
		/// </summary>
		private DispatcherTimer m_Timer;
		/// <summary>
		/// Only workers with no dependency on the database are wired here; the reload and
		/// clear-disk workers and all services are created in UserControl_Loaded.
		/// </summary>
		public UserControl1()
		{
			this.InitializeComponent();
			this.m_Thread_FOS_Server = new BackgroundWorker();
			this.m_Thread_FOS_Server.WorkerSupportsCancellation = true;
			this.m_Thread_FOS_Server.DoWork += new DoWorkEventHandler(this.M_Thread_FOS_Server_DoWork);
			this.m_Thread_FOS_Client = new BackgroundWorker();
			this.m_Thread_FOS_Client.WorkerSupportsCancellation = true;
			this.m_Thread_FOS_Client.DoWork += new DoWorkEventHandler(this.M_Thread_FOS_Client_DoWork);
			this.m_Thread_StartAllRecord = new BackgroundWorker();
			this.m_Thread_StartAllRecord.DoWork += new DoWorkEventHandler(this.m_Thread_StartAllRecord_DoWork);
			this.m_Thread_StartAllRecord.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.m_Thread_StartAllRecord_RunWorkerCompleted);
			this.m_Thread_SaveEvent = new BackgroundWorker();
			this.m_Thread_SaveEvent.DoWork += new DoWorkEventHandler(this.M_Thread_SaveEvent_DoWork);
		}
		/// <summary>
		/// Each pass, under the lock, compares the head of every camera's queue and removes the
		/// single oldest event. Example: camera A's head is at 10:00:05 and camera B's at 10:00:02,
		/// so B's event goes first. The lock is released before the network push. The loop ends
		/// when no push MAC is configured, and the queue is dropped then. It sleeps one second only
		/// when nothing was found, so a backlog drains without pauses.
		/// </summary>
		private void M_Thread_SaveEvent_DoWork(object sender, DoWorkEventArgs e)
		{
			while (true)
			{
				CameraData oldestEventCamera = null;
				CQEventManagerData oldestEvent = null;
				Monitor.Enter(this.m_SaveEventLock);
				for (int i = 0; i < this.m_SaveEvent.Count; i++)
				{
					CQEventManagerData firstEvent = null;
					if (this.m_SaveEvent.ElementAt(i).Value.Count > 0)
					{
						firstEvent = this.m_SaveEvent.ElementAt(i).Value[0];
						if (oldestEvent != null)
						{
							if (firstEvent.Time < oldestEvent.Time)
							{
								oldestEvent = firstEvent;
								oldestEventCamera = this.m_SaveEvent.ElementAt(i).Key;
							}
						}
						else
						{
							oldestEvent = firstEvent;
							oldestEventCamera = this.m_SaveEvent.ElementAt(i).Key;
						}
					}
				}
				// Removal happens inside the same lock as the search, so a concurrent AddRange
				// cannot shift the list and the event is taken only once.
				if (oldestEventCamera != null && oldestEvent != null)
				{
					this.m_SaveEvent[oldestEventCamera].Remove(oldestEvent);
				}
				Monitor.Exit(this.m_SaveEventLock);
				string eagleEyesMAC;
				// The MAC is re-read on every pass, so clearing it in the database stops the
				// worker at its next event.
				this.m_DB.GetEagleEyesMAC(out eagleEyesMAC);
				if (string.IsNullOrEmpty(eagleEyesMAC))
				{
					Monitor.Enter(this.m_SaveEventLock);
					this.m_SaveEvent.Clear();
					Monitor.Exit(this.m_SaveEventLock);
					break;
				}
				if (oldestEventCamera != null && oldestEvent != null)
				{
					// The channel is the camera's 1-based position in m_MainUI.Cameras; the third
					// camera gives "CH3 " followed by the event name. IndexOf returns -1 for a
					// camera no longer in the list, which gives channel 0.
					int cameraIndex = this.m_MainUI.Cameras.IndexOf(oldestEventCamera);
					CQEagleEyesPush.Push2Server(eagleEyesMAC, string.Format("CH{0} {1}", cameraIndex + 1, oldestEvent.Name), oldestEvent.Time, cameraIndex + 1);
				}
				if (oldestEventCamera == null && oldestEvent == null)
				{
					Thread.Sleep(1000);
				}
			}
		}
		/// <summary>
		/// Accepts a server certificate only when SSL policy validation reported no errors; the
		/// signature matches RemoteCertificateValidationCallback.
		/// </summary>
		private static bool CheckValidationResult(object sender, System.Security.Cryptography.X509Certificates.X509Certificate certificate, System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors errors)
		{
			return errors == System.Net.Security.SslPolicyErrors.None;
		}
		/// <summary>
		/// State machine driven by m_MainUI.FOSBackupState, one step per second. WaitConnect
		/// listens on the HTTP host at the target port minus one and accepts one peer. Connected
		/// turns into Synchronous, where every pass sends one framed message and reads the replies.
		/// Fail closes the connection and returns to WaitConnect at least five seconds after the
		/// last failure. Any exception moves the state to Fail. On cancel, every socket is closed
		/// and the exit event is set.
		/// </summary>
		private void M_Thread_FOS_Client_DoWork(object sender, DoWorkEventArgs e)
		{
			this.m_MainUI.FOSBackupState = FOSBackupStates.WaitConnect;
			// Reused on every pass; only Host, Command and FOS_Cameras change.
			CQFOS_HealthyData data = new CQFOS_HealthyData();
			MemoryStream stream = new MemoryStream();
			byte[] sendBuffer = null;
			byte[] receiveBuffer = null;
			Socket connection = null;
			DateTime lastFailTime = DateTime.MinValue;
			Socket listener = null;
			string receivedText = "";
			// Socket.Select removes sockets that are not ready from this list, so the list is
			// rebuilt and cleared on every pass.
			ArrayList checkRead = new ArrayList();
			DateTime lastClockSetTime = DateTime.MinValue;
			XmlSerializer xmlSerializer = new Microsoft.Xml.Serialization.GeneratedAssembly.CQFOS_ServerDataSerializer();
			while (!this.m_Thread_FOS_Client.CancellationPending)
			{
				try
				{
					switch (this.m_MainUI.FOSBackupState)
					{
					case FOSBackupStates.WaitConnect:
						{
							string host;
							int port;
							// Only the host is used here; the listening port comes from the
							// failover target instead.
							this.m_DB.GetHttpServeAddress(out host, out port);
							CQFOS_TargetData fosTarget;
							this.m_DB.GetFOS_Target(out fosTarget);
							data.Host = string.Format("{0}", host);
							if (listener == null)
							{
								// Created once and kept across passes until a peer is accepted.
								// Example: a target port of 8001 means listening on 8000.
								listener = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
								listener.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
								listener.Bind(new IPEndPoint(IPAddress.Parse(host), fosTarget.Port - 1));
								Trace.WriteLine(string.Format("{0}:{1}", host, fosTarget.Port - 1));
								listener.Listen(1);
							}
							checkRead.Add(listener);
							// The timeout is in microseconds, so this is a 1 ms poll; the
							// one-second sleep at the bottom paces the loop.
							Socket.Select(checkRead, null, null, 1000);
							if (checkRead.Count > 0)
							{
								// Accept does not block here, because Select reported the listener
								// readable.
								connection = ((Socket)checkRead[0]).Accept();
								// Only the failover server this recorder is set to may connect, since the server time it sends sets the clock.
								if (!((IPEndPoint)connection.RemoteEndPoint).Address.Equals(IPAddress.Parse(fosTarget.IP)))
								{
									connection.Close();
									connection = null;
									checkRead.Clear();
									break;
								}
								this.m_MainUI.FOSBackupState = FOSBackupStates.Connected;
								// Buffers match the socket's own buffer sizes. The listener is
								// closed afterwards so no second peer can connect until the state
								// returns to WaitConnect.
								sendBuffer = new byte[connection.SendBufferSize];
								receiveBuffer = new byte[connection.ReceiveBufferSize];
								receivedText = "";
								listener.Close();
								listener = null;
							}
							checkRead.Clear();
							break;
						}
					case FOSBackupStates.Connected:
					case FOSBackupStates.Synchronous:
						{
							if (this.m_MainUI.FOSBackupState == FOSBackupStates.Connected)
							{
								this.m_MainUI.FOSBackupState = FOSBackupStates.Synchronous;
								this.m_IsUpdateFosDataToServer = true;
							}
							// The first synchronous pass, or one requested by reload, carries the
							// full camera list with Start; later passes carry None and an empty
							// list, acting as a heartbeat.
							if (this.m_IsUpdateFosDataToServer)
							{
								List<CQFosData_Camera> fosCameras;
								this.m_DB.GetFOS(out fosCameras);
								data.FOS_Cameras.AddRange(fosCameras);
								data.Command = CQFOS_HealthyData.Commands.Start;
								this.m_IsUpdateFosDataToServer = false;
							}
							else
							{
								data.Command = CQFOS_HealthyData.Commands.None;
								data.FOS_Cameras.Clear();
							}
							data.GetData(stream);
							stream.Position = 0L;
							// Frame layout: a 4-byte length in the machine's byte order, then the
							// body. Example: a 300-byte body on a little-endian machine is
							// prefixed by 2C 01 00 00.
							byte[] lengthBytes = BitConverter.GetBytes((int)stream.Length);
							connection.Send(lengthBytes, lengthBytes.Length, SocketFlags.None);
							int readCount;
							// Sends the body in buffer-sized chunks and stops after the first
							// short read. Example: with an 8192-byte buffer, a 20000-byte body
							// goes out as 8192, 8192 and 3616 bytes.
							do
							{
								readCount = stream.Read(sendBuffer, 0, sendBuffer.Length);
								connection.Send(sendBuffer, readCount, SocketFlags.None);
							}
							while (readCount >= sendBuffer.Length);
							// Blocks until the peer replies. Text is appended so that a message
							// split across reads is joined before parsing.
							int receivedCount = connection.Receive(receiveBuffer);
							receivedText += Encoding.UTF8.GetString(receiveBuffer, 0, receivedCount);
							while (true)
							{
								// Replies end with CRLF CRLF. Each complete message is parsed and
								// removed; an unfinished tail waits for the next receive.
								int messageEnd = receivedText.IndexOf("\r\n\r\n");
								if (messageEnd <= 0)
								{
									break;
								}
								string xml = receivedText.Substring(0, messageEnd);
								CQFOS_ServerData serverData = (CQFOS_ServerData)xmlSerializer.Deserialize(new MemoryStream(Encoding.ASCII.GetBytes(xml)));
								// The system clock is set from the server's time at most once per
								// ten minutes. The first message always sets it, because
								// lastClockSetTime starts at MinValue.
								if ((DateTime.Now - lastClockSetTime).TotalMinutes >= 10.0)
								{
									SYSTEMTIME systemTime = new SYSTEMTIME(serverData.ServerTime);
									CQWin32API.SetSystemTime(ref systemTime);
									lastClockSetTime = DateTime.Now;
									Trace.WriteLine(xml);
								}
								// Adding 4 also drops the CRLF CRLF terminator.
								receivedText = receivedText.Remove(0, messageEnd + 4);
							}
							break;
						}
					case FOSBackupStates.Fail:
						{
							try
							{
								if (connection != null)
								{
									connection.Close();
									connection = null;
								}
							}
							catch (Exception ex)
							{
								Trace.WriteLine(ex.Message);
								Trace.WriteLine(ex.StackTrace);
							}
							finally
							{
								connection = null;
							}
							// lastFailTime is also set in the catch block, so the retry waits five
							// seconds from the failure itself.
							if ((DateTime.Now - lastFailTime).TotalSeconds >= 5.0)
							{
								lastFailTime = DateTime.Now;
								this.m_MainUI.FOSBackupState = FOSBackupStates.WaitConnect;
							}
							break;
						}
					}
					// Skipping the sleep once cancellation is pending lets the worker reach its
					// cleanup sooner.
					if (!this.m_Thread_FOS_Client.CancellationPending)
					{
						Thread.Sleep(1000);
					}
				}
				catch (Exception ex)
				{
					lastFailTime = DateTime.Now;
					if (listener != null)
					{
						listener.Close();
						listener = null;
					}
					checkRead.Clear();
					Trace.WriteLine(ex.Message);
					Trace.WriteLine(ex.StackTrace);
					this.m_MainUI.FOSBackupState = FOSBackupStates.Fail;
				}
			}
			// Cleanup runs only after cancellation; the exit event comes last, so a waiting caller
			// sees the sockets already closed.
			if (listener != null)
			{
				listener.Close();
				listener = null;
			}
			if (connection != null)
			{
				connection.Close();
				connection = null;
			}
			if (stream != null)
			{
				stream.Close();
				stream.Dispose();
				stream = null;
			}
			this.m_Thread_FOS_ClientExitEvent.Set();
		}
		/// <summary>
		/// Watches every failover source in m_MainUI.FosDatas. State 0 opens one check per source
		/// at its port minus one. State 1 takes over the first source whose check timed out: it
		/// stops recording, shows that source's cameras, remaps the disks and starts recording.
		/// State 2 reopens timed-out checks and returns to state 1 once the taken-over source's
		/// check reports Close. Exceptions are logged and the loop stays in its current state.
		/// </summary>
		private void M_Thread_FOS_Server_DoWork(object sender, DoWorkEventArgs e)
		{
			string host;
			int port;
			this.m_DB.GetHttpServeAddress(out host, out port);
			int state = 0;
			CQFos_Source takenOverSource = null;
			while (!this.m_Thread_FOS_Server.CancellationPending)
			{
				try
				{
					switch (state)
					{
					case 0:
						{
							foreach (CQFos_Source fosSource in this.m_MainUI.FosDatas)
							{
								fosSource.Check = new CQFOS_Check(fosSource.SourceIP, fosSource.SourcePort - 1);
								fosSource.Check.OnUpdatFOSCamera += new CQFOS_Check.UpdatFOSCameraDeleagte(this.Check_OnUpdatFOSCamera);
								fosSource.Check.Open();
							}
							state = 1;
							break;
						}
					case 1:
						{
							// Only the first timed-out source per pass is taken over; the others
							// wait until the loop returns to state 1.
							CQFos_Source fos = this.m_MainUI.FosDatas.FirstOrDefault((CQFos_Source x) => x.Check.IsTimeOut());
							if (fos != null)
							{
								takenOverSource = fos;
								CQFos_Source sourceToRecord = this.m_MainUI.FosDatas.FirstOrDefault((CQFos_Source x) => x.SourceIP == fos.Check.IP);
								if (sourceToRecord != null)
								{
									this.StopAllRecord(false);
									// Invoke is synchronous, so the camera list is already
									// replaced when ChangeDiskMap and StartAllRecord read it on
									// this thread.
									base.Dispatcher.Invoke(delegate
									{
										this.m_MainUI.HDDStatusList.Clear();
										this.m_MainUI.Cameras.Clear();
										for (int j = 0; j < sourceToRecord.Cameras.Count; j++)
										{
											this.m_MainUI.Cameras.Add(sourceToRecord.Cameras[j]);
										}
									});
									this.RecordManager.ChangeDiskMap(this.m_MainUI.Cameras.ToList<CameraData>(), true);
									this.StartAllRecord();
									state = 2;
								}
							}
							break;
						}
					case 2:
						{
							foreach (CQFos_Source timedOutSource in from x in this.m_MainUI.FosDatas
							where x.Check.IsTimeOut()
							select x)
							{
								if (timedOutSource.Check.State == CQFOS_Check.States.TimeOut)
								{
									// A check in TimeOut is disposed and reopened 100 ms later to
									// retry the connection to that source.
									timedOutSource.Check.Dispose();
									Thread.Sleep(100);
									timedOutSource.Check.Open();
								}
							}
							// takenOverSource is always assigned in state 1 before state 2 is
							// entered.
							if (takenOverSource.Check.State == CQFOS_Check.States.Close)
							{
								this.StopAllRecord(false);
								base.Dispatcher.Invoke(delegate
								{
									this.m_MainUI.Cameras.Clear();
								});
								state = 1;
							}
							break;
						}
					}
					if (!this.m_Thread_FOS_Server.CancellationPending)
					{
						Thread.Sleep(1000);
					}
				}
				catch (Exception ex)
				{
					Trace.WriteLine(ex.Message);
					Trace.WriteLine(ex.StackTrace);
				}
			}
			// Runs only after cancellation; each check is disposed before the exit event releases
			// the waiter in reload.
			for (int i = 0; i < this.m_MainUI.FosDatas.Count; i++)
			{
				this.m_MainUI.FosDatas[i].Check.Dispose();
			}
			e.Cancel = this.m_Thread_FOS_Server.CancellationPending;
			this.m_Thread_FOS_ServerExitEvent.Set();
		}
		/// <summary>
		/// Reconciles one source's cameras with the device list its check reported. Cameras whose
		/// RecordInfo_ID is no longer reported are deleted from the database and removed. New
		/// devices that have streams are added through AddFOS. Known devices are updated and their
		/// camera object replaced in place. The list is finally re-sorted. Database work runs on
		/// the calling thread, and collection changes run through the dispatcher.
		/// </summary>
		private void Check_OnUpdatFOSCamera(CQFOS_Check check, List<CQFosData_Camera> data)
		{
			XmlSerializer xmlSerializer = new XmlSerializer(typeof(List<CQFosData_Camera>));
			CQFos_Source fos_source = this.m_MainUI.FosDatas.FirstOrDefault((CQFos_Source x) => x.Check == check);
			if (fos_source != null)
			{
				// Removals are collected first and applied afterwards, so the list is not changed
				// while it is being indexed.
				List<CameraData> removes = new List<CameraData>();
				for (int i = 0; i < fos_source.Cameras.Count; i++)
				{
					if (!data.Any((CQFosData_Camera x) => x.DeviceID == fos_source.Cameras[i].FOS_CameraData.RecordInfo_ID))
					{
						this.m_DB.DeleteFOS(fos_source.Cameras[i]);
						removes.Add(fos_source.Cameras[i]);
					}
				}
				base.Dispatcher.Invoke(delegate
				{
					foreach (CameraData removed in removes)
					{
						fos_source.Cameras.Remove(removed);
					}
				});
				for (int j = 0; j < data.Count; j++)
				{
					// Devices reporting no streams are skipped entirely, whether they are new or
					// already known.
					if (data[j].Streams.Count != 0)
					{
						if (!fos_source.Cameras.Any((CameraData x) => x.FOS_CameraData.RecordInfo_ID == data[j].DeviceID))
						{
							int fos_mapping_id;
							// AddFOS returns the mapping id; after re-reading the cameras, the new
							// one is found by FOS_CameraData.DeviceID equal to that id.
							this.m_DB.AddFOS(fos_source, data[j], out fos_mapping_id);
							List<CameraData> cameras;
							this.m_DB.GetCamera(true, out cameras);
							base.Dispatcher.Invoke(delegate
							{
								CameraData cameraData = cameras.FirstOrDefault((CameraData x) => x.FOS_CameraData != null && x.FOS_CameraData.DeviceID == fos_mapping_id);
								if (cameraData != null)
								{
									fos_source.Cameras.Add(cameraData);
								}
							});
						}
						else
						{
							Trace.WriteLine("Check_OnUpdatFOSCamera 1");
							if (data[j].Streams.Count == 0)
							{
								Trace.WriteLine("Check_OnUpdatFOSCamera 2");
								this.m_DB.DeleteFOS(fos_source.Cameras[j]);
							}
							else
							{
								Trace.WriteLine("Check_OnUpdatFOSCamera 3");
								this.m_DB.UpdateFOS(data[j]);
								List<CameraData> cameras;
								this.m_DB.GetCamera(true, out cameras);
								cameras.RemoveAll((CameraData x) => x.FOS_CameraData == null);
								// Shared by the two Invoke calls. The first removes every camera
								// with this device's id and remembers the position of the last one
								// removed; the second inserts the fresh camera there. Example: ids
								// [1,2,3] updated for 2 are removed at index 1, and the new camera
								// is inserted at index 1.
								int index = 0;
								base.Dispatcher.Invoke(delegate
								{
									Trace.WriteLine("Check_OnUpdatFOSCamera 4");
									foreach (CameraData camera in fos_source.Cameras.ToList<CameraData>().Where((CameraData x) => x.FOS_CameraData.RecordInfo_ID == data[j].DeviceID))
									{
										index = fos_source.Cameras.IndexOf(camera);
										fos_source.Cameras.RemoveAt(index);
									}
									Trace.WriteLine("Check_OnUpdatFOSCamera 5");
								});
								base.Dispatcher.Invoke(delegate
								{
									try
									{
										Trace.WriteLine("Check_OnUpdatFOSCamera 6");
										CameraData cameraData = cameras.FirstOrDefault((CameraData x) => x.FOS_CameraData.RecordInfo_ID == data[j].DeviceID);
										if (cameraData != null)
										{
											fos_source.Cameras.Insert(index, cameraData);
										}
										Trace.WriteLine("Check_OnUpdatFOSCamera 13");
									}
									catch (Exception ex)
									{
										Trace.WriteLine(ex.Message);
									}
								});
							}
						}
					}
				}
				base.Dispatcher.Invoke(delegate
				{
					// Rebuilt with Clear and Add so the bound collection instance stays the same
					// and the view follows the new RecordInfo_ID order.
					List<CameraData> sortedCameras = fos_source.Cameras.OrderBy((CameraData x) => x.FOS_CameraData.RecordInfo_ID).ToList<CameraData>();
					fos_source.Cameras.Clear();
					foreach (CameraData camera in sortedCameras)
					{
						fos_source.Cameras.Add(camera);
					}
				});
			}
		}
		private void m_Thread_StartAllRecord_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			this.m_MainUI.IsBusy = false;
		}
		/// <summary>
		/// IsBusy covers the whole StartAllRecord run; the completion handler clears it on the
		/// worker's completion.
		/// </summary>
		private void m_Thread_StartAllRecord_DoWork(object sender, DoWorkEventArgs e)
		{
			this.m_MainUI.IsBusy = true;
			this.StartAllRecord();
		}
		/// <summary>
		/// Recording processes are killed when the garbage collector finalizes the control.
		/// </summary>
		~UserControl1()
		{
			QServer_Interop.QServer.KillAllReocord();
		}
		/// <summary>
		/// Reopens HTTP at the stored address and notes which cameras were running. It stops
		/// everything, waits for all streams to stop, kills recording, stops the failover server
		/// and, if needed, the client. With failover sources in the database it enters server mode:
		/// sources get their cameras and the server worker starts. Otherwise it reloads cameras and
		/// services, prunes orphan databases and play files, remaps disks and restarts recording.
		/// IsBusy is cleared in finally.
		/// </summary>
		private void m_Thread_Reload_DoWork(object sender, DoWorkEventArgs e)
		{
			try
			{
				this.m_MainUI.IsBusy = true;
				string host;
				int port;
				this.m_DB.GetHttpServeAddress(out host, out port);
				this.m_HttpService.Open(host, port);
				CQFOS_TargetData fosTarget;
				this.m_DB.GetFOS_Target(out fosTarget);
				// Captured before stopping, because stopping sets every stream to Stop and this
				// information would be lost.
				List<int> recordingCameraKeys = new List<int>();
				foreach (CameraData camera in this.m_MainUI.Cameras)
				{
					if (camera.Streams.Any((CameraStreamData x) => ShownStatus(x.RecordStatus) != RecordStatuss.Stop))
					{
						recordingCameraKeys.Add(camera.IPData.Key);
					}
				}
				this.StopAllRecord(true);
				// IsAllStop becomes true either in StopAllRecord, when nothing was running, or in
				// ChangeRecordStatus, once stream-state pushes report every stream stopped.
				while (!this.m_MainUI.IsAllStop)
				{
					Thread.Sleep(100);
				}
				QServer_Interop.QServer.KillAllReocord();
				if (this.m_Thread_FOS_Server != null)
				{
					if (this.m_Thread_FOS_Server.IsBusy)
					{
						this.m_Thread_FOS_Server.CancelAsync();
						// Waits until the server loop has disposed its checks.
						this.m_Thread_FOS_ServerExitEvent.WaitOne();
					}
				}
				if (fosTarget != null && !string.IsNullOrEmpty(fosTarget.IP))
				{
					// Same IP and port: the client keeps running and only resends the camera list.
					// Changed: the new target is stored and the running client is stopped; ShowFOS
					// restarts it later in normal mode.
					if (!(this.m_FOS_Server_IP != fosTarget.IP | this.m_FOP_Server_Port != fosTarget.Port))
					{
						this.m_IsUpdateFosDataToServer = true;
					}
					else
					{
						this.m_FOS_Server_IP = fosTarget.IP;
						this.m_FOP_Server_Port = fosTarget.Port;
						if (this.m_Thread_FOS_Client != null)
						{
							if (this.m_Thread_FOS_Client.IsBusy)
							{
								this.m_Thread_FOS_Client.CancelAsync();
								this.m_Thread_FOS_ClientExitEvent.WaitOne();
							}
						}
					}
				}
				else if (this.m_Thread_FOS_Client != null)
				{
					if (this.m_Thread_FOS_Client.IsBusy)
					{
						this.m_Thread_FOS_Client.CancelAsync();
						this.m_Thread_FOS_ClientExitEvent.WaitOne();
					}
				}
				int fosSourceCount;
				this.m_DB.GetFosData(out fosSourceCount);
				List<CameraData> cameras = null;
				if (fosSourceCount > 0)
				{
					List<CQFos_Source> fosSource;
					this.m_DB.GetFosSource(out fosSource);
					// GetCamera(true) returns failover cameras as well; those without FOS data are
					// then dropped.
					this.m_DB.GetCamera(fosSourceCount > 0, out cameras);
					cameras.RemoveAll((CameraData x) => x.FOS_CameraData == null);
					// Each camera goes to the source whose RowID equals its Source_ID; a camera
					// whose source is not found is not kept.
					using (IEnumerator<IGrouping<int, CameraData>> enumerator = (from x in cameras
					group x by x.FOS_CameraData.Source_ID).GetEnumerator())
					{
						while (enumerator.MoveNext())
						{
							IGrouping<int, CameraData> group = enumerator.Current;
							foreach (CameraData fosCamera in group)
							{
								CQFos_Source source = fosSource.FirstOrDefault((CQFos_Source x) => x.RowID == group.Key);
								if (source != null)
								{
									source.Cameras.Add(fosCamera);
								}
							}
						}
					}
					base.Dispatcher.Invoke(delegate
					{
						this.grid_record_fos.Visibility = Visibility.Visible;
						this.m_MainUI.FosDatas.Clear();
						for (int j = 0; j < fosSource.Count; j++)
						{
							this.m_MainUI.FosDatas.Add(fosSource[j]);
						}
						this.tabcontrol_fos.SelectedIndex = 0;
						this.textblock_fos.Visibility = ((fosSource.Count > 0) ? Visibility.Collapsed : Visibility.Visible);
					});
					this.m_HttpService.DeviceChange_FOS(fosSource);
					if (!this.m_Thread_FOS_Server.IsBusy)
					{
						this.m_Thread_FOS_Server.RunWorkerAsync();
					}
					this.m_MainUI.IsBusy = false;
				}
				else
				{
					// Normal mode: shows or hides the failover client panel and starts the client
					// when a target exists.
					this.ShowFOS(fosTarget);
					base.Dispatcher.Invoke(delegate
					{
						// The database read runs inside the Invoke, so the camera list and the
						// HTTP and FTP registrations change together on the UI thread; Invoke is
						// synchronous, so cameras is filled afterwards.
						this.m_DB.GetCamera(fosSourceCount > 0, out cameras);
						this.m_MainUI.Cameras.Clear();
						this.m_HttpService.DeviceChange_Clear();
						this.m_FtpService.DeviceChange_Clear();
						CQFOS_TargetData target;
						this.m_DB.GetFOS_Target(out target);
						this.m_HttpService.DeviceCahnge_AddFOS_Server(target);
						foreach (CameraData camera in cameras)
						{
							this.m_HttpService.DeviceChange_Add(camera);
							this.m_FtpService.DeviceChange_Add(camera);
							this.m_MainUI.Cameras.Add(camera);
						}
					});
					Trace.WriteLine("m_Thread_Reload_DoWork 4");
					List<string> overWritePartitions;
					this.m_DB.GetOverwritePartition(out overWritePartitions);
					this.RecordManager.UpdateOverWritePartition(overWritePartitions);
					if (Directory.Exists(this.m_DB.RecordDBFolder))
					{
						string[] directories = Directory.GetDirectories(this.m_DB.RecordDBFolder);
						for (int i = 0; i < directories.Length; i++)
						{
							string directory = directories[i];
							// Path.Combine returns the second path unchanged when it is rooted.
							// The result is compared as an exact string with each camera's
							// DB_PlayFileManager, so a folder counts as in use only when the paths
							// match in form. Example: base C:\App\ with entry Rec\7 gives
							// C:\App\Rec\7\PlayFileManger.db.
							string playfilemanager = string.Format("{0}\\{1}", System.IO.Path.Combine(AppDomain.CurrentDomain.SetupInformation.ApplicationBase, directory), "PlayFileManger.db");
							if (!cameras.Any((CameraData x) => x.DB_PlayFileManager == playfilemanager))
							{
								if (File.Exists(playfilemanager))
								{
									this.DeletePlayFile_All(playfilemanager);
								}
								try
								{
									// Finalizers run first, so handles held by objects awaiting
									// finalization are released before the folder is deleted.
									GC.Collect();
									GC.WaitForPendingFinalizers();
									Directory.Delete(directory, true);
								}
								catch (Exception ex)
								{
									ErrorLog.WriteErrorLog(ex, "m_Thread_Reload_DoWork");
								}
							}
						}
					}
					GC.Collect();
					GC.WaitForPendingFinalizers();
					// For every stream, play files listed as not None are deleted; a row is
					// removed only when DeletePlayFile reports the file gone.
					foreach (CameraData camera in this.m_MainUI.Cameras)
					{
						foreach (CameraStreamData stream in camera.Streams)
						{
							GC.Collect();
							GC.WaitForPendingFinalizers();
							List<string> playFiles;
							using (CQPlayFileManager manager = new CQPlayFileManager())
							{
								manager.Open(camera.DB_PlayFileManager);
								manager.GetAllNotNonePlayFile(out playFiles, stream.Key, -1);
								foreach (string playFile in playFiles)
								{
									try
									{
										bool deleted;
										this.DeletePlayFile(playFile, out deleted);
										if (deleted)
										{
											manager.DeleteFromPlayFile(playFile);
										}
									}
									catch (Exception ex)
									{
										Trace.WriteLine(ex.Message);
									}
								}
								GC.Collect();
								GC.WaitForPendingFinalizers();
							}
							GC.Collect();
							GC.WaitForPendingFinalizers();
						}
					}
					Trace.WriteLine("m_Thread_Reload_DoWork 6");
					// Gives the engine the reloaded camera list so it can rebuild its disk map.
					this.RecordManager.ChangeDiskMap(cameras, true);
					if (fosSourceCount == 0)
					{
						// The first open auto-starts every camera only when the setting allows it;
						// later reloads restart by IPData.Key the cameras that were recording,
						// skipping keys that no longer exist.
						if (this.m_FirstOpen)
						{
							this.m_FirstOpen = false;
							this.ChangeRecordStatus();
							if (this.m_Setting.IsFirstOpen_AutoRecord)
							{
								this.StartAllRecord();
							}
						}
						else
						{
							this.ChangeRecordStatus();
							foreach (int cameraKey in recordingCameraKeys)
							{
								IEnumerable<CameraData> matchingCameras = from x in this.m_MainUI.Cameras
								where x.IPData.Key == cameraKey
								select x;
								if (matchingCameras.Count<CameraData>() > 0)
								{
									this.Internal_StartRecord(matchingCameras.First<CameraData>());
								}
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				ErrorLog.WriteErrorLog(ex, "m_Thread_Reload_DoWork");
			}
			finally
			{
				this.m_MainUI.IsBusy = false;
			}
		}
		/// <summary>
		/// Marks everything in one play-file database as deletable, then deletes each event's image
		/// and row, then each play file and its row when the file was removed. A failure on one
		/// event is logged and skipped; any other failure ends the method.
		/// </summary>
		private void DeletePlayFile_All(string playfilemanager)
		{
			try
			{
				using (CQPlayFileManager manager = new CQPlayFileManager())
				{
					manager.Open(playfilemanager);
					manager.UpdateAllCanDelete();
					List<CQEventManagerData> events;
					manager.GetAllEvents(out events);
					foreach (CQEventManagerData eventData in events)
					{
						try
						{
							if (File.Exists(eventData.ImageL))
							{
								File.Delete(eventData.ImageL);
							}
							manager.DeleteEvent(eventData.Key);
						}
						catch (Exception ex)
						{
							ErrorLog.WriteErrorLog(ex, "DeletePlayFile_All");
						}
					}
					List<CQPlayFileMangerData> playFiles;
					manager.GetAllPlayFile(out playFiles, -1);
					foreach (CQPlayFileMangerData playFile in playFiles)
					{
						bool deleted;
						this.DeletePlayFile(playFile.File, out deleted);
						if (deleted)
						{
							manager.DeleteFromPlayFile(playFile.File);
						}
					}
				}
			}
			catch (Exception ex)
			{
				ErrorLog.WriteErrorLog(ex, "DeletePlayFile_All");
			}
		}
		/// <summary>
		/// Like DeletePlayFile_All, but limited to files whose root name equals the partition.
		/// Example: D:\Rec\a.mp4 has root D:\, which matches an HDDName of D:\. An event whose
		/// image file no longer exists is deleted whatever its partition. An empty partition
		/// returns at once.
		/// </summary>
		private void DeleteRecord_FromPartition(string playfilemanager, string partition)
		{
			if (string.IsNullOrEmpty(partition))
			{
				return;
			}
			try
			{
				using (CQPlayFileManager manager = new CQPlayFileManager())
				{
					manager.Open(playfilemanager);
					List<CQEventManagerData> events;
					manager.GetAllEvents(out events);
					foreach (CQEventManagerData eventData in events)
					{
						try
						{
							if (File.Exists(eventData.ImageL))
							{
								FileInfo fileInfo = new FileInfo(eventData.ImageL);
								if (fileInfo.Directory.Root.Name == partition)
								{
									manager.UpdateEventCanDelete(eventData.Key, true);
									File.Delete(eventData.ImageL);
									manager.DeleteEvent(eventData.Key);
								}
							}
							else
							{
								manager.DeleteEvent(eventData.Key);
							}
						}
						catch (Exception ex)
						{
							ErrorLog.WriteErrorLog(ex, "DeleteRecord_FromPartition");
						}
					}
					List<CQPlayFileMangerData> playFiles;
					manager.GetAllPlayFile(out playFiles, -1);
					foreach (CQPlayFileMangerData playFile in playFiles)
					{
						FileInfo fileInfo = new FileInfo(playFile.File);
						if (fileInfo.Directory.Root.Name == partition)
						{
							manager.UpdateCanDelete(playFile.File, CQPlayFileMangerData.CanDeleteStates.Yes);
							bool deleted;
							this.DeletePlayFile(playFile.File, out deleted);
							if (deleted)
							{
								manager.DeleteFromPlayFile(playFile.File);
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				ErrorLog.WriteErrorLog(ex, "DeleteRecord_FromPartition");
			}
		}
		/// <summary>
		/// Reports true when the file is gone, including when it never existed, so a stale row is
		/// still removed; it reports false only when File.Delete threw.
		/// </summary>
		private void DeletePlayFile(string playfile, out bool deleteplayfile)
		{
			deleteplayfile = true;
			if (File.Exists(playfile))
			{
				try
				{
					File.Delete(playfile);
				}
				catch (Exception)
				{
					deleteplayfile = false;
				}
			}
		}
		/// <summary>
		/// Returns false when a reload is already running; the request is not queued.
		/// </summary>
		public bool Reload()
		{
			bool result = true;
			if (!this.m_Thread_Reload.IsBusy)
			{
				this.m_Thread_Reload.RunWorkerAsync();
			}
			else
			{
				result = false;
			}
			return result;
		}
		public void Pop(out List<CameraStreamData> data)
		{
			data = null;
		}
		/// <summary>
		/// Stream-state callback from the engine. When every stream of the parent camera shows
		/// Stop, the camera's add and manual-remove flags are cleared so it can be started again,
		/// and its play-file database drops its recording marks. The counters are recomputed on
		/// every call.
		/// </summary>
		public bool Push(CameraStreamData data)
		{
			if (data.Camera_Parent.Streams.Count((CameraStreamData x) => ShownStatus(x.RecordStatus) == RecordStatuss.Stop) == data.Camera_Parent.Streams.Count)
			{
				if (data.Camera_Parent.IsManualRemove)
				{
					data.Camera_Parent.IsManualRemove = false;
				}
				if (data.Camera_Parent.IsAlreadyAddRecord)
				{
					data.Camera_Parent.IsAlreadyAddRecord = false;
				}
				if (data.Camera_Parent.IsAddReocrd)
				{
					data.Camera_Parent.IsAddReocrd = false;
				}
				using (CQPlayFileManager manager = new CQPlayFileManager())
				{
					manager.Open(data.Camera_Parent.DB_PlayFileManager);
					manager.ClearIsRecording();
				}
			}
			this.ChangeRecordStatus();
			return true;
		}
		public void Pop(out List<HDDStatus> data)
		{
			data = null;
		}
		/// <summary>
		/// Disk-status callback. The list is replaced on the UI thread only when the count differs,
		/// or when a disk by name is missing or changed its real free space or state. Example: same
		/// count but one HDDFree_Real differs, so the list is replaced.
		/// </summary>
		public bool Push(List<HDDStatus> data)
		{
			bool changed = false;
			if (data.Count != this.m_MainUI.HDDStatusList.Count)
			{
				changed = true;
			}
			else
			{
				for (int i = 0; i < this.m_MainUI.HDDStatusList.Count; i++)
				{
					int index = data.FindIndex((HDDStatus x) => x.HDDName == this.m_MainUI.HDDStatusList[i].HDDName);
					if (index < 0)
					{
						changed = true;
						break;
					}
					if (this.m_MainUI.HDDStatusList[i].HDDFree_Real != data[index].HDDFree_Real)
					{
						changed = true;
						break;
					}
					if (this.m_MainUI.HDDStatusList[i].HDDState != data[index].HDDState)
					{
						changed = true;
						break;
					}
				}
			}
			if (changed)
			{
				base.Dispatcher.Invoke(delegate
				{
					try
					{
						this.m_MainUI.HDDStatusList.Clear();
						foreach (HDDStatus hdd in data)
						{
							this.m_MainUI.HDDStatusList.Add(hdd);
						}
					}
					catch (Exception ex)
					{
						ErrorLog.WriteErrorLog(ex, "QRecordManager-m_RecordManager_OnDiskStatusChange");
					}
				});
			}
			return true;
		}
		/// <summary>
		/// Cameras not added to the engine are reset locally. If any stream still shows something
		/// other than Stop, each camera is stopped 10 ms apart, and IsAllStop follows later through
		/// Push and ChangeRecordStatus. Passing true leaves IsBusy to the caller, as reload and the
		/// failover server do.
		/// </summary>
		public void StopAllRecord(bool nocontrolbusy = false)
		{
			if (!nocontrolbusy)
			{
				this.m_MainUI.IsBusy = true;
			}
			foreach (CameraData camera in from x in this.m_MainUI.Cameras
			where !x.IsAddReocrd
			select x)
			{
				this.Internal_StopRecord_NoAddRecord(camera);
			}
			int runningStreams = this.m_MainUI.Cameras.Sum((CameraData x) => (from y in x.Streams
			where ShownStatus(y.RecordStatus) != RecordStatuss.Stop
			select y).Count<CameraStreamData>());
			if (runningStreams <= 0)
			{
				this.m_MainUI.IsAllStop = true;
			}
			else
			{
				foreach (CameraData camera in this.m_MainUI.Cameras)
				{
					this.Internal_StopRecord(camera);
					Thread.Sleep(10);
				}
			}
			if (!nocontrolbusy)
			{
				this.m_MainUI.IsBusy = false;
			}
		}
		/// <summary>
		/// Starts cameras in list order with 100 ms between them; the pacing runs on the calling
		/// thread.
		/// </summary>
		public void StartAllRecord()
		{
			int skipCount = 0;
			foreach (CameraData camera in this.m_MainUI.Cameras)
			{
				if (skipCount <= 0)
				{
					this.Internal_StartRecord(camera);
					Thread.Sleep(100);
				}
				else
				{
					skipCount--;
				}
			}
		}
		/// <summary>
		/// Only marks streams as stopped locally; the engine is not contacted.
		/// </summary>
		private void Internal_StopRecord_NoAddRecord(CameraData data)
		{
			foreach (CameraStreamData stream in data.Streams)
			{
				stream.RecordStatus = RecordStatuss.Stop;
				stream.RecordErrInfo = "";
			}
		}
		/// <summary>
		/// An added camera is flagged IsManualRemove before each RemoveRecord of a stream the
		/// engine holds; Push clears the flag once all streams report Stop. A camera never added is
		/// reset locally instead.
		/// </summary>
		private void Internal_StopRecord(CameraData data)
		{
			try
			{
				if (data.IsAddReocrd)
				{
					foreach (CameraStreamData stream in data.Streams)
					{
						if (stream.IsAlreadyAddRecord)
						{
							data.IsManualRemove = true;
							Trace.WriteLine(stream.URL + " StopRecord");
							this.RecordManager.RemoveRecord(stream.URL);
						}
					}
				}
				else
				{
					this.Internal_StopRecord_NoAddRecord(data);
				}
			}
			catch (Exception ex)
			{
				Trace.WriteLine(ex.Message);
				Trace.WriteLine(ex.StackTrace);
			}
		}
		/// <summary>
		/// The state the screen counts and filters a stream by: the recording supervisor's states are shown as the
		/// screen's (recording as Record, connecting as Connect, starting or out of its timer as Standby, ended but
		/// not yet removed as Standby, waiting for disk space as HDDFull, removed as Stop).
		/// </summary>
		private static RecordStatuss ShownStatus(RecordStatuss status)
		{
			switch (status)
			{
			case RecordStatuss.Recording:
				return RecordStatuss.Record;
			case RecordStatuss.Wait:
				return RecordStatuss.Connect;
			case RecordStatuss.Pause:
			case RecordStatuss.RecordEnd:
				return RecordStatuss.Standby;
			case RecordStatuss.HDDFullWait:
				return RecordStatuss.HDDFull;
			case RecordStatuss.Fail:
				return RecordStatuss.Stop;
			default:
				return status;
			}
		}
		/// <summary>
		/// Groups every stream by its shown status and writes one counter per status; statuses with
		/// no streams are set to 0. Example: Recording, Recording and Wait give RecordCount 2,
		/// ConnectCount 1 and the rest 0. IsAllStop is true only when no stream shows anything but
		/// Stop, and in that case IsBusy is cleared too.
		/// </summary>
		private void ChangeRecordStatus()
		{
			List<CameraStreamData> streams = new List<CameraStreamData>();
			foreach (CameraData camera in this.m_MainUI.Cameras)
			{
				foreach (CameraStreamData stream in camera.Streams)
				{
					streams.Add(stream);
				}
			}
			// Starts with every enum value; each status seen is removed, so what remains is zeroed
			// below.
			List<RecordStatuss> uncountedStatuses = Enum.GetValues(typeof(RecordStatuss)).Cast<RecordStatuss>().ToList<RecordStatuss>();
			foreach (IGrouping<RecordStatuss, CameraStreamData> statusGroup in 
				from oo in streams
				group oo by ShownStatus(oo.RecordStatus))
			{
				switch (statusGroup.Key)
				{
				case RecordStatuss.Standby:
					uncountedStatuses.Remove(statusGroup.Key);
					this.m_MainUI.StandbyCount = statusGroup.Count<CameraStreamData>();
					break;
				case RecordStatuss.Record:
					uncountedStatuses.Remove(statusGroup.Key);
					this.m_MainUI.RecordCount = statusGroup.Count<CameraStreamData>();
					break;
				case RecordStatuss.Error:
					uncountedStatuses.Remove(statusGroup.Key);
					this.m_MainUI.ErrorCount = statusGroup.Count<CameraStreamData>();
					break;
				case RecordStatuss.Stop:
					uncountedStatuses.Remove(statusGroup.Key);
					this.m_MainUI.StopCount = statusGroup.Count<CameraStreamData>();
					break;
				case RecordStatuss.HDDFull:
					uncountedStatuses.Remove(statusGroup.Key);
					this.m_MainUI.HDDFullCount = statusGroup.Count<CameraStreamData>();
					break;
				case RecordStatuss.Connect:
					uncountedStatuses.Remove(statusGroup.Key);
					this.m_MainUI.ConnectCount = statusGroup.Count<CameraStreamData>();
					break;
				}
			}
			foreach (RecordStatuss status in uncountedStatuses)
			{
				switch (status)
				{
				case RecordStatuss.Standby:
					this.m_MainUI.StandbyCount = 0;
					break;
				case RecordStatuss.Record:
					this.m_MainUI.RecordCount = 0;
					break;
				case RecordStatuss.Error:
					this.m_MainUI.ErrorCount = 0;
					break;
				case RecordStatuss.Stop:
					this.m_MainUI.StopCount = 0;
					break;
				case RecordStatuss.HDDFull:
					this.m_MainUI.HDDFullCount = 0;
					break;
				case RecordStatuss.Connect:
					this.m_MainUI.ConnectCount = 0;
					break;
				}
			}
			streams.Clear();
			streams = null;
			if (this.m_MainUI.Cameras.Count((CameraData x) => x.Streams.Any((CameraStreamData y) => ShownStatus(y.RecordStatus) != RecordStatuss.Stop)) > 0)
			{
				this.m_MainUI.IsAllStop = false;
				return;
			}
			this.m_MainUI.IsAllStop = true;
			this.m_MainUI.IsBusy = false;
		}
		/// <summary>
		/// Loaded can fire more than once; the m_MainUI null check makes setup run only the first
		/// time. Leftover recording is killed first. Then services, database and engine are created
		/// and the callbacks hooked. This control and the HTTP push service are registered as
		/// listeners, the settings are loaded, and the first reload starts.
		/// </summary>
		private void UserControl_Loaded(object sender, RoutedEventArgs e)
		{
			Stopwatch stopwatch = Stopwatch.StartNew();
			Thread.Sleep(100);
			stopwatch.Stop();
			if (this.m_MainUI == null)
			{
				try
				{
					QServer_Interop.QServer.KillAllReocord();
					this.m_Thread_ClearDisk = new BackgroundWorker();
					this.m_Thread_ClearDisk.DoWork += new DoWorkEventHandler(this.m_Thread_ClearDisk_DoWork);
					this.m_Thread_ClearDisk.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.m_Thread_ClearDisk_RunWorkerCompleted);
					this.m_Thread_Reload = new BackgroundWorker();
					this.m_Thread_Reload.WorkerReportsProgress = true;
					this.m_Thread_Reload.DoWork += new DoWorkEventHandler(this.m_Thread_Reload_DoWork);
					this.m_HttpService = new CQHttpService();
					this.m_HttpService.RecordService.RecordControl = this;
					this.m_HttpService.RecordService.ServerControl = this;
					this.m_FtpService = new QRecordService.FTP.CQFTPService();
					this.MySQLIP = "127.0.0.1";
					this.m_DB = new QRecordUI_CMS.DB.CQDataBase();
					this.RecordManager = new QServer_Interop.QServer();
					this.RecordManager.OnGetAllRecordSaveDir += new QServer_Interop.QServer.GetAllRecordSaveDirDelegate(this.RecordManager_OnGetAllRecordSaveDir);
					this.RecordManager.OnGetAllRecordSaveDir1 += new QServer_Interop.QServer.GetAllRecordSaveDir1Delegate(this.RecordManager_OnGetAllRecordSaveDir1);
					this.RecordManager.OnEventTrigger += new QServer_Interop.QServer.EventTriggerDelegate(this.RecordManager_OnEventTrigger);
					this.RecordManager.HDDEvents.Add(this);
					this.RecordManager.HDDEvents.Add(this.m_HttpService.RecordPushService);
					this.RecordManager.RecordStateEvents.Add(this);
					this.RecordManager.RecordStateEvents.Add(this.m_HttpService.RecordPushService);
					string eagleEyesMAC;
					this.m_DB.GetEagleEyesMAC(out eagleEyesMAC);
					this.m_HttpService.EagleEyeMAC = eagleEyesMAC;
					// The EagleEyes live path (/live/video/ch1) is served by one proxy of the cameras, each on its channel.
					List<CameraData> eagleEyesCameras;
					this.m_DB.GetCamera(false, out eagleEyesCameras);
					// Each camera gets one live entry: its first stream as the high source, its
					// last as the low source, on its own channel.
					this.m_HttpService.CreateEagleEyesLive((from x in eagleEyesCameras
					select new CQEagleEyesDeviceData { SourceURL_H = x.Streams.First().URL, SourceURL_L = x.Streams.Last().URL, Channel = x.Channel }).ToList());
					this.DataContext = (this.m_MainUI = new UIData.MainUI());
					string settingFile = "RecordCMS_Setting.txt";
					XmlSerializer xmlSerializer = new XmlSerializer(typeof(CQRecordCMS_Setting));
					// Defaults are written back to the file when it is missing or deserializes to
					// null.
					if (File.Exists(settingFile))
					{
						using (FileStream fileStream = new FileStream(settingFile, FileMode.Open, FileAccess.ReadWrite))
						{
							this.m_Setting = (CQRecordCMS_Setting)xmlSerializer.Deserialize(fileStream);
						}
					}
					if (this.m_Setting == null)
					{
						this.m_Setting = new CQRecordCMS_Setting();
						using (FileStream fileStream = new FileStream(settingFile, FileMode.Create, FileAccess.ReadWrite))
						{
							xmlSerializer.Serialize(fileStream, this.m_Setting);
						}
					}
					if (!this.m_Thread_Reload.IsBusy)
					{
						this.m_Thread_Reload.RunWorkerAsync();
					}
				}
				catch (Exception ex)
				{
					Trace.WriteLine(ex.Message);
					Trace.WriteLine(ex.StackTrace);
				}
			}
		}
		/// <summary>
		/// Engine event callback. Events named RECORD or MANUAL, in any case, are dropped. The rest
		/// are queued for the push worker, which is started if idle, stored in the database when
		/// enabled, and sent to the HTTP push service.
		/// </summary>
		private void RecordManager_OnEventTrigger(CameraData stream, List<CQEventManagerData> datas)
		{
			datas.RemoveAll((CQEventManagerData x) => x.Name.ToUpperInvariant() == "RECORD" | x.Name.ToUpperInvariant() == "MANUAL");
			Monitor.Enter(this.m_SaveEventLock);
			if (this.m_SaveEvent.ContainsKey(stream))
			{
				this.m_SaveEvent[stream].AddRange(datas);
			}
			else
			{
				this.m_SaveEvent.Add(stream, new List<CQEventManagerData>(datas));
			}
			Monitor.Exit(this.m_SaveEventLock);
			if (!this.m_Thread_SaveEvent.IsBusy)
			{
				this.m_Thread_SaveEvent.RunWorkerAsync();
			}
			if (this.m_IsSaveEvent)
			{
				this.m_DB.AddEvent(stream, datas);
			}
			this.m_HttpService.RecordPushService.Push(stream, datas);
		}
		/// <summary>
		/// Counts the streams whose camera saves under the given root. Example: two cameras on D:\
		/// with 2 and 1 streams give 3.
		/// </summary>
		private void RecordManager_OnGetAllRecordSaveDir1(string root, out int count)
		{
			count = 0;
			for (int i = 0; i < this.m_MainUI.Cameras.Count; i++)
			{
				if (Directory.GetDirectoryRoot(this.m_MainUI.Cameras[i].SaveDir) == root)
				{
					count += this.m_MainUI.Cameras[i].Streams.Count;
				}
			}
		}
		/// <summary>
		/// Adds per-root stream counts onto whatever the dictionary already holds, creating missing
		/// roots.
		/// </summary>
		private void RecordManager_OnGetAllRecordSaveDir(ref Dictionary<string, int> data)
		{
			for (int i = 0; i < this.m_MainUI.Cameras.Count; i++)
			{
				string directoryRoot = Directory.GetDirectoryRoot(this.m_MainUI.Cameras[i].SaveDir);
				if (!data.ContainsKey(directoryRoot))
				{
					data.Add(directoryRoot, this.m_MainUI.Cameras[i].Streams.Count);
				}
				else
				{
					data[directoryRoot] = data[directoryRoot] + this.m_MainUI.Cameras[i].Streams.Count;
				}
			}
		}
		private void m_Thread_ClearDisk_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			this.m_MainUI.IsBusy = false;
		}
		/// <summary>
		/// Remembers whether anything was recording, stops everything and waits, then deletes the
		/// partition's recordings for every camera. If anything was recording before, all cameras
		/// are started afterwards, not only those that had been running.
		/// </summary>
		private void m_Thread_ClearDisk_DoWork(object sender, DoWorkEventArgs e)
		{
			string partition = e.Argument as string;
			if (!string.IsNullOrEmpty(partition))
			{
				bool wasRecording = !this.m_MainUI.IsAllStop;
				this.m_MainUI.IsBusy = true;
				this.StopAllRecord(false);
				while (!this.m_MainUI.IsAllStop)
				{
					Thread.Sleep(100);
				}
				foreach (CameraData camera in this.m_MainUI.Cameras)
				{
					try
					{
						this.DeleteRecord_FromPartition(camera.DB_PlayFileManager, partition);
					}
					catch (Exception ex)
					{
						ErrorLog.WriteErrorLog(ex, "");
					}
				}
				if (wasRecording)
				{
					this.StartAllRecord();
				}
			}
		}
		/// <summary>
		/// Starts a reload unless one is running and always reports success with empty data.
		/// </summary>
		private bool QService_OnReload(out string data)
		{
			data = "";
			if (!this.m_Thread_Reload.IsBusy)
			{
				this.m_Thread_Reload.RunWorkerAsync();
			}
			return true;
		}
		/// <summary>
		/// Skips cameras already added or without streams. It looks up the disk status whose
		/// HDDName equals the save directory's root. With no match, every stream gets an Error
		/// status and message, pushed to each state listener. While HDDStatusList is still empty,
		/// every camera takes that branch. On a full disk the streams are marked HDDFullWait but
		/// are still added.
		/// </summary>
		private void Internal_StartRecord(CameraData data)
		{
			try
			{
				// Cleared before any checks, so it becomes false even when the camera ends up in
				// error.
				this.m_MainUI.IsAllStop = false;
				if (!data.IsAddReocrd && data.Streams.Count > 0)
				{
					string directoryRoot = Directory.GetDirectoryRoot(data.SaveDir);
					IEnumerable<HDDStatus> matchingDisks = from x in this.m_MainUI.HDDStatusList
					where x.HDDName == directoryRoot
					select x;
					if (matchingDisks.Count<HDDStatus>() > 0)
					{
						if (matchingDisks.First<HDDStatus>().HDDState == HDDStatus.HDDStates.HDDFull)
						{
							foreach (CameraStreamData stream in data.Streams)
							{
								stream.RecordStatus = RecordStatuss.HDDFullWait;
							}
						}
						// The first IsEventSnapshot stream, and any stream in EventRecord mode, is
						// added as event snapshot. Example: streams [main, sub] with sub flagged
						// gives main false unless in EventRecord mode, and sub true.
						int snapshotIndex = -1;
						IEnumerable<CameraStreamData> snapshotStreams = from x in data.Streams
						where x.IsEventSnapshot
						select x;
						if (snapshotStreams.Count<CameraStreamData>() > 0)
						{
							snapshotIndex = data.Streams.IndexOf(snapshotStreams.First<CameraStreamData>());
						}
						for (int i = 0; i < data.Streams.Count; i++)
						{
							bool iseventsnapshot = snapshotIndex == i | data.Streams[i].RecordRecipe.RecordMode == RecordRecipeData.RecordModes.EventRecord;
							this.RecordManager.AddRecord(data.Streams[i], iseventsnapshot, false, data.IsEdgeRecord);
							data.Streams[i].IsAlreadyAddRecord = true;
							data.Streams[i].RecordErrInfo = "";
						}
						data.IsAddReocrd = true;
						data.IsAlreadyAddRecord = true;
					}
					else
					{
						for (int j = 0; j < data.Streams.Count; j++)
						{
							data.Streams[j].RecordStatus = RecordStatuss.Error;
							data.Streams[j].RecordErrInfo = "Disk partition of record is not exist";
							foreach (IQRecordManager_RecordState listener in this.RecordManager.RecordStateEvents)
							{
								listener.Push(data.Streams[j]);
							}
						}
					}
				}
				else
				{
					data.IsAlreadyAddRecord = false;
				}
			}
			catch (Exception ex)
			{
				Trace.WriteLine(ex.Message);
			}
		}
		/// <summary>
		/// Runs StopAllRecord on the UI thread, including its 10 ms pauses between cameras.
		/// </summary>
		private void button_stopallrecord_Click(object sender, RoutedEventArgs e)
		{
			this.StopAllRecord(false);
		}
		private void button_startallrecord_Click(object sender, RoutedEventArgs e)
		{
			if (!this.m_Thread_StartAllRecord.IsBusy)
			{
				this.m_Thread_StartAllRecord.RunWorkerAsync();
			}
		}
		/// <summary>
		/// The menu item's data context is the HDD row, so its name becomes the partition to clear.
		/// </summary>
		private void menuitem_cleardisk_Click(object sender, RoutedEventArgs e)
		{
			if (!this.m_Thread_ClearDisk.IsBusy)
			{
				HDDStatus hddStatus = (sender as MenuItem).DataContext as HDDStatus;
				this.m_Thread_ClearDisk.RunWorkerAsync(hddStatus.HDDName);
			}
		}
		/// <summary>
		/// Ignored unless everything is stopped and no reload runs; it still returns true.
		/// </summary>
		public bool RecordControl_StartAll()
		{
			Trace.WriteLine("RecordControl_StartAll");
			if (this.m_MainUI.IsAllStop && !this.m_Thread_Reload.IsBusy)
			{
				this.StartAllRecord();
			}
			return true;
		}
		public bool RecordControl_StopAll()
		{
			Trace.WriteLine("RecordControl_StopAll");
			if (!this.m_Thread_Reload.IsBusy)
			{
				this.StopAllRecord(false);
			}
			return true;
		}
		/// <summary>
		/// Starts only a camera whose every stream shows Stop, and only when no reload is running.
		/// </summary>
		public bool RecordControl_Start(CameraData data)
		{
			if (data.Streams.All((CameraStreamData x) => ShownStatus(x.RecordStatus) == RecordStatuss.Stop) && !this.m_Thread_Reload.IsBusy)
			{
				this.Internal_StartRecord(data);
			}
			return true;
		}
		public bool RecordControl_Stop(CameraData data)
		{
			if (!this.m_Thread_Reload.IsBusy)
			{
				this.Internal_StopRecord(data);
			}
			return true;
		}
		/// <summary>
		/// Opens on loopback at port 33333, whatever address the database holds.
		/// </summary>
		public bool ServerControl_HttpOpen()
		{
			bool result = true;
			this.m_HttpService.Open("127.0.0.1", 33333);
			return result;
		}
		public bool ServerControl_HttpClose()
		{
			bool result = true;
			this.m_HttpService.Close();
			return result;
		}
		public bool ServerControl_HttpUpdateAddress(string ip, int port)
		{
			bool result = true;
			if (!string.IsNullOrEmpty(ip))
			{
				this.m_HttpService.Open(ip, port);
			}
			return result;
		}
		/// <summary>
		/// This interface path takes no events here; events arrive through
		/// RecordManager_OnEventTrigger.
		/// </summary>
		public bool Push(CameraData stream, List<CQEventManagerData> datas)
		{
			return false;
		}
		public void Pop(out Dictionary<CameraData, List<CQEventManagerData>> data)
		{
			data = null;
		}
		public bool EnableSaveEvent(bool data)
		{
			this.m_IsSaveEvent = data;
			return true;
		}
		/// <summary>
		/// A target with an IP shows the panel and address and starts the client if it is idle;
		/// otherwise the panel is hidden. The Port here affects only the displayed address, because
		/// the client reads its target from the database.
		/// </summary>
		private void ShowFOS(CQFOS_TargetData fos)
		{
			if (fos != null && !string.IsNullOrEmpty(fos.IP))
			{
				base.Dispatcher.Invoke(delegate
				{
					this.stackpanel_fosbackup.Visibility = Visibility.Visible;
				});
				this.m_MainUI.FOSAddress = string.Format("{0}:{1}", fos.IP, fos.Port);
				if (!this.m_Thread_FOS_Client.IsBusy)
				{
					this.m_Thread_FOS_Client.RunWorkerAsync();
					return;
				}
			}
			else
			{
				base.Dispatcher.Invoke(delegate
				{
					this.stackpanel_fosbackup.Visibility = Visibility.Hidden;
				});
			}
		}
		public bool RecordControl_GetFOS(out List<CQFosData_Camera> data)
		{
			this.m_DB.GetFOS(out data);
			return true;
		}
		/// <summary>
		/// The database entry and the HTTP registration are cleared only when the client was
		/// running; the panel is hidden in either case.
		/// </summary>
		public bool RecordControl_ClearFOS(string ip, int port)
		{
			if (this.m_Thread_FOS_Client != null && this.m_Thread_FOS_Client.IsBusy)
			{
				this.m_Thread_FOS_Client.CancelAsync();
				this.m_Thread_FOS_ClientExitEvent.WaitOne();
				this.m_DB.ClearFOS(ip, port);
				this.m_HttpService.DeviceCahnge_RemoveFOS_Server(null);
			}
			base.Dispatcher.Invoke(delegate
			{
				this.stackpanel_fosbackup.Visibility = Visibility.Hidden;
			});
			return true;
		}
		/// <summary>
		/// Stores the target, stops a running client, then restarts it through ShowFOS. The shown
		/// port is one lower: passing 9001 displays 9000.
		/// </summary>
		public bool RecordControl_SetFOS(string ip, int port, int fos_source_id, string name)
		{
			this.m_DB.SetFOS(ip, port, fos_source_id, name);
			if (this.m_Thread_FOS_Client != null && this.m_Thread_FOS_Client.IsBusy)
			{
				this.m_Thread_FOS_Client.CancelAsync();
				this.m_Thread_FOS_ClientExitEvent.WaitOne();
			}
			this.ShowFOS(new CQFOS_TargetData
			{
				IP = ip,
				Port = port - 1,
				SourceID = fos_source_id,
				Name = name
			});
			return true;
		}
		public bool RecordControl_UopdateEagleEyesPush_MAC(string mac)
		{
			this.m_DB.UpdateEagleEyesMAC(mac);
			return true;
		}
		public bool RecordControl_UopdateEagleEyesPush_ON(bool isenable)
		{
			this.m_DB.UpdateEagleEyesPush_ON(isenable);
			return true;
		}
		/// <summary>
		/// The out call replaces the literal MAC before use; it sends one test push on TestChannel,
		/// labelled with the current time to milliseconds.
		/// </summary>
		private void button_ccc_Click(object sender, RoutedEventArgs e)
		{
			string mac = "00:00:5E:00:53:01";
			this.m_DB.GetEagleEyesMAC(out mac);
			int testChannel = this.m_MainUI.TestChannel;
			CQEagleEyesPush.Push2Server(mac, string.Format("QCH{0} {1}", testChannel, DateTime.Now.ToString("HH:mm:ss.fff")), DateTime.Now, testChannel);
		}
		public bool RecordControl_GetProxyServer(out CQProxyServer data)
		{
			data = new CQProxyServer();
			List<CQProxyServerData> proxies;
			bool result = this.m_DB.GetProxyServerData(out proxies);
			data.IsEnable = (Process.GetProcessesByName("QRTSPServerProxy").Length > 0);
			data.Proxys = proxies;
			return result;
		}
		/// <summary>
		/// Toggles a one-minute repeating test push. While it runs, the single-test button is
		/// disabled and TestCount counts the pushes, starting at 1 for the immediate one.
		/// </summary>
		private void Button_ccc1_Click(object sender, RoutedEventArgs e)
		{
			if (this.m_Timer == null)
			{
				this.m_Timer = new DispatcherTimer();
				this.m_Timer.Interval = TimeSpan.FromMinutes(1.0);
				this.m_Timer.Tick += new EventHandler(this.M_Timer_Tick);
			}
			if (this.m_Timer.IsEnabled)
			{
				this.m_Timer.Stop();
				this.button_ccc.IsEnabled = true;
			}
			else
			{
				string mac = "00:00:5E:00:53:01";
				this.m_DB.GetEagleEyesMAC(out mac);
				int testChannel = this.m_MainUI.TestChannel;
				CQEagleEyesPush.Push2Server(mac, string.Format("QQCH{0} {1}", testChannel, DateTime.Now.ToString("HH:mm:ss.fff")), DateTime.Now, testChannel);
				this.button_ccc.IsEnabled = false;
				this.m_Timer.Start();
				this.m_MainUI.TestCount = 1;
			}
		}
		private void M_Timer_Tick(object sender, EventArgs e)
		{
			string mac = "00:00:5E:00:53:01";
			this.m_DB.GetEagleEyesMAC(out mac);
			int testChannel = this.m_MainUI.TestChannel;
			CQEagleEyesPush.Push2Server(mac, string.Format("QQCH{0} {1}", testChannel, DateTime.Now.ToString("HH:mm:ss.fff")), DateTime.Now, testChannel);
			this.m_MainUI.TestCount++;
		}
		/// <summary>
		/// Original fill of the selected status rectangle, restored when the selection is cleared
		/// or moved.
		/// </summary>
		private Brush m_LastGroupBr;
		private Rectangle m_LastRectangle;
		private RecordStatuss m_SelectFilter;
		/// <summary>
		/// Tag holds the integer of a RecordStatuss. Clicking a new rectangle selects that status
		/// and paints it with the status brush. Clicking the same one again restores it and hides
		/// the filter list. Clicking another moves the selection.
		/// </summary>
		private void Rectangle_hdd_full_MouseDown(object sender, MouseButtonEventArgs e)
		{
			Rectangle rectangle = sender as Rectangle;
			if (this.m_LastRectangle == null)
			{
				this.m_SelectFilter = (RecordStatuss)int.Parse(rectangle.Tag.ToString());
				this.m_LastGroupBr = rectangle.Fill;
				this.m_LastRectangle = rectangle;
				this.GetBrush(this.m_SelectFilter, rectangle);
			}
			else if (this.m_LastRectangle == rectangle)
			{
				this.m_LastRectangle.Fill = this.m_LastGroupBr;
				this.m_LastGroupBr = null;
				this.m_LastRectangle = null;
			}
			else
			{
				this.m_LastRectangle.Fill = this.m_LastGroupBr;
				this.m_LastGroupBr = null;
				this.m_LastRectangle = null;
				this.m_SelectFilter = (RecordStatuss)int.Parse(rectangle.Tag.ToString());
				this.m_LastGroupBr = rectangle.Fill;
				this.m_LastRectangle = rectangle;
				this.GetBrush(this.m_SelectFilter, rectangle);
			}
			if (this.m_LastRectangle != null)
			{
				this.listbox_camera_filter.Visibility = Visibility.Visible;
				this.SelectFilter();
				return;
			}
			this.listbox_camera_filter.Visibility = Visibility.Hidden;
			this.m_MainUI.Cameras_Filter.Clear();
		}
		/// <summary>
		/// For each camera with a stream in the selected status, a CameraData is built from it, and
		/// the streams in other statuses are removed from that object's list. The result is a
		/// snapshot taken at the time of the click.
		/// </summary>
		private void SelectFilter()
		{
			this.m_MainUI.Cameras_Filter.Clear();
			for (int i = 0; i < this.m_MainUI.Cameras.Count; i++)
			{
				if (this.m_MainUI.Cameras[i].Streams.Any((CameraStreamData x) => ShownStatus(x.RecordStatus) == this.m_SelectFilter))
				{
					CameraData cameraData = new CameraData(this.m_MainUI.Cameras[i]);
					List<CameraStreamData> otherStreams = (from x in cameraData.Streams
					where ShownStatus(x.RecordStatus) != this.m_SelectFilter
					select x).ToList<CameraStreamData>();
					for (int j = 0; j < otherStreams.Count; j++)
					{
						cameraData.Streams.Remove(otherStreams[j]);
					}
					this.m_MainUI.Cameras_Filter.Add(cameraData);
				}
			}
		}
		/// <summary>
		/// Stop uses the idle border's brush and Connect uses the init border's; any other status
		/// leaves the fill unchanged.
		/// </summary>
		private void GetBrush(RecordStatuss type, Rectangle rectangle)
		{
			switch (type)
			{
			case RecordStatuss.Standby:
				rectangle.Fill = this.border_state_standby.Background;
				break;
			case RecordStatuss.Record:
				rectangle.Fill = this.border_state_record.Background;
				break;
			case RecordStatuss.Error:
				rectangle.Fill = this.border_state_error.Background;
				break;
			case RecordStatuss.Stop:
				rectangle.Fill = this.border_state_idle.Background;
				break;
			case RecordStatuss.HDDFull:
				rectangle.Fill = this.border_state_hddfull.Background;
				break;
			case RecordStatuss.Connect:
				rectangle.Fill = this.border_state_init.Background;
				break;
			}
		}
	}
}
