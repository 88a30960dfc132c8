// Stand-in for the I/O module, a device that is not rebuilt here: it plays a DCON
// digital input module on 127.0.0.1, one command a connection, and keeps per channel
// the DI input and its latched-high and latched-low bits.
// DconModule.exe <port> <address in hex> <diCh>; inputs from standard input: "<channel> 1" or "<channel> 0".
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace LANNOTRA
{
    public class DconModule
    {
        private readonly string address;
        private readonly bool[] input;
        private readonly bool[] latchHigh;
        private readonly bool[] latchLow;
        private readonly TcpListener listener;

        // port 0 takes a free port
        public DconModule(int port, int address, int diCh)
        {
            this.address = address.ToString("X2");
            input = new bool[diCh];
            latchHigh = new bool[diCh];
            latchLow = new bool[diCh];
            listener = new TcpListener(IPAddress.Loopback, port);
        }

        public int Port
        {
            get { return ((IPEndPoint)listener.LocalEndpoint).Port; }
        }

        public void Start()
        {
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            listener.Stop();
        }

        // Turning on latches high, turning off latches low
        public void SetInput(int ch, bool on)
        {
            lock (input)
            {
                if (on && !input[ch])
                    latchHigh[ch] = true;
                if (!on && input[ch])
                    latchLow[ch] = true;
                input[ch] = on;
            }
        }

        #region DCON

        private void Serve()
        {
            try
            {
                while (true)
                {
                    using (TcpClient client = listener.AcceptTcpClient())
                    {
                        try
                        {
                            client.ReceiveTimeout = 1000;
                            NetworkStream stream = client.GetStream();
                            StringBuilder command = new StringBuilder();
                            int b;
                            while ((b = stream.ReadByte()) != -1 && b != '\r')
                                command.Append((char)b);

                            string reply = Answer(command.ToString());
                            if (reply != null)
                            {
                                byte[] bytes = Encoding.ASCII.GetBytes(reply + "\r");
                                stream.Write(bytes, 0, bytes.Length);
                            }
                        }
                        catch (IOException)
                        {
                        }
                    }
                }
            }
            catch (SocketException)
            {
                // stopped
            }
            catch (ObjectDisposedException)
            {
                // stopped
            }
        }

        // Nothing for other addresses
        private string Answer(string command)
        {
            if (command.Length < 3 || command[0] != '$' || command.Substring(1, 2) != address)
                return null;

            lock (input)
            {
                switch (command.Substring(3))
                {
                    case "L1":
                        return "!" + Hex(latchHigh) + "00";
                    case "L0":
                        return "!" + Hex(latchLow) + "00";
                    case "C":
                        Array.Clear(latchHigh, 0, latchHigh.Length);
                        Array.Clear(latchLow, 0, latchLow.Length);
                        return "!" + address;
                    default:
                        return "?" + address;
                }
            }
        }

        // Two hex digits for every 8 channels, highest first, channel 0 the lowest bit
        private static string Hex(bool[] bits)
        {
            StringBuilder hex = new StringBuilder();
            for (int b = (bits.Length + 7) / 8 - 1; b >= 0; b--)
            {
                int value = 0;
                for (int i = 0; i < 8 && b * 8 + i < bits.Length; i++)
                {
                    if (bits[b * 8 + i])
                        value |= 1 << i;
                }
                hex.Append(value.ToString("X2"));
            }
            return hex.ToString();
        }

        #endregion

        public static void Main(string[] args)
        {
            int diCh = int.Parse(args[2]);
            DconModule module = new DconModule(int.Parse(args[0]), int.Parse(args[1], NumberStyles.HexNumber), diCh);
            module.Start();
            Console.WriteLine("DCON module {0}, {1} DI channels, on 127.0.0.1:{2}", module.address, diCh, module.Port);

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                string[] parts = line.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                int ch;
                if (parts.Length == 2 && int.TryParse(parts[0], out ch) && ch >= 0 && ch < diCh && (parts[1] == "1" || parts[1] == "0"))
                    module.SetInput(ch, parts[1] == "1");
                else
                    Console.WriteLine("type <channel> 1 or <channel> 0");
            }
        }
    }
}
