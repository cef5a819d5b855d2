using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using RenraFen.Manitou.FepClasses;
using Xunit;

namespace SmallLibs.Tests
{
    // The front-end processor is a TCP peer on loopback that the drivers connect to.
    public class FepClassesTests : IDisposable
    {
        const string Packet = "<packet id=\"10234\" sdnis=\"310\" line=\"1\" callerid=\"5551234\">"
            + "<signal evtype=\"BA\" event=\"1\"><area>11</area><zone>2</zone><user>220</user><minago>14</minago><date>2009-01-10 11:31:17</date></signal>"
            + "<telemetry evtype=\"TM\" event=\"2\"><unit>deactivate</unit><value>1</value></telemetry>"
            + "<gps evtype=\"GP\" event=\"3\"><speed>0 mph</speed><latitude>N36.17.49.7</latitude><longitude>W81.55.8.2</longitude></gps>"
            + "</packet>\r\n";

        readonly TcpListener peer = new TcpListener(IPAddress.Loopback, 0);
        TcpClient link;
        StreamReader fromDriver;
        StreamWriter toDriver;

        public FepClassesTests()
        {
            peer.Start();
        }

        string Port
        {
            get { return ((IPEndPoint)peer.LocalEndpoint).Port.ToString(); }
        }

        void Accept()
        {
            Assert.True(peer.Server.Poll(15000000, SelectMode.SelectRead));
            link = peer.AcceptTcpClient();
            link.ReceiveTimeout = 15000;
            fromDriver = new StreamReader(link.GetStream());
            toDriver = new StreamWriter(link.GetStream()) { AutoFlush = true };
        }

        static T Take<T>(BlockingCollection<T> items)
        {
            T item;
            Assert.True(items.TryTake(out item, 15000));
            return item;
        }

        [Fact]
        public void DriverRaisesOneEventPerMessageOfAPacketThenAcksAndNaksABadPacket()
        {
            var messages = new BlockingCollection<XmlMessage>();
            FepXmlDriver driver = new FepXmlDriver("127.0.0.1", Port, true);
            driver.XmlMessageProcessed += (s, e) => messages.Add(e.XmlMessage);
            Accept();

            toDriver.Write(Packet);
            Assert.Equal("<ack />", fromDriver.ReadLine());
            XmlMessage signal = Take(messages), telemetry = Take(messages), gps = Take(messages);
            Assert.Empty(messages);
            Assert.Equal(XmlMessage.XmlMessageType.Signal, signal.Type);
            Assert.Equal(new object[] { "10234", "310", 1, "5551234", "BA", "1", "11", "2", "220", 14, new DateTime(2009, 1, 10, 11, 31, 17) },
                new object[] { signal.Id, signal.SDnis, signal.Line, signal.CallerId, signal.EventType, signal.Event, signal.Area, signal.Zone, signal.User, signal.MinutesAgo, signal.Date });
            Assert.Equal(XmlMessage.XmlMessageType.Telemetry, telemetry.Type);
            Assert.Equal(new[] { "10234", "TM", "deactivate", "1" }, new[] { telemetry.Id, telemetry.EventType, telemetry.Unit, telemetry.Value });
            Assert.Equal(XmlMessage.XmlMessageType.Gps, gps.Type);
            Assert.Equal(new object[] { "GP", "0 mph", "N", 36, 17, 49, 7, "W", 81, 55, 8, 2 },
                new object[] { gps.EventType, gps.Speed, gps.LatitudeDirection, gps.LatitudeDegrees, gps.LatitudeMinutes, gps.LatitudeSeconds, gps.LatitudeTenths,
                    gps.LongitudeDirection, gps.LongitudeDegrees, gps.LongitudeMinutes, gps.LongitudeSeconds, gps.LongitudeTenths });

            toDriver.Write("<packet id=\"1\"><signal evtype=\"BA\"\r\n");
            Assert.Equal("<nak />", fromDriver.ReadLine());
            Assert.Empty(messages);

            // The packed form, with degrees, minutes and seconds before one dot.
            toDriver.Write("<packet id=\"2\"><gps evtype=\"GP\" event=\"4\"><latitude>N361749.7839</latitude><longitude>W0815508.2552</longitude></gps></packet>\r\n");
            Assert.Equal("<ack />", fromDriver.ReadLine());
            gps = Take(messages);
            Assert.Equal(new object[] { "N", 36, 17, 49, 7, "W", 81, 55, 8, 2 },
                new object[] { gps.LatitudeDirection, gps.LatitudeDegrees, gps.LatitudeMinutes, gps.LatitudeSeconds, gps.LatitudeTenths,
                    gps.LongitudeDirection, gps.LongitudeDegrees, gps.LongitudeMinutes, gps.LongitudeSeconds, gps.LongitudeTenths });
            driver.Close();
        }

