/*
 * Persisted user configuration, read and written through ProfileBase to a file named after the
 * running process with a ".conf" extension. Setters of the numeric options replace out-of-range
 * values with their defaults before storing, so loaded or bound values stay within range.
 * Properties marked XmlIgnore are views computed from stored fields and are not written to the
 * file. PortType selects whether AppStatus builds its connection from ComPort or from NetPort.
 */
using GarvaNor;

using System;
using System.IO.Ports;
using System.Text;
using System.Xml.Serialization;

namespace FormulaDownloader
{
    [Serializable]
    public class UserSettings : ProfileBase
    {
        public enum ECommPort
        {
            Com = 0,
            Net = 1
        }


        private ECommPort _portType = default;

        private ComSettings _comPort = new ComSettings();
        /// <summary>
        /// Network defaults used until a saved configuration replaces them.
        /// </summary>
        private NetSettings _netPort = new NetSettings { Address = "192.168.1.100", Port = 82 };

        private string _displayLanguage = "";
        /// <summary>
        /// Default encoding name; the Encoding property falls back to ASCII as well when the name
        /// cannot be resolved.
        /// </summary>
        private string _encodingName = "ASCII";
        private int _commRetries = 3;
        private int _commTimeoutInSec = 10;
        private int _ingredientDigits = 1;


        public static string FilePath
        {
            get
            {
                return @".\";
            }
        }
        /// <summary>
        /// Derived from the current process name, so renaming the executable points to a different
        /// settings file.
        /// </summary>
        public static string FileName { get { return ProcHelper.CurrentProcName + ".conf"; } }

        private AppStatus AppStat { get { return AppStatus.AppStat; } }


        public void Save()
        {
            base.Save(FilePath + @"\" + FileName);
        }

        public static UserSettings Load()
        {
            return Load<UserSettings>(FilePath + @"\" + FileName);
        }

        /// <summary>
        /// Returns this so a copy can be chained, e.g. new UserSettings().CopyFrom(current).
        /// </summary>
        public UserSettings CopyFrom(UserSettings src)
        {
            DeepCopyFrom(src);
            return this;
        }

        public ECommPort PortType
        {
            get { return _portType; }
            // Both boolean views are named so paired controls update together when the type
            // changes.
            set { SetValue(ref _portType, value, "PortType", "IsPortTypeCom", "IsPortTypeNet"); }
        }

        [XmlIgnore]
        public bool IsPortTypeCom
        {
            get { return PortType == ECommPort.Com; }
            // Only true takes effect; false is ignored, so unchecking one option never changes the
            // port type and the other option must be chosen instead.
            set { if (value) { PortType = ECommPort.Com; } }
        }

        [XmlIgnore]
        public bool IsPortTypeNet
        {
            get { return PortType == ECommPort.Net; }
            set { if (value) { PortType = ECommPort.Net; } }
        }

        public ComSettings ComPort
        {
            get { return _comPort; }
            set { SetValue(ref _comPort, value, "ComPort"); }
        }

        public NetSettings NetPort
        {
            get { return _netPort; }
            set { SetValue(ref _netPort, value, "NetPort"); }
        }

        public string DisplayLanguage
        {
            get { return _displayLanguage; }
            set { SetValue(ref _displayLanguage, value, "DisplayLanguage"); }
        }

        public string EncodingName
        {
            get { return _encodingName; }
            set { SetValue(ref _encodingName, value, "EncodingName"); }
        }

        [XmlIgnore]
        public Encoding Encoding
        {
            get
            {
                try
                {
                    // Any failure to resolve the name, such as an unknown encoding, falls back to
                    // ASCII.
                    return Encoding.GetEncoding(EncodingName);
                }
                catch
                {
                    return Encoding.ASCII;
                }
            }
        }

        public int CommRetries
        {
            get { return _commRetries; }
            set
            {
                // Zero retries is kept; only negative values become 3.
                if (value < 0) { value = 3; }
                SetValue(ref _commRetries, value, "CommRetries");
            }
        }

        public int CommTimeoutInSec
        {
            get { return _commTimeoutInSec; }
            set
            {
                // Zero or negative values become 10 seconds.
                if (value <= 0) { value = 10; }
                SetValue(ref _commTimeoutInSec, value, "CommTimeoutInSec");
            }
        }

        public int IngredientDigits
        {
            get { return _ingredientDigits; }
            set
            {
                // Values outside 0..28 reset to 1 rather than being clamped, so 30 becomes 1, not
                // 28.
                if (value < 0) { value = 1; }
                if (value > 28) { value = 1; }
                SetValue(ref _ingredientDigits, value, "IngredientDigits");
            }
        }
    }
}
