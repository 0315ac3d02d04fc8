/*
 * Builds one outgoing Vx805 frame as a growing byte array. The constructor stores the start byte,
 * and Append adds single bytes, byte arrays, UTF-8 text or decimal numbers. CalcLRC must run after
 * the last Append and before the frame is written, as SendMsg does. The static VerifyLRC and
 * BytesToAsciiString serve received frames.
 */
using System;
using System.Text;


namespace NORDETRA.IO.Devices
{
    public partial class VerifonePinPadVx805
    {
        public class Vx805Msg
        {
            /// <summary>
            /// Set for PIN requests so SendMsg logs [redacted] instead of the frame contents.
            /// </summary>
            private bool _RedactMsg;

            public Vx805Msg(byte NewByte)
            {
                this.Append(NewByte);
            }

            public bool RedactMsg { get { return _RedactMsg; } set { _RedactMsg = value; } }

            /// <summary>
            /// Starting at index 1, all values up to the end of the buffer
            /// are XORed to a byte.
            /// </summary>
            /// <returns></returns>
            public bool CalcLRC()
            {
                // XOR of every byte after the start byte, end byte included, e.g. STX '7' '2' ETX
                // gives 0x37 ^ 0x32 ^ 0x03 = 0x06; a frame holding only its start byte returns
                // false.
                _LRC = 0;
                if (_SendBuffBytes.Length > 1)
                {
                    for (int X = 1; X <= _SendBuffBytes.Length - 1; X++)
                    {
                        _LRC ^= _SendBuffBytes[X];
                    }
                }
                else
                {
                    return false;
                }
                return true;
            }

            /// <summary>
            /// This function performs a standard VerFone LRC check.
            /// Starting at index 1, all values are XOR'ed up to and including "length"
            /// compare the result to the lrcIN
            /// </summary>
            /// <param name="inputBuff"></param>
            /// <param name="length"></param>
            /// <param name="lrcIN"></param>
            /// <returns></returns>
            public static bool VerifyLRC(byte[] inputBuff, int length, byte lrcIN)
            {
                // Checks bytes 1 through length inclusive, so passing the end byte's index covers
                // the body plus the end byte; an input of one byte or less matches only an LRC of
                // 0.
                byte LRC = 0;
                if (inputBuff.Length > 1)
                {
                    for (int X = 1; X <= length; X++)
                    {
                        LRC ^= inputBuff[X];
                    }
                }
                return LRC == lrcIN;
            }

            private byte _LRC;
            public byte[] LRC
            {
                // Returns a new one-byte array on each call, ready for SerialPort.Write.
                get { return new byte[] { _LRC }; }
            }

            private byte[] _SendBuffBytes = new byte[] { };
            public byte[] SendBuffBytes
            {
                get { return _SendBuffBytes; }
            }

            public void Append(byte NewByte)
            {
                // Each Append resizes and copies the whole array, so building a frame costs one
                // copy per call.
                Array.Resize(ref _SendBuffBytes, _SendBuffBytes.Length + 1);
                _SendBuffBytes[_SendBuffBytes.Length - 1] = NewByte;
            }//end of "AppendByte"

            public void Append(byte[] NewBytes)
            {
                int j = _SendBuffBytes.Length;
                int length = j + NewBytes.Length;
                Array.Resize(ref _SendBuffBytes, length);
                int count = 0;
                for (int I = j; I <= length - 1; I++)
                {
                    _SendBuffBytes[I] = NewBytes[count];
                    count++;
                }
            }//end of "AppendBytes"
            /// <summary>
            /// This is UTF-8 despite the field name; ASCII text encodes the same way, but other
            /// characters take several bytes.
            /// </summary>
            private static UTF8Encoding ascii = new UTF8Encoding();
            public void Append(string NewText)
            {
                byte[] TempArray = ascii.GetBytes(NewText);
                if (TempArray != null)
                {
                    this.Append(TempArray);
                }
            }//end of "AppendString"

            public void Append(Int32 NewValue)
            {
                // Appends the number as decimal text, e.g. 12 adds the bytes of "12".
                byte[] TempArray = ascii.GetBytes(NewValue.ToString());
                if (TempArray != null)
                {
                    this.Append(TempArray);
                }
            }//end of "AppendString"

            public static string BytesToAsciiString(byte[] source, int index, int count)
            {
                return ascii.GetString(source, index, count);
            }

            public override string ToString()
            {
                return ascii.GetString(_SendBuffBytes, 0, _SendBuffBytes.Length);
            }
        }
    }
}
