// Stand-in for the weighing scale, a device these machines lack: it plays the scale's SICS line
// protocol on a TCP port so that the program and the tests have a device to talk to. It parses
// the lines itself and does not use the library, so that it checks the library's classes.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace ScaleStandIn
{
    public class SicsScale
    {
        public const int FormulaCount = 30;
        public const int SlotCount = 11;

        /// <summary>
        /// The load on the pan in grams.
        /// </summary>
        public double Load { get; set; }
        public bool Approved { get; set; }
        public string Version { get; set; } = "1.00.0";
        public int Port { get { return ((IPEndPoint)_listener.LocalEndpoint).Port; } }

        private double _zero;
        private double _tare;
        private string _calibWeight = "0.00 g";
        private volatile bool _calibrating;
        private readonly Dictionary<string, int> _setup = new Dictionary<string, int> { { "M01", 0 }, { "M02", 0 }, { "M03", 0 } };
        private readonly string[,] _formulas = new string[FormulaCount, SlotCount];
        private TcpListener _listener;
        private StreamWriter _writer;

        private double Gross { get { return Load - _zero; } }

        public void Start(string address, int port)
        {
            _listener = new TcpListener(IPAddress.Parse(address), port);
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            _listener.Stop();
        }

        /// <summary>
        /// One client at a time, line by line, until it disconnects.
        /// </summary>
        private void Serve()
        {
            var encoding = new UTF8Encoding(false);
            while (true)
            {
                TcpClient client;
                try
                {
                    client = _listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return;
                }
                using (client)
                using (var reader = new StreamReader(client.GetStream(), encoding))
                {
                    _writer = new StreamWriter(client.GetStream(), encoding) { NewLine = "\r\n", AutoFlush = true };
                    try
                    {
                        string line;
                        while ((line = reader.ReadLine()) != null)
                        {
                            string reply = Answer(line.Trim());
                            if (reply != null)
                            {
                                Send(reply);
                            }
                        }
                    }
                    catch (IOException)
                    {
                    }
                    _calibrating = false;
                }
            }
        }

        private void Send(string line)
        {
            lock (this)
            {
                _writer.WriteLine(line);
            }
        }

        private static string Number(double grams)
        {
            return grams.ToString("0.00", CultureInfo.InvariantCulture);
        }

        public string Answer(string line)
        {
            if (line.StartsWith("RFFORM"))
            {
                return AnswerFormula(line);
            }
            string[] p = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            string command = p.Length > 0 ? p[0] : "";
            switch (command)
            {
                case "S":
                    return "S S " + Number(Gross - _tare) + " g";
                case "TA":
                    return "TA A " + Number(_tare) + " g";
                case "Z":
                    _zero = Load;
                    _tare = 0;
                    return "Z A";
                case "T":
                    _tare = Gross;
                    return "T S " + Number(_tare) + " g";
                case "TAC":
                    _tare = 0;
                    return "TAC A";
                case "REFZEROTARE":
                    if (Gross == 0)
                    {
                        _zero = Load;
                        _tare = 0;
                    }
                    else
                    {
                        _tare = Gross;
                    }
                    return "REFZEROTARE A";
                case "REFOIML":
                    return "REFOIML " + (Approved ? 1 : 0);
                case "M19":
                    if (p.Length != 3)
                    {
                        return "ES";
                    }
                    _calibWeight = p[1] + " " + p[2];
                    return "M19 " + _calibWeight;
                case "C":
                    return AnswerCalibration(p);
                case "I3":
                    return "I3 A \"" + Version + "\"";
                case "M01":
                case "M02":
                case "M03":
                    int value;
                    if (p.Length == 1)
                    {
                        return command + " A " + _setup[command];
                    }
                    // Any integer is stored here, so "M01 99" gives "M01 A"; a real SICS scale
                    // rejects a value it does not support and answers "M01 L".
                    if (p.Length == 2 && int.TryParse(p[1], out value))
                    {
                        _setup[command] = value;
                        return command + " A";
                    }
                    return "ES";
                default:
                    return "ES";
            }
        }

        /// <summary>
        /// "C 1" starts: the scale asks for an empty pan, then for the M19 weight, then
        /// acknowledges. "C" meanwhile cancels.
        /// </summary>
        private string AnswerCalibration(string[] p)
        {
            if (p.Length == 1 && _calibrating)
            {
                _calibrating = false;
                return "C 1 I";
            }
            if (p.Length != 2 || p[1] != "1")
            {
                return "ES";
            }
            _calibrating = true;
            Send("C 1 B");
            new Thread(() =>
            {
                double target = double.Parse(_calibWeight.Split(' ')[0], CultureInfo.InvariantCulture);
                if (_calibWeight.EndsWith("kg"))
                {
                    target *= 1000;
                }
                Send("C 1 \"0.00 g\"");
                if (!WaitForLoad(0))
                {
                    return;
                }
                Send("C 1 \"" + _calibWeight + "\"");
                if (!WaitForLoad(target))
                {
                    return;
                }
                _calibrating = false;
                Send("C 1 A");
            })
            { IsBackground = true }.Start();
            return null;
        }

        private bool WaitForLoad(double grams)
        {
            while (_calibrating && Math.Abs(Load - grams) > 0.005)
            {
                Thread.Sleep(20);
            }
            return _calibrating;
        }

        /// <summary>
        /// Lines are "text CS": CS is two hex digits of the low byte of the byte sum of the text
        /// and the space before CS. Replies are framed the same way.
        /// </summary>
        private string AnswerFormula(string line)
        {
            int cut = line.LastIndexOf(' ');
            if (cut < 0 || line.Length - cut != 3 || Frame(line.Substring(0, cut)) != line)
            {
                return "ES";
            }
            string text = line.Substring(0, cut);
            string[] p = text.Split(new[] { ' ' }, 4);
            int f, k;
            if (p.Length == 2 && (p[1] == "CLRALL" || p[1] == "SAVE"))
            {
                if (p[1] == "CLRALL")
                {
                    Array.Clear(_formulas, 0, _formulas.Length);
                }
                return Frame("RFFORM A");
            }
            if (p.Length >= 3 && p[1] == "POPMSG")
            {
                Console.WriteLine(text.Substring("RFFORM POPMSG ".Length));
                return Frame("RFFORM A");
            }
            if (p.Length < 3 || !int.TryParse(p[1], out f) || !int.TryParse(p[2], out k)
                || f < 0 || f >= FormulaCount || k < 0 || k >= SlotCount)
            {
                return "ES";
            }
            if (p.Length == 4)
            {
                _formulas[f, k] = p[3];
                return Frame("RFFORM A");
            }
            string content = _formulas[f, k];
            return Frame("RFFORM " + f + " " + k + " " + (content == null || content == "END" ? "empty" : content));
        }

        public static string Frame(string text)
        {
            int sum = Encoding.UTF8.GetBytes(text + " ").Sum(b => b);
            return text + " " + ((byte)sum).ToString("X2");
        }
    }

    public static class Program
    {
        /// <summary>
        /// ScaleStandIn.exe [address] [port]; each number typed on the console is the new load in
        /// grams, "q" quits.
        /// </summary>
        public static void Main(string[] args)
        {
            var scale = new SicsScale();
            string address = args.Length > 0 ? args[0] : "127.0.0.1";
            int port = args.Length > 1 ? int.Parse(args[1]) : 4001;
            scale.Start(address, port);
            Console.WriteLine("Scale stand-in on {0}:{1}; type a load in grams, or q to quit.", address, scale.Port);
            string line;
            while ((line = Console.ReadLine()) != null && line.Trim() != "q")
            {
                double load;
                if (double.TryParse(line, NumberStyles.Float, CultureInfo.InvariantCulture, out load))
                {
                    scale.Load = load;
                    Console.WriteLine("Load {0} g", load.ToString(CultureInfo.InvariantCulture));
                }
            }
            scale.Stop();
        }
    }
}