        [Fact]
        public void DriverTakesTheSignalThatABinaryElementWraps()
        {
            var messages = new BlockingCollection<XmlMessage>();
            FepXmlDriver driver = new FepXmlDriver("127.0.0.1", Port, true);
            driver.XmlMessageProcessed += (s, e) => messages.Add(e.XmlMessage);
            Accept();

            toDriver.Write("<packet id=\"18460\" sdnis=\"310\" line=\"5\"><binary type=\"0\" length=\"108\"><signal evtype=\"BA\" event=\"1\"><area>101</area></signal></binary></packet>\r\n");
            Assert.Equal("<ack />", fromDriver.ReadLine());
            XmlMessage signal = Take(messages);
            Assert.Equal(new object[] { "18460", "101", 0, 108 }, new object[] { signal.Id, signal.Area, signal.BinaryType, signal.BinaryUnencodedLength });
            driver.Close();
        }

        [Fact]
        public void ReceiverSendsAHeartbeatOnAnIdleLinkAndReportsInboundAndOutboundLines()
        {
            var lines = new BlockingCollection<XmlStringEventArgs>();
            FepXmlReceiver receiver = new FepXmlReceiver("127.0.0.1", Port, true);
            receiver.MessageProcessed += (s, e) => lines.Add(e);
            Accept();

            Assert.Equal("<heartbeat />", fromDriver.ReadLine());
            XmlStringEventArgs outbound = Take(lines);
            Assert.Equal(XmlMessageSource.FepXmlReceiver, outbound.XmlMessageSource);
            Assert.Equal("<heartbeat />", outbound.XmlMessage);

            toDriver.Write("<signal evtype=\"BA\" event=\"1\">\r\n");
            XmlStringEventArgs inbound = Take(lines);
            Assert.Equal(XmlMessageSource.FepXmlDriver, inbound.XmlMessageSource);
            Assert.Equal("<signal evtype=\"BA\" event=\"1\">", inbound.XmlMessage);
            receiver.Close();
        }

        [Fact]
        public void ExampleConnectsToThePeerOnItsCommandLineAndPrintsTheParsedMessages()
        {
            string exe = Path.Combine(Path.GetDirectoryName(new Uri(typeof(FepXmlDriver).Assembly.CodeBase).LocalPath), "FepXmlDriverExample.exe");
            using (Process example = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\" 127.0.0.1 " + Port)
                { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true }))
            {
                Accept();
                toDriver.Write(Packet);
                Assert.Equal("<ack />", fromDriver.ReadLine());
                Assert.StartsWith("Signal Id=10234 SDnis=310 Line=1 CallerId=5551234 EventType=BA Event=1 Area=11 Zone=2", example.StandardOutput.ReadLine());
                Assert.StartsWith("Telemetry Id=10234", example.StandardOutput.ReadLine());
                Assert.StartsWith("Gps Id=10234", example.StandardOutput.ReadLine());
                example.StandardInput.Close();
                Assert.True(example.WaitForExit(15000));
            }
        }

        [Fact]
        public void ConnectNeedsBothHostAndPort()
        {
            TcpConnection connection = new TcpConnection();
            Assert.False(connection.Connect("127.0.0.1", "", 1));
            Assert.Equal("Invalid host name or port number", connection.LastError);
        }

        public void Dispose()
        {
            if (link != null) link.Close();
            peer.Stop();
        }
    }
}
