/*
 * Holds the settings for one serial port: port name, baud rate, parity, data bits and stop bits.
 * It also offers static lists of the choices to pick from. ToString writes the settings as
 * "name:baud,parity,data,stop". Parse reads a string of that shape, where every part after the
 * name may be left out. The defaults are 9600 baud, no parity, 8 data bits and one stop bit.
 */
using System;
using System.IO.Ports;
using System.Xml.Serialization;

namespace GarvaNor
{
    //串口考虑
    [Serializable]
    public class ComSettings : NotifyPropertyChanged
    {
        string _portName;
        /// <summary>
        /// Reads the port names from the system on every access, so the list shows ports added or
        /// removed since the last read.
        /// </summary>
        [XmlIgnore]
        public static string[] ComPorts => System.IO.Ports.SerialPort.GetPortNames();

        public string PortName
        {
            get { return _portName; }
            // Only a real change calls NotifyChanged, so setting the same name again raises
            // nothing.
            set { if (_portName != value) { _portName = value; NotifyChanged("PortName"); } }
        }
        private int _baudrate = 9600;
        /// <summary>
        /// The get-only initializer builds this array once, and every reader gets that same
        /// instance. Parities, DataBitses and StopBitses each build a new array on every read.
        /// </summary>
        [XmlIgnore]
        public static int[] Baudrates { get; } = { 1200, 2400, 4800, 9600, 19200, 38400, 57600, 115200, 230000, 230400 };
        public int Baudrate
        {
            get { return _baudrate; }
            set { if (_baudrate != value) { _baudrate = value; NotifyChanged("Baudrate"); } }
        }
        /// <summary>
        /// Left unset, this is Parity.None, the zero value of the enum.
        /// </summary>
        private Parity _parity;
        [XmlIgnore]
        public static Parity[] Parities => new[] { Parity.None, Parity.Odd, Parity.Even, Parity.Space, Parity.Mark };
        public Parity Parity
        {
            get { return _parity; }
            set { SetValue(ref _parity, value); }
        }
        private int _dataBits = 8;
        [XmlIgnore]
        public static int[] DataBitses => new[] { 8, 7, 6 };
        public int DataBits
        {
            get { return _dataBits; }
            set { SetValue(ref _dataBits, value); }
        }
        private StopBits _stopBits = StopBits.One;
        [XmlIgnore]
        public static StopBits[] StopBitses => new[] { StopBits.One, StopBits.Two, StopBits.OnePointFive };
        public StopBits StopBits
        {
            get { return _stopBits; }
            set { SetValue(ref _stopBits, value); }
        }

        public override string ToString()
        {
            // With the defaults and PortName "COM3" this gives "COM3:9600,None,8,One".
            return $"{PortName}:{Baudrate},{Parity},{DataBits},{StopBits}";
        }

        public static ComSettings Parse(string param)
        {
            // Null, empty or whitespace-only input gives no parts and throws. Empty pieces are
            // dropped, so "COM3::9600" still reads 9600 as the second part. Any part after the
            // second colon is ignored.
            var ss = param?.Trim().Split(new[] { ':' }, StringSplitOptions.RemoveEmptyEntries);
            if (ss == null || ss.Length < 1)
                throw new ArgumentException("Net param error: " + param);
            var com = new ComSettings { PortName = ss[0] };
            if (ss.Length > 1)
            {
                // The fields are read by position. Empty entries are dropped, so "9600,,8" shifts
                // "8" into the parity slot. That slot then falls to None, and DataBits keeps its
                // default of 8.
                var rest = ss[1].Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                for (int i = 0; i < rest.Length; i++)
                {
                    var a = rest[i];
                    switch (i)
                    {
                        case 0:
                            // int.Parse throws FormatException on text such as "fast", so the
                            // whole Parse call fails.
                            com.Baudrate = int.Parse(a);
                            break;
                        case 1:
                            // Parity is matched without regard to case, by full name or by first
                            // letter. "E" and "even" both give Even.
                            switch (a.ToLower())
                            {
                                case "n":
                                case "none":
                                    com.Parity = Parity.None;
                                    break;
                                case "e":
                                case "even":
                                    com.Parity = Parity.Even;
                                    break;
                                case "o":
                                case "odd":
                                    com.Parity = Parity.Odd;
                                    break;
                                case "s":
                                case "space":
                                    com.Parity = Parity.Space;
                                    break;
                                case "m":
                                case "mark":
                                    com.Parity = Parity.Mark;
                                    break;
                                default:
                                    // Unrecognised parity text is taken as None rather than
                                    // raising an error.
                                    com.Parity = Parity.None;
                                    break;
                            }
                            break;
                        case 2:
                            // The value goes through without a range check, so "5" is stored as 5
                            // even though DataBitses lists only 8, 7 and 6.
                            com.DataBits = int.Parse(a);
                            break;
                        case 3:
                            // Stop bits are matched as exact text. Anything other than "2" or "1.5"
                            // gives One; a serial port takes no "0" (None).
                            switch (a)
                            {
                                case "1":
                                case "0":
                                default:
                                    com.StopBits = StopBits.One;
                                    break;
                                case "2":
                                    com.StopBits = StopBits.Two;
                                    break;
                                case "1.5":
                                    com.StopBits = StopBits.OnePointFive;
                                    break;
                            }
                            break;
                        default:
                            break;
                    }
                    
                }
            }
            return com;
        }
    }
}
