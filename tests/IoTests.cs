/*
 * Runs an IoTcpListener on a system-chosen port and talks to it through IoTcp clients on loopback.
 * It checks line reads and writes, filtered request-reply reads, timeouts and use after close. The
 * first connection's handler throws, so the listener must keep accepting. Served connections reach
 * the test thread through a BlockingCollection.
 */
using System;
using System.Collections.Concurrent;
using GarvaNor;
using Xunit;

namespace FormulaDownloader.Tests
{
    public class IoTests
    {
        [Fact]
        public void LinesTravelOverTcpAndListenerSurvivesAThrowingHandler()
        {
            var listener = new IoTcpListener { Port = 0 };
            var served = new BlockingCollection<IoTcp>();
            int calls = 0;
            listener.OnNewConnection = (s, e) =>
            {
                // Only the first call throws. The second connection is handed to the test as the
                // server side.
                if (calls++ == 0)
                {
                    throw new InvalidOperationException("handler fails");
                }
                served.Add(e.Connection);
            };
            listener.Start();
            // Port 0 was requested, so the real port is read from the listener's endpoint after
            // Start.
            int port = ((System.Net.IPEndPoint)listener.Listener.LocalEndpoint).Port;
            try
            {
                var first = new IoTcp("127.0.0.1", port);
                first.Open();
                var client = new IoTcp("127.0.0.1", port);
                client.Open();
                Assert.True(served.TryTake(out IoTcp server, 5000));

                client.WriteLine("hello");
                Assert.Equal("hello", server.ReadLine(2000));
                server.WriteLine("noise");
                server.WriteLine("OKAY");
                server.WriteLine("OK 1");
                // noise and OKAY are passed over even though OKAY begins with OK. The reply OK 1
                // is returned, and the server then sees the request q.
                Assert.Equal("OK 1", client.WriteReadMeaningfulLine("q", new[] { "OK" }, 2000));
                Assert.Equal("q", server.ReadLine(2000));

                server.WriteLine("ans");
                Assert.Equal("ans", client.WriteReadLine("x", 2000));
                // No reply matches never, so the 200 ms wait ends in TimeoutException.
                Assert.Throws<TimeoutException>(() => client.WriteReadMeaningfulLine("y", "never", 200));

                client.Close();
                first.Close();
                Assert.False(client.Connected);
                // Writing after Close must throw InvalidOperationException.
                Assert.Throws<InvalidOperationException>(() => client.WriteLine("z"));
            }
            finally
            {
                listener.Stop();
            }
        }
    }
}
