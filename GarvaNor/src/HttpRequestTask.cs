using System.Net;
using System.Threading;

namespace GarvaNor
{
    /// <summary>
    /// One request accepted by an HttpListenEntry and the thread that handles it.
    /// </summary>
    public class HttpRequestTask
    {
        public HttpListenEntry Parent { get; set; }
        public HttpListenerContext Context { get; set; }
        public Thread WorkingThread { get; set; }
    }
}
