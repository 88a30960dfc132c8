/*
 * Builds DCON latch commands from the module's address written as two hex digits, sends each over
 * a fresh TCP connection through Send, and checks a reply's framing before decoding it.
 * ReadDILatch and ClearDILatch return 0 on success, -1 when the connection fails or no reply
 * arrives, and -2 when a reply has the wrong form.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Text;

namespace LANNOTRA
{
    // Speaks DCON ASCII to the module over TCP, one connection a command
    public static class DIOProtocol
    {
        private const int timeout = 1000;   // ms

        #region DI latch

        // latchType 1: latched high ($AAL1), 0: latched low ($AAL0)
        public static short ReadDILatch(CIO io, ref CmdDebug cmdLog, int latchType, ref uint time, byte[] check)
        {
            // Cleared first, so every failing return leaves all entries at zero.
            Array.Clear(check, 0, check.Length);
            Stopwatch watch = Stopwatch.StartNew();
            string reply = Send(io, "$" + io.module.address.ToString("X2") + "L" + latchType);
            // The time covers connecting, sending and waiting for the reply.
            time = (uint)watch.ElapsedMilliseconds;

            if (reply == null)
                return -1;

            // ! + two hex digits for every 8 channels, highest first + 00
            int digits = (io.module.diCh + 7) / 8 * 2;
            // With 16 channels digits is 4, so a valid reply such as "!020800" is 7 characters
            // long; 5 channels round up to 2 digits.
            if (reply.Length != digits + 3 || reply[0] != '!' || !reply.EndsWith("00"))
                return -2;

            // i / 4 picks a digit counted from the right and i % 4 a bit in it: for data "0208",
            // channel 3 is bit 3 of '8' and channel 9 is bit 1 of '2', both 1.
            string data = reply.Substring(1, digits);
            foreach (char c in data)
            {
                if (!Uri.IsHexDigit(c))
                    return -2;
            }

            // channel 0 is the lowest bit of the last digit
            for (int i = 0; i < check.Length; i++)
                check[i] = (byte)((Uri.FromHex(data[digits - 1 - i / 4]) >> (i % 4)) & 1);

            return 0;
        }

        public static short ClearDILatch(CIO io, ref CmdDebug cmdLog)
        {
            string address = io.module.address.ToString("X2");
            string reply = Send(io, "$" + address + "C");

            if (reply == null)
                return -1;
            // The module acknowledges a clear by echoing its own address; any other reply, such as
            // "?" and the address, gives -2.
            return (short)(reply == "!" + address ? 0 : -2);
        }

        #endregion

        #region Common Function

        // Returns the reply without its carriage return, or null when none comes
        private static string Send(CIO io, string command)
        {
            try
            {
                using (TcpClient client = new TcpClient())
                {
                    // Bounds each read but not Connect; a read that times out throws IOException,
                    // which is caught below as no reply.
                    client.ReceiveTimeout = timeout;
                    client.Connect(io.host, io.port);

                    NetworkStream stream = client.GetStream();
                    byte[] bytes = Encoding.ASCII.GetBytes(command + "\r");
                    stream.Write(bytes, 0, bytes.Length);

                    StringBuilder reply = new StringBuilder();
                    int b;
                    while ((b = stream.ReadByte()) != -1 && b != '\r')
                        reply.Append((char)b);

                    // A connection closed before any byte arrives, as for a command to another
                    // address, also counts as no reply.
                    return reply.Length > 0 ? reply.ToString() : null;
                }
            }
            catch (SocketException)
            {
                return null;
            }
            catch (IOException)
            {
                return null;
            }
        }

        #endregion
    }
}
