using CommLibrary;
using DeviceStub;
using Multiple_NIC_Lib;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Xunit;

// The search and the links wait on pool threads, so the test classes run one after the other.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TorteDex.Tests
{
    /// <summary>
    /// xUnit builds this once for EndToEndTests through IClassFixture and disposes it after the
    /// class's last test, so the device is started before any test sends to it.
    /// </summary>
    public class DeviceFixture : IDisposable
    {
        public readonly Device Device = new Device();

        public DeviceFixture()
        {
            Device.Start();
        }

        public void Dispose()
        {
            Device.Stop();
        }
    }

    /// <summary>
    /// The tool's tasks end to end, through the parts beneath the windows, against the device
    /// stand-in on this machine's loopback card.
    /// </summary>
    public class EndToEndTests : IClassFixture<DeviceFixture>
    {
        /// <summary>
        /// Reads a big-endian 16-bit value from the bytes at `at` and `at + 1`. For example, 0x03
        /// then 0x00 gives 3 * 256 + 0 = 768, which is 0x0300. The caller must keep `at + 1` inside
        /// the array.
        /// </summary>
        private static int Word(byte[] data, int at)
        {
            return data[at] * 256 + data[at + 1];
        }

        /// <summary>
        /// XORs every byte into a running value that starts at 0. A frame whose checksum byte
        /// balances the rest gives 0, and an empty sequence also gives 0.
        /// </summary>
        private static int Xor(IEnumerable<byte> data)
        {
            return data.Aggregate(0, (x, b) => x ^ b);
        }

        /// <summary>
        /// What MainWindow.DataReceive, convertData and iread_newDevice take from a report.
        /// </summary>
        private static void AssertDeviceReport(byte[] report)
        {
            // The checks below read up to index 29, the version byte, so a shorter report would
            // fail with an index error instead of a clear assertion.
            Assert.True(report.Length >= 30);
            // Bytes 3-4 carry the whole report length, header and terminator included.
            Assert.Equal(report.Length, Word(report, 3));
            Assert.Equal((byte)'@', report.Last());
            Assert.Equal(LConst.F_ScanDeviceID, Word(report, 9));
            // Bytes 5-6 hold the app ID (0x2B) and bytes 7-8 the device ID (0x0300), the same
            // layout the firmware frames use.
            Assert.Equal(0x2B, Word(report, 5));
            Assert.Equal(0x0300, Word(report, 7));
            // The name field is the 16 bytes from index 10. Trim drops the spaces that
            // getDeviceName puts in place of unprintable bytes, as the last RuleTests case shows.
            var info = new DeviceInfo { DeviceNameData = report.Skip(10).Take(16).ToArray() };
            Assert.Equal("DIO24", info.getDeviceName().Trim());
            // The version byte is printed as two hex digits joined by a dot. For example, 0x21
            // gives "21", which becomes "V2.1".
            Assert.Equal("V2.1", string.Concat("V", report[29].ToString("X2")[0].ToString(), ".", report[29].ToString("X2")[1].ToString()));
        }

        [Fact]
        public void Scan_over_UDP_brings_the_device_report()
        {
            // Both shared instances are set up before netUdpClient is used.
            Multiple_NIC_Scaner.Share_Multiple_NIC_Scaner();
            NetUdpClient.shareClient();
            NetUdpClient.netUdpClient.ReceiveMulticast("127.0.0.1");
            var received = new BlockingCollection<byte[]>();
            // A handler that fails on the first report does not end receiving.
            bool failed = false;
            // This first handler throws only once. The scan is sent twice so that a report can
            // still reach the second handler after the one the first handler failed on.
            NetUdpClient.netUdpClient.DataReceiveEvent += (ip, data, async, model) => { if (!failed) { failed = true; throw new InvalidOperationException(); } };
            NetUdpClient.netUdpClient.DataReceiveEvent += (ip, data, async, model) => received.Add(data);

            CMDSender.sendCMD_scanDevicesID(NetUdpClient.netUdpClient);
            CMDSender.sendCMD_scanDevicesID(NetUdpClient.netUdpClient);

            // TryTake waits up to 5 s. If it returns false, the test fails.
            Assert.True(received.TryTake(out byte[] report, 5000));
            AssertDeviceReport(report);
        }

        [Fact]
        public void TCP_search_step_brings_the_device_report()
        {
            var link = new TCP_Comm_Client(IPAddress.Loopback, 5000);
            var received = new BlockingCollection<byte[]>();
            // Zero-length data is skipped so only real reports are queued.
            link.Rec_Data_Handle += (ip, data, res, model) => { if (data.Length > 0) received.Add(data); };
            link.TCP_BeginConnect();

            link.Send(CMDSender.CMD_scanDevicesID());

            Assert.True(received.TryTake(out byte[] report, 5000));
            // The link is closed without its disconnect event before asserting, so a failed check
            // does not leave it open.
            link.TCP_Close_Without_Event();
            AssertDeviceReport(report);
        }

        [Fact]
        public void Search_over_TCP_keeps_the_replies_of_two_devices_apart()
        {
            // Two devices on their own loopback addresses answer the info request at the same
            // time, each reply in two halves.
            var search = new Device_Search_Udp_Broadcast_TCP("127.0.0.1", 0, 9);
            var probe = new TcpListener(IPAddress.Parse("127.0.0.2"), 0);
            probe.Start();
            search.TCP_Port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            search.Get_Base_Info_BS = CMDSender.CMD_scanDevicesID();
            var received = new BlockingCollection<string>();
            // Each frame is recorded with its sender's address, so a reply credited to the wrong
            // device does not match.
            search.Datas_Handler += (data, ip) => received.Add(ip + " " + BitConverter.ToString(data));
            var replies = new Dictionary<string, byte[]>();
            var listeners = new List<TcpListener>();
            // Both device threads meet at the barrier before each send, so the two first halves go
            // out together and then the two second halves. SignalAndWait gives up after 3 s and
            // the thread carries on.
            var both = new System.Threading.Barrier(2);
            foreach (string ip in new[] { "127.0.0.2", "127.0.0.3" })
            {
                // This is a 16-byte reply: bytes 3-4 are 0x0010 = 16, it ends with 0x40 ('@'), and
                // byte 8 is 0x02 or 0x03 from the address's ninth character. That keeps the two
                // replies different.
                byte[] reply = { 0x01, 0x20, 0x03, 0x00, 0x10, 0x00, 0x2B, 0x03, ip[8] == '2' ? (byte)0x02 : (byte)0x03, 0x00, 0x03, 0x11, 0x22, 0x33, 0x44, 0x40 };
                replies[ip] = reply;
                var listener = new TcpListener(IPAddress.Parse(ip), search.TCP_Port);
                listener.Start();
                listeners.Add(listener);
                System.Threading.Tasks.Task.Factory.StartNew(() =>
                {
                    Socket device = listener.AcceptSocket();
                    // The device reads the request, up to 64 bytes, before it answers.
                    device.Receive(new byte[64]);
                    both.SignalAndWait(3000);
                    device.Send(reply, 0, 8, SocketFlags.None);
                    both.SignalAndWait(3000);
                    // The 50 ms pause sends the second half as a separate piece, so the search
                    // must join the halves.
                    System.Threading.Thread.Sleep(50);
                    device.Send(reply, 8, 8, SocketFlags.None);
                }, System.Threading.Tasks.TaskCreationOptions.LongRunning);
                search.Device_Base_List.Add(new Device_Base_Class { IP = ip });
            }

            search.Start_Search(new byte[] { 0x00 });

            var got = new List<string>();
            // The loop stops after two frames, or when no frame arrives for 8 s.
            while (got.Count < 2 && received.TryTake(out string frame, 8000))
                got.Add(frame);
            search.UDP_Broadcast.Close();
            listeners.ForEach(listener => listener.Stop());
            // Both sides are sorted, so arrival order does not matter. Each reply must arrive
            // whole and tagged with its own address.
            Assert.Equal(replies.Select(r => r.Key + " " + BitConverter.ToString(r.Value)).OrderBy(f => f), got.OrderBy(f => f));
        }

        /// <summary>
        /// Cuts a frame as UpdateProgress.SendCutData does: 470-byte pieces, each in a 500-byte
        /// GetCutData chunk.
        /// </summary>
        private static List<byte[]> Cut(byte[] frame, int cmd, int segment)
        {
            var chunks = new List<byte[]>();
            // For a 1041-byte frame, the parts start at 0, 470 and 940, giving pieces of 470, 470
            // and 101 bytes.
            for (int part = 0; part * 470 < frame.Length; part++)
            {
                byte[] piece = frame.Skip(part * 470).Take(470).ToArray();
                chunks.Add(CMDSender.GetCutData(new CMDSender.CutInfo
                {
                    _DeviceProvision = new DeviceInfo(0x2B, 0x0300),
                    TotalLength = frame.Length,
                    PackageCount = LConst.gPKCount(frame.Length),
                    CMD = cmd,
                    pk1024_index = segment,
                    PartIndex = part,
                    curValidPackageLength = piece.Length,
                    Data = piece,
                }));
            }
            return chunks;
        }

        [Fact]
        public void Firmware_segments_are_framed_and_cut_for_the_device()
        {
            // 1024 bytes with the pattern i * 7, which wraps modulo 256 in the byte cast.
            byte[] data = Enumerable.Range(0, 1024).Select(i => (byte)(i * 7)).ToArray();
            var mcu = new Command(LConst.Firmware_TransLen, CommConst.FW_oldframes) { APP_ID = 0x2B, Device_ID = 0x0300 };
            var dsp = new Command(LConst.Firmware_TransLen, CommConst.FW_DSP_BIN_DATA) { APP_ID = 0x2B, Device_ID = 0x0300 };
            byte[] mcuFrame = mcu.getPackage_withDataArray_HeaderMCU(data);
            byte[] tcpFrame = mcu.getPackage_withDataArray_HeaderMCU_WithIndex(data, 9);
            byte[] dspFrame = dsp.getPackage_withDataArray_Header_DSP(new CMDSender.CutInfo { pk1024_index = 7 }, data);

            foreach (byte[] frame in new[] { mcuFrame, tcpFrame, dspFrame })
            {
                // 1041 bytes = a 12-byte header, 1024 data bytes, one byte at index 1036, and a
                // 4-byte tail.
                Assert.Equal(1041, frame.Length);
                // Bytes 3-4 are 0x0411 = 1041, followed by app ID 0x2B and device ID 0x0300.
                Assert.Equal(new byte[] { 0x01, 0x20, 0x03, 0x04, 0x11, 0x00, 0x2B, 0x03, 0x00 }, frame.Take(9));
                Assert.Equal(0, Xor(frame));
                Assert.Equal(data, frame.Skip(12).Take(1024));
                Assert.Equal(new byte[] { 0x03, 0x00, LConst.UTRAL_MultiCommand, LConst.UTRAL_End }, frame.Skip(1037));
            }
            // The command word at bytes 9-10 is the only header field that differs between the MCU
            // and DSP frames.
            Assert.Equal(LConst.CMD_MCU_DO_PROGRAM, Word(mcuFrame, 9));
            Assert.Equal(LConst.CMD_DSP_DO_PROGRAM, Word(dspFrame, 9));
            // Byte 11 carries the segment index passed in, 9 for the TCP frame and 7 in the DSP
            // CutInfo.
            Assert.Equal(9, tcpFrame[11]);
            Assert.Equal(7, dspFrame[11]);

            List<byte[]> chunks = Cut(dspFrame, CommConst.FW_DSP_BIN_DATA, 7);
            // 1041 bytes in 470-byte pieces make 3 chunks.
            Assert.Equal(3, chunks.Count);
            var joined = new List<byte>();
            for (int part = 0; part < chunks.Count; part++)
            {
                byte[] chunk = chunks[part];
                Assert.Equal(LConst.Max_UDPK, chunk.Length);
                Assert.Equal(0, Xor(chunk));
                Assert.Equal(LConst.Max_UDPK, Word(chunk, 3));
                Assert.Equal(LConst.CMD_DSP_DO_PROGRAM, Word(chunk, 9));
                Assert.Equal(1041, Word(chunk, 11));
                // Byte 15 is the package count, byte 16 the part index, and bytes 17-18 the
                // segment index.
                Assert.Equal(3, chunk[15]);
                Assert.Equal(part, chunk[16]);
                Assert.Equal(7, Word(chunk, 17));
                Assert.Equal(0x0300, Word(chunk, 496));
                // The data starts at byte 25 and runs for the piece length: 470 + 470 + 101 bytes
                // rebuild the 1041-byte frame.
                joined.AddRange(chunk.Skip(25).Take(Word(chunk, 13)));
            }
            Assert.Equal(dspFrame, joined);
        }

        [Fact]
        public void Pictures_load_from_lib_padded_to_whole_segments()
        {
            // The path is built with a backslash separator and a lib folder under the test
            // binaries.
            string lib = AppDomain.CurrentDomain.BaseDirectory + "lib\\";
            Directory.CreateDirectory(AppDomain.CurrentDomain.BaseDirectory + "lib");
            byte[] first = Enumerable.Range(0, 1500).Select(i => (byte)i).ToArray();
            // The first picture is 1500 bytes and the second exactly 1024; the third is never
            // written.
            File.WriteAllBytes(lib + LConst.m_PICAray[0], first);
            File.WriteAllBytes(lib + LConst.m_PICAray[1], new byte[1024]);

            string messages = XData.gi.loadAllPictures().ToString();

            Assert.StartsWith("Loading picture 1 sucessfully!\nLoading picture 2 sucessfully!\nThe picture 3 does'nt exist.\n", messages);
            Assert.Equal("Invalid picture index 11", XData.gi.loadPicture_fromFile(LConst.Max_RPM700PIC));
            // Segments are whole 1024-byte blocks rounded up: 1500 bytes gives 2 and 1024 gives 1.
            Assert.Equal(2, XData.gi.m_total1024_RPMPicSegNum[0]);
            Assert.Equal(1, XData.gi.m_total1024_RPMPicSegNum[1]);
            // pk1024TotalNum reports the segment count of the picture chosen here.
            XData.gi.PicSelindex = 0;
            Assert.Equal(2, XData.gi.pk1024TotalNum);
            // Segment 1 of picture 0 holds bytes 1024-1499, which is 476 bytes. The rest of the
            // returned block is padded with 0xFF.
            byte[] second = XData.gi.getArayDataOfR700RPM_Pic(0, 1);
            Assert.Equal(first.Skip(1024), second.Take(476));
            Assert.All(second.Skip(476), b => Assert.Equal(0xFF, b));
        }
    }
}
