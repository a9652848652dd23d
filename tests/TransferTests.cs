/*
 * Tests the HTTP and YModem transfer helpers against local servers. An HttpListener on a free
 * loopback port hands each matching request to HttpListenEntry. Its handler echoes the method and
 * body and honours an open-ended Range header, so HttpClient calls and resumed FileDownloader
 * downloads can be checked by the returned text. For YModem, a thread runs Receive as the
 * receiving end on a TcpListener, while YModem sends a file with a 150-character name through
 * IoTcp. The test then compares the header fields and the received bytes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using GarvaNor;
using Xunit;

namespace FormulaDownloader.Tests
{
    public class TransferTests
    {
        /// <summary>
        /// Binds to port 0 to learn a port the system considers free, then releases it so the
        /// number can be used elsewhere.
        /// </summary>
        private static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        [Fact]
        public void HttpRequestsReachTheListenerEntry()
        {
            string url = "http://127.0.0.1:" + FreePort() + "/api/";
            var entry = new HttpListenEntry { Url = url };
            entry.OnRequest = t =>
            {
                var req = t.Context.Request;
                // A HEAD request gets status 405, and the handler returns before reading any body.
                if (req.HttpMethod == "HEAD")
                {
                    t.Context.Response.StatusCode = 405;
                    return;
                }
                string text = req.HttpMethod + ":" + new StreamReader(req.InputStream).ReadToEnd();
                string range = req.Headers["Range"];
                // A Range header makes the handler cut the reply text and answer 206. The
                // exception is whole.bin, which ignores the range and returns the full body with
                // the default status.
                if (range != null && !req.Url.AbsolutePath.EndsWith("whole.bin"))
                {
                    // Only the open-ended bytes=N- form is handled. The prefix and trailing dash
                    // are removed, and N becomes the offset into the reply text; bytes=2- turns
                    // GET: into T:.
                    text = text.Substring(int.Parse(range.Substring("bytes=".Length).TrimEnd('-')));
                    t.Context.Response.StatusCode = 206;
                }
                byte[] reply = Encoding.UTF8.GetBytes(text);
                t.Context.Response.OutputStream.Write(reply, 0, reply.Length);
            };
            var listener = new HttpListener();
            listener.Prefixes.Add(url);
            listener.Start();
            // Serves requests on a background thread. When listener.Stop makes GetContext throw,
            // the exception is caught and the thread ends.
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        var context = listener.GetContext();
                        if (entry.IsMatched(context.Request.Url))
                            entry.ProcessRequest(context);
                    }
                }
                catch (Exception) { }
            }) { IsBackground = true }.Start();
            string file = Path.GetTempFileName();
            try
            {
                Assert.Equal("POST:{\"a\":1}", HttpClient.PostJson(url + "x", null, "{\"a\":1}"));
                Assert.Equal("GET:", HttpClient.Get(url + "x"));

                File.WriteAllText(file, "payload");
                // SendFile returns the raw response for the caller to dispose. Its body echoes PUT
                // and the file text.
                using (var response = HttpClient.SendFile(url + "f", "PUT", null, "utf-8", null, file, 5000, 5000))
                {
                    string text = new StreamReader(response.GetResponseStream()).ReadToEnd();
                    Assert.StartsWith("PUT:", text);
                    Assert.Contains("payload", text);
                }
                // With nothing listening on the fresh port, SendFile returns null instead of
                // throwing.
                Assert.Null(HttpClient.SendFile("http://127.0.0.1:" + FreePort() + "/", null, "{}", file));

                // An empty target file gets the whole body. The next two cases start from a
                // partial file holding GE.
                File.WriteAllText(file, "");
                FileDownloader.DownloadFile(url + "file.bin", file);
                Assert.Equal("GET:", File.ReadAllText(file));
                File.WriteAllText(file, "GE");
                // Resuming after the 2 bytes already present gets T: with status 206, so the file
                // ends as GET:.
                FileDownloader.DownloadFile(url + "file.bin", file);
                Assert.Equal("GET:", File.ReadAllText(file));
                File.WriteAllText(file, "GE");
                // whole.bin answers the range request with the full body and status 200. The file
                // must be replaced, not appended to, to end as GET:.
                FileDownloader.DownloadFile(url + "whole.bin", file);
                Assert.Equal("GET:", File.ReadAllText(file));
            }
            finally
            {
                listener.Stop();
                File.Delete(file);
            }
        }

        /// <summary>
        /// Stream.Read may return fewer bytes than asked, so this loops until count bytes have
        /// arrived. A zero read means the peer closed early.
        /// </summary>
        private static byte[] ReadExactly(Stream s, int count)
        {
            var buffer = new byte[count];
            for (int done = 0; done < count;)
            {
                int n = s.Read(buffer, done, count - done);
                if (n <= 0) throw new EndOfStreamException();
                done += n;
            }
            return buffer;
        }

        /// <summary>
        /// Plays the receiving side of a YModem transfer: the header packet, the data packets,
        /// EOT and the closing empty header. The first byte it sends is not a 'C'.
        /// </summary>
        private static void Receive(TcpListener listener, List<string> header, MemoryStream data)
        {
            using (var client = listener.AcceptTcpClient())
            {
                var s = client.GetStream();
                // After a pause it first sends NAK (0x15), which the sender must not take as the
                // start signal. It then sends C (0x43) every 200 ms until data appears.
                Thread.Sleep(300);
                s.WriteByte(0x15);
                while (!s.DataAvailable)
                {
                    s.WriteByte(0x43);
                    Thread.Sleep(200);
                }
                // Block 0 is 133 bytes: SOH (1), block number and complement, 128 bytes of name
                // and size, and a 2-byte CRC.
                byte[] zero = ReadExactly(s, 133);
                Assert.Equal(1, zero[0]);
                // Name and size are split on NULs and spaces, so header[0] is the name and
                // header[1] the decimal size.
                header.AddRange(Encoding.ASCII.GetString(zero, 3, 128).Split(new[] { '\0', ' ' }, StringSplitOptions.RemoveEmptyEntries));
                // ACK followed by C asks for the data blocks.
                s.WriteByte(0x06);
                s.WriteByte(0x43);
                int first;
                // Each STX (2) block is followed by 1028 bytes: block number, complement, 1024
                // data bytes and a CRC. Only bytes 2 to 1025 are kept.
                while ((first = s.ReadByte()) == 2)
                {
                    data.Write(ReadExactly(s, 1028), 2, 1024);
                    s.WriteByte(0x06);
                }
                // The first byte that is not STX must be EOT (4).
                Assert.Equal(4, first);
                s.WriteByte(0x06);
                s.WriteByte(0x43);
                // The closing header after EOT must carry 128 zero bytes.
                Assert.Equal(0, ReadExactly(s, 133).Skip(3).Take(128).Sum(b => b));
            }
        }

        [Fact]
        public void YModemSendsAFileWithALongName()
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            // The name plus .bin is 154 characters and cannot fit in the 128-byte header with the
            // size. The test therefore only checks that the received name is a prefix of the real
            // one.
            string name = new string('n', 150) + ".bin";
            string path = Path.Combine(dir, name);
            // 2500 bytes take three 1024-byte blocks, which leaves 572 bytes of padding at the end
            // of the received data.
            byte[] content = Enumerable.Range(0, 2500).Select(i => (byte)i).ToArray();
            File.WriteAllBytes(path, content);

            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var header = new List<string>();
            var data = new MemoryStream();
            Exception receiverError = null;
            var receiver = new Thread(() => { try { Receive(listener, header, data); } catch (Exception ex) { receiverError = ex; } });
            receiver.Start();
            var io = new IoTcp("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port);
            try
            {
                io.Open();
                var ymodem = new YModem();
                ymodem.Invoke(io);
                // The file stays open for reading during the send, so DoDownload must open it in a
                // way that allows other readers.
                using (new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    Assert.Equal(YModem.EComResult.OK, ymodem.DoDownload(path, null, null));
                }
                // The receiver thread reports failures through receiverError, because an assert on
                // that thread would not fail the test by itself.
                Assert.True(receiver.Join(10000));
                Assert.Null(receiverError);
                Assert.StartsWith(header[0], name);
                Assert.Equal("2500", header[1]);
                Assert.Equal(content, data.ToArray().Take(2500));
                // The bytes after the file must all be 26, the SUB byte YModem uses to fill a
                // short last block.
                Assert.All(data.ToArray().Skip(2500), b => Assert.Equal(26, b));
            }
            finally
            {
                io.Close();
                listener.Stop();
                Directory.Delete(dir, true);
            }
        }
    }
}
