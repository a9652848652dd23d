/*
 * Checks SICS reply parsing and the weight listener. TryParseSicsResponse splits a line into
 * command, action and parameters, keeping quoted text as one item. SicsCommon is bound to an IoTcp
 * on a SicsScale and raises OnWeightEvent with readings that follow load and tare changes. Next
 * and Wait pull those readings from a queue with a five-second limit.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using GarvaNor;
using ScaleStandIn;
using Xunit;

namespace FormulaDownloader.Tests
{
    public class SicsTests
    {
        [Fact]
        public void ResponseActionParamsAndQuotes()
        {
            var ack = SicsResponseInfo.TryParseSicsResponse("RFFORM A 4D");
            Assert.Equal(SicsResponseInfo.EAction.action_ok, ack.Action);
            // An A after the command marks an acknowledgement, and the token that follows is kept
            // as the only parameter.
            Assert.Equal(new[] { "4D" }, ack.Params);

            var res = SicsResponseInfo.TryParseSicsResponse("RFFORM 3 0 \"C1\" \"My Name\" 1.5 0 50");
            Assert.Equal(SicsResponseInfo.EAction.RES, res.Action);
            // Params holds quoted values without their quotes, and My Name stays one item despite
            // its space.
            Assert.Equal(new[] { "3", "0", "C1", "My Name", "1.5", "0", "50" }, res.Params);
            // GetPartOrDefault counts from the command at 0 and returns the raw token with its
            // quotes. Part 4 is therefore the quoted name.
            Assert.Equal("\"My Name\"", res.GetPartOrDefault(4));
            Assert.Equal("RFFORM", res.Command);

            var calib = SicsResponseInfo.TryParseSicsResponse("C 1 \"4000.0 g\"");
            Assert.Equal("\"4000.0 g\"", calib.GetPartOrDefault(2));
            // A bare B in part 2 equals the MarkBegin value.
            Assert.Equal(calib.MarkBegin, SicsResponseInfo.TryParseSicsResponse("C 1 B").GetPartOrDefault(2));
            // An index past the end gives an empty string for both parts and params.
            Assert.Equal("", calib.GetPartOrDefault(3));
            Assert.Equal("", calib.GetParamOrDefault(5));

            Assert.Equal("ES", SicsResponseInfo.TryParseSicsResponse("ES").Command);
            // A null line gives null. A line holding only ES is still parsed, with ES as its
            // command.
            Assert.Null(SicsResponseInfo.TryParseSicsResponse(null));
        }

        [Fact]
        public void ListenerReadingsFollowTheScale()
        {
            var scale = new SicsScale { Load = 12.3 };
            scale.Start("127.0.0.1", 0);
            var sics = new SicsCommon();
            var readings = new BlockingCollection<WeightInfo>();
            sics.OnWeightEvent += (s, e) => readings.Add(e.Weights);
            try
            {
                sics.InvokeSicsIO(new IoTcp("127.0.0.1", scale.Port));
                sics.Open();
                sics.StartListenWeight(10);

                WeightInfo first = Next(readings);
                Assert.True(first.Valid);
                Assert.False(first.Tared);
                Assert.Equal(WeightState.Stable, first.State);
                Assert.Equal("12.30 g", first.Net.ToString());

                sics.IO.WriteLine("T");
                // T tares the scale through the same IO. Readings are skipped until one is tared
                // with a net of zero.
                Wait(readings, w => w.Tared && w.Net.Value == 0);

                scale.Load = 20;
                // Net is the load minus the tare. Raising the load from 12.3 to 20 should
                // therefore read 7.7, compared to six decimals.
                Assert.Equal(7.7, Wait(readings, w => w.Net.Value > 0).Net.Value, 6);

                sics.StopListenWeight();
                // Readings queued before the stop are drained first, and a short pause then shows
                // that no new ones arrive.
                while (readings.TryTake(out _)) { }
                Thread.Sleep(100);
                Assert.Empty(readings);
            }
            finally
            {
                sics.Close();
                scale.Stop();
            }
        }

        internal static WeightInfo Next(BlockingCollection<WeightInfo> readings)
        {
            Assert.True(readings.TryTake(out var w, 5000));
            return w;
        }

        internal static WeightInfo Wait(BlockingCollection<WeightInfo> readings, Func<WeightInfo, bool> match)
        {
            // The deadline is only checked between readings. Each Next call may itself wait up to
            // five seconds and fails the test if nothing comes.
            var until = DateTime.Now.AddSeconds(5);
            while (DateTime.Now < until)
            {
                var w = Next(readings);
                if (match(w))
                {
                    return w;
                }
            }
            throw new TimeoutException();
        }
    }
}
