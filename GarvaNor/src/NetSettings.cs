/*
 * Holds a network address and a port, with 80 as the default port. ToString writes "address:port",
 * and Parse reads that same form back.
 */
using System;

namespace GarvaNor
{
    //网络考虑
    [Serializable]
    public class NetSettings : NotifyPropertyChanged
    {
        string _address;
        public string Address
        {
            get { return _address; }
            set { SetValue(ref _address, value); }
        }
        private int _port = 80;
        public int Port
        {
            get { return _port; }
            set { SetValue(ref _port, value); }
        }

        public override string ToString()
        {
            return $"{Address}:{Port}";
        }

        public static NetSettings Parse(string param)
        {
            // Null or whitespace-only input gives no parts and throws ArgumentException.
            var ss = param?.Trim().Split(new[] { ':' }, StringSplitOptions.RemoveEmptyEntries);
            if (ss == null || ss.Length < 1)
                throw new ArgumentException("Net param error: " + param);
            var net = new NetSettings { Address = ss[0] };
            // A missing or non-numeric port keeps 80, so "host:abc" gives port 80. Any part after
            // the second colon is ignored.
            if (ss.Length > 1 && int.TryParse(ss[1], out var port))
                net.Port = port;
            return net;
        }
    }
}
