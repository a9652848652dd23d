using System;
using System.Threading;
using System.Xml.Serialization;

namespace GarvaNor
{
    /// <summary>
    /// Reads weights from a SICS scale over a link: a background thread asks for the weight and
    /// the tare at a fixed interval and raises OnWeightEvent with each reading.
    /// </summary>
    public class SicsCommon
    {
        public enum EGetWeightCommand
        {
            /// <summary>
            /// "S": the scale answers with the stable weight.
            /// </summary>
            SEND_ONLY_STABLE,
        }

        [XmlIgnore]
        public IoBase IO { get; private set; }

        public EGetWeightCommand WeightCommand { get; set; }

        public event EventHandler<WeightEventArgs> OnWeightEvent;

        private volatile bool _listening;
        private Thread _listenThread;

        /// <summary>
        /// Takes the link, not yet opened.
        /// </summary>
        public void InvokeSicsIO(IoBase io)
        {
            IO = io;
        }

        public void Open()
        {
            IO.Open();
        }

        public void Close()
        {
            StopListenWeight();
            IO?.Close();
        }

        public void StartListenWeight(int dynamicIntervalMs)
        {
            if (_listening)
            {
                return;
            }
            _listening = true;
            _listenThread = new Thread(() =>
            {
                while (_listening)
                {
                    WeightInfo info = ReadWeight();
                    if (_listening)
                    {
                        OnWeightEvent?.Invoke(this, new WeightEventArgs(info));
                    }
                    Thread.Sleep(dynamicIntervalMs);
                }
            })
            { IsBackground = true };
            _listenThread.Start();
        }

        /// <summary>
        /// Returns once the listener has ended, so no reading follows.
        /// </summary>
        public void StopListenWeight()
        {
            _listening = false;
            if (_listenThread != null && _listenThread != Thread.CurrentThread)
            {
                _listenThread.Join();
            }
            _listenThread = null;
        }

        /// <summary>
        /// Replies to other commands written to IO meanwhile (Z, T, TAC, REFZEROTARE) are passed
        /// over; a missing or unexpected reply makes the reading invalid.
        /// </summary>
        private WeightInfo ReadWeight()
        {
            var info = new WeightInfo();
            try
            {
                var rsp = SicsResponseInfo.TryParseSicsResponse(IO.WriteReadMeaningfulLine("S", new[] { "S" }, IO.ReadTimeout));
                string state = rsp.GetPartOrDefault(1);
                info.Net = Weight.Parse(rsp.GetPartOrDefault(2), rsp.GetPartOrDefault(3));
                info.State = state == "D" ? WeightState.Dynamic : WeightState.Stable;
                info.Valid = (state == "S" || state == "D") && info.Net.Valid;

                var tare = SicsResponseInfo.TryParseSicsResponse(IO.WriteReadMeaningfulLine("TA", new[] { "TA" }, IO.ReadTimeout));
                Weight tareWeight = Weight.Parse(tare.GetParamOrDefault(0), tare.GetParamOrDefault(1));
                info.Tared = tare.Action == SicsResponseInfo.EAction.action_ok && tareWeight.Valid && tareWeight.Value != 0;
            }
            catch (Exception)
            {
                info.Valid = false;
            }
            return info;
        }
    }
}
