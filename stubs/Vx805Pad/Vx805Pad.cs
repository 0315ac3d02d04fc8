// Stand-in for the VeriFone Vx805 PIN pad (a device, not rebuilt here). It opens a pseudo-terminal,
// lists it as the serial port /dev/NAME (a link to its slave, and /sys/class/tty/NAME/device/tty),
// and answers the driver's messages as the driver parses them. The cardholder's keypad entries are
// taken one per Z62 PIN request: digits = that PIN, then Enter; CANCEL = the cancel key;
// TIMEOUT = no key until the S07 PIN-entry timer runs out.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace Stubs
{
    public sealed class Vx805Pad : IDisposable
    {
        /// <summary>The test key that every PIN block is encrypted under: double-length TDES, written as K1 K2 K1.</summary>
        public static readonly byte[] TestKey = Convert.FromHexString("0123456789ABCDEF" + "FEDCBA9876543210" + "0123456789ABCDEF");
        public const string SerialNumber = "805-00123456";

        private const byte STX = 0x02, ETX = 0x03, EOT = 0x04, ACK = 0x06, NAK = 0x15, SI = 0x0F, SO = 0x0E;
        private const char FS = (char)0x1C;
        private const int O_RDWR = 2, O_NOCTTY = 0x100;

        private readonly int master;
        private readonly string name;
        private readonly BlockingCollection<string> keypad = new BlockingCollection<string>();
        private MemoryStream frame;
        private bool lrcNext;
        private int pinEntrySeconds = 60;
        private int pinsTaken;
        private bool disposed;

        public string PortName { get; }

        /// <summary>The last PIN request (Z62) received, as its text.</summary>
        public string LastZ62 { get; private set; }

        /// <summary>When set, the pad answers the version and serial number requests with EOT alone.</summary>
        public bool AnswersVersionAndSerialNumberWithEOT { get; set; }

        public Vx805Pad(string name)
        {
            this.name = name;
            master = posix_openpt(O_RDWR | O_NOCTTY);
            if (master < 0 || grantpt(master) != 0 || unlockpt(master) != 0)
            {
                throw new IOException("No pseudo-terminal for the stand-in pad.");
            }
            PortName = "/dev/" + name;
            File.CreateSymbolicLink(PortName, Marshal.PtrToStringAnsi(ptsname(master)));
            Directory.CreateDirectory($"/sys/class/tty/{name}/device/tty");
            new Thread(Serve) { IsBackground = true, Name = "Vx805 stand-in" }.Start();
        }

        /// <summary>Queues a keypad entry for the next PIN request.</summary>
        public void Enter(string keys)
        {
            keypad.Add(keys);
        }

        public void Dispose()
        {
            if (disposed)
            {
                return;
            }
            disposed = true;
            File.Delete(PortName);
            Directory.Delete($"/sys/class/tty/{name}", true);
        }

        private void Serve()
        {
            byte[] buff = new byte[256];
            while (!disposed)
            {
                int n = read(master, buff, buff.Length);
                if (n <= 0)
                {
                    Thread.Sleep(20);   // EIO while the driver has the port closed
                    continue;
                }
                for (int i = 0; i < n; i++)
                {
                    Take(buff[i]);
                }
            }
        }

        private void Take(byte b)
        {
            if (lrcNext)
            {
                byte[] bytes = frame.ToArray();
                byte lrc = Lrc(bytes, bytes.Length);
                frame = null;
                lrcNext = false;
                Write(lrc == b ? ACK : NAK);
                if (lrc == b)
                {
                    Answer(Encoding.ASCII.GetString(bytes, 1, bytes.Length - 2));
                }
            }
            else if (frame != null)
            {
                frame.WriteByte(b);
                lrcNext = b == (frame.GetBuffer()[0] == SI ? SO : ETX);
            }
            else if (b == STX || b == SI)
            {
                frame = new MemoryStream();
                frame.WriteByte(b);
            }
            // anything else outside a frame is the driver's ACK, NAK or EOT to a reply: ignored
        }

        private void Answer(string msg)
        {
            if (AnswersVersionAndSerialNumberWithEOT && (msg.StartsWith("M01") || msg.StartsWith("S95" + FS)))
            {
                Write(EOT);
            }
            else if (msg.StartsWith("M01"))
            {
                Reply("M01" + "VX805-OS 1.0" + FS + "CAM 1.0");
            }
            else if (msg.StartsWith("S95" + FS))
            {
                Reply("S95" + "00" + FS + "10" + SerialNumber);
            }
            else if (msg.StartsWith("Z8"))
            {
                Reply("Z8");
            }
            else if (msg.StartsWith("S07"))
            {
                pinEntrySeconds = int.Parse(msg.Split(FS)[1]);
            }
            else if (msg.StartsWith("Z62."))
            {
                LastZ62 = msg;
                Reply(EnterPIN(msg.Substring(4, msg.IndexOf(FS) - 4)));
            }
            // "11" (connection test) and "72" (cancel) need no more than the ACK
        }

        private string EnterPIN(string pan)
        {
            DateTime timerEnd = DateTime.Now.AddSeconds(pinEntrySeconds);
            if (!keypad.TryTake(out string keys, TimeSpan.FromSeconds(pinEntrySeconds)) || keys == "TIMEOUT")
            {
                TimeSpan left = timerEnd - DateTime.Now;
                Thread.Sleep(left > TimeSpan.Zero ? left : TimeSpan.Zero);
                return "Z6206";
            }
            if (keys == "CANCEL")
            {
                return "Z6203";
            }

            // ISO 9564 format 0: the PIN field XOR the 12 rightmost PAN digits without the check digit
            byte[] block = Convert.FromHexString(("0" + keys.Length.ToString("X") + keys).PadRight(16, 'F'));
            byte[] panField = Convert.FromHexString("0000" + pan.Substring(pan.Length - 13, 12));
            for (int i = 0; i < block.Length; i++)
            {
                block[i] ^= panField[i];
            }
            using TripleDES tdes = TripleDES.Create();
            tdes.Key = TestKey;
            pinsTaken++;
            return "73." + "FFFF98765432" + pinsTaken.ToString("X4") + Convert.ToHexString(tdes.EncryptEcb(block, PaddingMode.None));
        }

        private void Reply(string msg)
        {
            byte[] bytes = Encoding.ASCII.GetBytes((char)STX + msg + (char)ETX + "\0");
            bytes[^1] = Lrc(bytes, bytes.Length - 1);
            write(master, bytes, bytes.Length);
        }

        /// <summary>XOR of the bytes after the start byte, up to the end byte.</summary>
        private static byte Lrc(byte[] bytes, int length)
        {
            byte lrc = 0;
            for (int i = 1; i < length; i++)
            {
                lrc ^= bytes[i];
            }
            return lrc;
        }

        private void Write(byte b)
        {
            write(master, new[] { b }, 1);
        }

        [DllImport("libc", SetLastError = true)] private static extern int posix_openpt(int flags);
        [DllImport("libc", SetLastError = true)] private static extern int grantpt(int fd);
        [DllImport("libc", SetLastError = true)] private static extern int unlockpt(int fd);
        [DllImport("libc", SetLastError = true)] private static extern IntPtr ptsname(int fd);
        [DllImport("libc", SetLastError = true)] private static extern int read(int fd, byte[] buf, nint count);
        [DllImport("libc", SetLastError = true)] private static extern int write(int fd, byte[] buf, nint count);
    }
}
