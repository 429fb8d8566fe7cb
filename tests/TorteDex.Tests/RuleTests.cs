/*
 * Checks rules that the tool's communication and settings code depends on. These cover reading the
 * shipped Setting.ini and a missing file, the watcher's timed event and its stop, packet counts
 * and per-model firmware slots, and fixed-length text fields. They also cover error paths in the
 * UDP broadcaster and TCP link: a throwing handler, reconnects and silent closes. Each test builds
 * its own objects and loopback sockets; FreePort and the port-0 probes take ports the OS has free
 * at that moment.
 */
using CommLibrary;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace TorteDex.Tests
{
    /// <summary>
    /// The rules and error paths that the tool's tasks rest on.
    /// </summary>
    public class RuleTests
    {
        [Fact]
        public void Shipped_Setting_ini_gives_what_the_windows_read()
        {
            var ini = new IOOperationINI(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Setting.ini"));
            Assert.True(ini.ExistINIFile());
            // UpdateProgress.load_firmwareFile converts every checksum as hex and IsChecked as a number.
            foreach (string key in LConst.KEY_CODISM)
                Convert.ToByte(ini.IniReadValue(LConst.INI_CHECKED_Section, key), 16);
            // Convert.ToInt32 throws unless IsChecked is integer text.
            Convert.ToBoolean(Convert.ToInt32(ini.IniReadValue(LConst.INI_CHECKED_Section, LConst.INI_KEY_ISCHECKED)));
            foreach (int i in new[] { 0, 1, 6, 9, 15, 16, 17 })
                Assert.StartsWith("V", ini.IniReadValue(LConst.INI_Firmware_Section, LConst.KEY_MCUVerS[i]));
            Assert.NotEmpty(ini.IniReadValue(LConst.INI_sec, "Title"));

            Assert.Equal("", ini.IniReadValue(LConst.INI_sec, "NoSuchKey"));
            var missing = new IOOperationINI(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "NoSuch.ini"));
            Assert.False(missing.ExistINIFile());
            Assert.Equal("", missing.IniReadValue(LConst.INI_sec, "Title"));
        }

        [Fact]
        public void Watcher_raises_a_bounded_number_of_times_until_stopped()
        {
            var armed = new CUDPWatcher(2, 1) { appID = 0x2B, devID = 0x0300 };
            var stopped = new CUDPWatcher(2, 1);
            var raised = new ConcurrentQueue<string>();
            // Each firing records isError together with the app and device IDs: 0x2B = 43 and
            // 0x0300 = 768.
            armed.onUDPWahterEventChange += (app, dev) => raised.Enqueue(armed.isError + " " + app + " " + dev);
            stopped.onUDPWahterEventChange += (app, dev) => raised.Enqueue("stopped");

            armed.runWahter();
            stopped.runWahter();
            // Stopping straight after starting must keep this watcher from ever firing, so no
            // "stopped" entry may appear.
            stopped.stopWatcher();
            Thread.Sleep(3500);

            // After 3.5 s, the armed watcher must have fired exactly twice, each time with isError
            // true and its IDs. ConcurrentQueue enumerates in enqueue order.
            Assert.Equal(new[] { "True 43 768", "True 43 768" }, raised);
        }

        [Fact]
        public void Packet_counts_and_the_firmware_slot_of_each_device()
        {
            // Counts round up to whole packets: exactly Max_UDPData fits in 1, and one byte more
            // needs 2.
            Assert.Equal(1, LConst.gPKCount(LConst.Max_UDPData));
            Assert.Equal(2, LConst.gPKCount(LConst.Max_UDPData + 1));
            Assert.Equal(3, LConst.gPKCount(LConst.Firmware_TransLen));
            // App IDs 0x2B and 0x7C both map to the DS flag.
            Assert.Equal(LConst.DS, LConst.getEX_MCU_FlagByAppID(0x2B));
            Assert.Equal(LConst.DS, LConst.getEX_MCU_FlagByAppID(0x7C));
            // The flag indexes the file name and the settings keys of the same model.
            int rfm = LConst.getEX_MCU_FlagByAppID(AppIDList.AP_DRANOVEX_64RFM);
            int rpm = LConst.getEX_MCU_FlagByAppID(AppIDList.AP_DRANOVEX_64RPM);
            Assert.Equal(new[] { LConst.RFM_MCU_Firmware_Name, "RFM_Ver", "RFM_Ecode" }, new[] { LConst.FIRMWARE_Files[rfm], LConst.KEY_MCUVerS[rfm], LConst.KEY_CODISM[rfm] });
            Assert.Equal(new[] { LConst.RPM_MCU_Firmware_Name, "RPM_Ver", "RPM_Ecode" }, new[] { LConst.FIRMWARE_Files[rpm], LConst.KEY_MCUVerS[rpm], LConst.KEY_CODISM[rpm] });
        }

        [Fact]
        public void Text_field_is_Len_bytes_with_trailing_spaces_zeroed()
        {
            // Only the first four bytes, "AB  ", are kept, and the two trailing spaces become
            // 0x00.
            Assert.Equal(new byte[] { 0x41, 0x42, 0x00, 0x00 }, Byte_Str_Change.StringToBytes("AB  CD", 4));
            // Two-byte characters: three characters, six bytes.
            Assert.Equal(new byte[] { 0xD6, 0xD0, 0xCE, 0xC4 }, Byte_Str_Change.StringToBytes("\u4E2D\u6587A", 4));
            // Ten bytes of text are still cut to the first four.
            Assert.Equal(new byte[] { 0xD6, 0xD0, 0xCE, 0xC4 }, Byte_Str_Change.StringToBytes("\u4E2D\u6587\u4E2D\u6587\u4E2D", 4));
        }

        /// <summary>
        /// The OS assigns a free port to the probe, which then releases it. Another socket could
        /// take the port before the caller binds it.
        /// </summary>
        private static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        [Fact]
        public void Search_broadcaster_outlives_a_failed_datagram_and_frees_its_port()
        {
            int port = FreePort();
            var broadcaster = new Udp_Broadcast("127.0.0.1", port, 9);
            var received = new BlockingCollection<byte>();
            // The handler records each byte and throws on datagram 1. Receiving must go on, so
            // datagram 2 still arrives.
            broadcaster.Rec_D_Handler = (ip, data) => { received.Add(data[0]); if (data[0] == 1) throw new InvalidOperationException(); };
            broadcaster.Begin_Receive();
            using (var device = new UdpClient(new IPEndPoint(IPAddress.Parse("127.0.0.2"), 0)))
            {
                device.Send(new byte[] { 1 }, 1, new IPEndPoint(IPAddress.Loopback, port));
                Assert.True(received.TryTake(out byte first, 2000));
                device.Send(new byte[] { 2 }, 1, new IPEndPoint(IPAddress.Loopback, port));
                Assert.True(received.TryTake(out byte second, 2000));
                Assert.Equal(2, second);
            }

            broadcaster.Close();
            // Building a second broadcaster on the same port right after Close checks that the
            // port was given back.
            new Udp_Broadcast("127.0.0.1", port, 9).Close();
        }

        [Fact]
        public void TCP_link_raises_its_disconnect_only_for_a_real_one()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var link = new TCP_Comm_Client(IPAddress.Loopback, ((IPEndPoint)listener.LocalEndpoint).Port);
            var connected = new SemaphoreSlim(0);
            var disconnected = new SemaphoreSlim(0);
            // Every successful connect, including each reconnect, releases connected once.
            link.Connect_Handle_Event += c => connected.Release();
            link.DisConnect_Event += () => disconnected.Release();

            link.TCP_BeginConnect();
            Assert.True(connected.Wait(3000));
            // A reconnect replaces the socket under a pending read.
            link.RE_Connect();
            Assert.True(connected.Wait(3000));
            // A close without event, then a reconnect, then a real close.
            link.TCP_Close_Without_Event();
            link.RE_Connect();
            Assert.True(connected.Wait(3000));
            // The 300 ms pause gives any late disconnect callback time to show up. Neither the
            // silent close nor the reconnects may release disconnected.
            Thread.Sleep(300);
            Assert.Equal(0, disconnected.CurrentCount);
            // Only this close must raise DisConnect_Event.
            link.TCP_Close();
            Assert.True(disconnected.Wait(3000));
            listener.Stop();
        }

        [Fact]
        public void TCP_link_reconnect_outlives_the_attempt_it_replaces()
        {
            // A listen queue that is full leaves a connect pending.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            // The listen backlog is 1, and the two filler sockets below take up the queue.
            listener.Start(1);
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            var fillers = new List<Socket>();
            for (int i = 0; i < 2; i++)
            {
                var filler = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                filler.Connect(IPAddress.Loopback, port);
                fillers.Add(filler);
            }
            var link = new TCP_Comm_Client(IPAddress.Loopback, port);
            var connected = new SemaphoreSlim(0);
            int disconnects = 0;
            link.Connect_Handle_Event += c => connected.Release();
            link.DisConnect_Event += () => Interlocked.Increment(ref disconnects);

            // The first attempt stays pending, and RE_Connect replaces it 200 ms later.
            link.TCP_BeginConnect();
            Thread.Sleep(200);
            link.RE_Connect();
            Thread.Sleep(200);
            // Accepting both fillers makes room, so the link's pending connect can complete.
            listener.AcceptSocket();
            listener.AcceptSocket();

            Assert.True(connected.Wait(5000));
            Thread.Sleep(500);
            // The replaced attempt must not raise a disconnect.
            Assert.Equal(0, disconnects);
            // Only the new socket connects; no replaced attempt is left running.
            listener.AcceptSocket();
            Thread.Sleep(300);
            // Pending is false only if nothing beyond the fillers and the link's one socket
            // reached the queue.
            Assert.False(listener.Pending());
            link.TCP_Close_Without_Event();
            fillers.ForEach(filler => filler.Close());
            listener.Stop();
        }

        [Fact]
        public void Device_name_keeps_only_printable_bytes()
        {
            var info = new DeviceInfo { DeviceNameData = new byte[] { 0x03, (byte)'D', (byte)'I', (byte)'O', (byte)'_', (byte)'1', (byte)'6', 0x00, 0xFF, (byte)'.' } };
            // 0x03, 0x00 and 0xFF each become a space, printable bytes are kept, and the result
            // stays 10 characters long.
            Assert.Equal(" DIO_16  .", info.getDeviceName());
        }
    }
}
