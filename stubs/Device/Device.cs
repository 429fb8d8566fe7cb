/*
 * Stand-in for a DIO24/DIO16 device, which can't be had here: one device that listens on UDP port
 * 8000 and TCP port 5000 and answers the tool's frames. A frame is 01 20 03, its length (bytes
 * 3-4), AppID (5-6), DeviceID (7-8), the command (9-10), the payload from byte 11, and a tail of
 * an XOR byte that makes the frame XOR to zero, the DeviceID, a mark and '@'. It answers the scan
 * and the search broadcast with a device report, Read DSP with its DSP memory, and takes MCU and
 * DSP images segment by segment: over UDP in 500-byte chunks, each acknowledged, over TCP whole.
 * The images it receives are written to files it names on its console; the DSP image becomes
 * the memory that Read DSP returns.
 *
 * Device.exe [--appid 0x2B|0x7C] [--devid 0x0300] [--name DIO24] [--version 0x21]
 *            [--ip 0.0.0.0] [--dsp FILE] [--out DIR]
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace DeviceStub
{
    public class Device
    {
        public const int UdpPort = 8000;
        public const int TcpPort = 5000;
        const int Scan = 0x03, Fault = 0xAA, Success = 0xAB, GotoReset = 0xEE;
        const int ReadyMcu = 0xEF, DoMcu = 0xF0, EndMcu = 0xF1, ReadyDsp = 0xF2, DoDsp = 0xF3, ReadDsp = 0xF4, EndDsp = 0xF5;
        const int SegmentLength = 1024, ChunkData = 470, DspPackages = 322, DspPackageLength = 256;

        public int AppId = 0x2B;
        public int DeviceId = 0x0300;
        public string Name = "DIO24";
        public int Version = 0x21;
        public IPAddress Address = IPAddress.Any;
        public string OutDir = ".";
        public byte[] DspMemory = new byte[DspPackages * DspPackageLength];

        private UdpClient udp;
        private TcpListener tcp;
        // The update in progress: its data command, image and the segment asked for next.
        private int streamCmd;
        private byte[] image;
        private int segments;
        private int expected;
        private byte[] chunked;

        public static void Main(string[] args)
        {
            var device = new Device();
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                string value = args[i + 1];
                switch (args[i])
                {
                    case "--appid": device.AppId = Number(value); break;
                    case "--devid": device.DeviceId = Number(value); break;
                    case "--version": device.Version = Number(value); break;
                    case "--name": device.Name = value; break;
                    case "--ip": device.Address = IPAddress.Parse(value); break;
                    case "--out": device.OutDir = value; break;
                    case "--dsp": device.LoadDsp(File.ReadAllBytes(value)); break;
                }
            }
            device.Start();
            Console.WriteLine("Device AppID 0x{0:X2} DeviceID 0x{1:X4} {2} V{3:X2} on UDP {4} and TCP {5} at {6}",
                device.AppId, device.DeviceId, device.Name, device.Version, UdpPort, TcpPort, device.Address);
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// A decimal number, or a hex one with 0x.
        /// </summary>
        private static int Number(string value)
        {
            return Convert.ToInt32(value, value.StartsWith("0x") ? 16 : 10);
        }

        public void Start()
        {
            udp = new UdpClient(new IPEndPoint(Address, UdpPort)) { EnableBroadcast = true };
            tcp = new TcpListener(Address, TcpPort);
            tcp.Start();
            new Thread(ReceiveUdp) { IsBackground = true }.Start();
            new Thread(AcceptTcp) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            udp.Close();
            tcp.Stop();
        }

        private void LoadDsp(byte[] data)
        {
            DspMemory = new byte[DspPackages * DspPackageLength];
            Array.Copy(data, DspMemory, Math.Min(data.Length, DspMemory.Length));
        }

        private void ReceiveUdp()
        {
            try
            {
                while (true)
                {
                    IPEndPoint from = null;
                    byte[] data = udp.Receive(ref from);
                    Handle(data, reply => udp.Send(reply, reply.Length, from));
                }
            }
            catch (Exception ex) when (ex is SocketException || ex is ObjectDisposedException)
            {
            }
        }

        private void AcceptTcp()
        {
            try
            {
                while (true)
                {
                    TcpClient client = tcp.AcceptTcpClient();
                    new Thread(() => ServeTcp(client)) { IsBackground = true }.Start();
                }
            }
            catch (SocketException)
            {
            }
        }

        /// <summary>
        /// Cuts the stream into frames by their length field. Replies are paced, so that the
        /// tool reads each one on its own.
        /// </summary>
        private void ServeTcp(TcpClient client)
        {
            client.NoDelay = true;
            NetworkStream stream = client.GetStream();
            var pending = new List<byte>();
            var buffer = new byte[4096];
            try
            {
                int n;
                while ((n = stream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    pending.AddRange(buffer.Take(n));
                    while (pending.Count >= 5)
                    {
                        int len = pending[3] * 256 + pending[4];
                        if (pending[0] != 0x01 || pending[1] != 0x20 || pending[2] != 0x03 || len < 16)
                        {
                            pending.RemoveAt(0);
                            continue;
                        }
                        if (pending.Count < len)
                            break;
                        byte[] frame = pending.GetRange(0, len).ToArray();
                        pending.RemoveRange(0, len);
                        Handle(frame, reply =>
                        {
                            stream.Write(reply, 0, reply.Length);
                            Thread.Sleep(20);
                        });
                    }
                }
            }
            catch (Exception ex) when (ex is IOException || ex is ObjectDisposedException)
            {
            }
            client.Close();
        }

        private static int Word(byte[] data, int at)
        {
            return data[at] * 256 + data[at + 1];
        }

        private static int Xor(byte[] data)
        {
            return data.Aggregate(0, (x, b) => x ^ b);
        }

        private void Handle(byte[] f, Action<byte[]> reply)
        {
            // The TCP search's 12-byte broadcast 01 02 00 0C ... FF FF.
            if (f.Length == 12 && f[0] == 0x01 && f[1] == 0x02)
            {
                reply(Report());
                return;
            }
            if (f.Length < 16 || f[0] != 0x01 || f[1] != 0x20 || f[2] != 0x03 || Word(f, 3) != f.Length || f[f.Length - 1] != '@')
                return;
            int app = Word(f, 5), dev = Word(f, f.Length - 4), cmd = Word(f, 9);
            if ((app != AppId && app != 0xFFFF) || (dev != DeviceId && dev != 0xFFFF))
                return;
            lock (this)
            {
                switch (cmd)
                {
                    case Scan:
                        reply(Report());
                        break;
                    case GotoReset:
                        streamCmd = 0;
                        Console.WriteLine("Reset: waiting for an update");
                        break;
                    case ReadyMcu:
                    case ReadyDsp:
                        Begin(cmd, f[11] * 100 + f[12], reply);
                        break;
                    case ReadDsp:
                        for (int i = 0; i < DspPackages; i++)
                        {
                            byte[] package = new byte[2 + DspPackageLength];
                            package[0] = (byte)(i / 100);
                            package[1] = (byte)(i % 100);
                            Array.Copy(DspMemory, i * DspPackageLength, package, 2, DspPackageLength);
                            reply(Frame(ReadDsp, package));
                            Thread.Sleep(5);
                        }
                        break;
                    case DoMcu:
                    case DoDsp:
                        if (cmd != streamCmd)
                            break;
                        if (f.Length == 500)
                            Chunk(f, reply);
                        else // a whole frame over TCP: byte 11 holds the segment index
                            Segment(f, f[11] == (byte)expected ? expected : -1, reply);
                        break;
                }
            }
        }

        /// <summary>
        /// The device report: the name in bytes 11-25 (byte 10 is the low byte of the command)
        /// and the version at byte 29, its two hex digits read as "V2.1".
        /// </summary>
        private byte[] Report()
        {
            byte[] payload = new byte[19];
            byte[] name = Encoding.ASCII.GetBytes(Name);
            Array.Copy(name, payload, Math.Min(name.Length, 15));
            payload[18] = (byte)Version;
            return Frame(Scan, payload);
        }

        private byte[] Frame(int cmd, byte[] payload)
        {
            int len = 16 + payload.Length;
            byte[] f = new byte[len];
            f[0] = 0x01;
            f[1] = 0x20;
            f[2] = 0x03;
            f[3] = (byte)(len / 256);
            f[4] = (byte)(len % 256);
            f[5] = (byte)(AppId / 256);
            f[6] = (byte)(AppId % 256);
            f[7] = f[len - 4] = (byte)(DeviceId / 256);
            f[8] = f[len - 3] = (byte)(DeviceId % 256);
            f[9] = (byte)(cmd / 256);
            f[10] = (byte)(cmd % 256);
            payload.CopyTo(f, 11);
            f[len - 2] = 0xAA;
            f[len - 1] = (byte)'@';
            f[len - 5] = (byte)Xor(f);
            return f;
        }

        /// <summary>
        /// Asks for a segment by its index split in decimal, as the tool reads it.
        /// </summary>
        private byte[] Ask(int cmd, int segment)
        {
            return Frame(cmd, new[] { (byte)(segment / 100), (byte)(segment % 100) });
        }

        private void Begin(int readyCmd, int count, Action<byte[]> reply)
        {
            streamCmd = readyCmd == ReadyMcu ? DoMcu : DoDsp;
            segments = count;
            image = new byte[count * SegmentLength];
            expected = 0;
            chunked = null;
            Console.WriteLine("{0} update of {1} segments begins", readyCmd == ReadyMcu ? "MCU" : "DSP", count);
            reply(Ask(readyCmd, count));
            reply(Ask(streamCmd, 0));
        }

        /// <summary>
        /// One 500-byte chunk: 11-12 the frame length, 13-14 the valid data length, 15 the chunk
        /// count, 16 its index, 17-18 the segment, data from 25. It is acknowledged with its frame
        /// type, index and segment, or refused when its XOR check fails.
        /// </summary>
        private void Chunk(byte[] f, Action<byte[]> reply)
        {
            int total = Word(f, 11), valid = Word(f, 13), count = f[15], part = f[16], segment = Word(f, 17);
            byte[] ack = new byte[9];
            ack[0] = f[9];
            ack[1] = f[10];
            ack[2] = (byte)part;
            ack[7] = f[17];
            ack[8] = f[18];
            if (Xor(f) != 0)
            {
                reply(Frame(Fault, ack));
                return;
            }
            if (part == 0)
                chunked = new byte[total];
            else if (chunked == null)
                return;
            Array.Copy(f, 25, chunked, part * ChunkData, valid);
            reply(Frame(Success, ack));
            if (part == count - 1)
                Segment(chunked, segment, reply);
        }

        /// <summary>
        /// A whole firmware frame: its 1024 data bytes end where the tail begins. The expected
        /// segment is stored and the next one asked for; anything else asks for it again.
        /// </summary>
        private void Segment(byte[] frame, int segment, Action<byte[]> reply)
        {
            if (segment != expected || Xor(frame) != 0)
            {
                reply(Ask(streamCmd, expected));
                return;
            }
            Array.Copy(frame, frame.Length - 5 - SegmentLength, image, segment * SegmentLength, SegmentLength);
            expected++;
            if (expected < segments)
            {
                reply(Ask(streamCmd, expected));
                return;
            }
            bool mcu = streamCmd == DoMcu;
            string file = Path.GetFullPath(Path.Combine(OutDir, mcu ? "MCU.bin" : "DSP.bin"));
            File.WriteAllBytes(file, image);
            Console.WriteLine("{0} image of {1} segments written to {2}", mcu ? "MCU" : "DSP", segments, file);
            if (!mcu)
                LoadDsp(image);
            streamCmd = 0;
            reply(Ask(mcu ? EndMcu : EndDsp, segments));
        }
    }
}
