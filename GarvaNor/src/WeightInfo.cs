using System;

namespace GarvaNor
{
    public enum WeightState
    {
        Stable,
        Dynamic,
    }

    /// <summary>
    /// One reading of the scale: the net weight, whether it is stable, and whether a tare is set.
    /// </summary>
    public class WeightInfo
    {
        public Weight Net { get; set; } = new Weight();
        public WeightState State { get; set; }
        public bool Valid { get; set; }
        public bool Tared { get; set; }
    }

    public class WeightEventArgs : EventArgs
    {
        public WeightInfo Weights { get; set; }

        public WeightEventArgs(WeightInfo weights)
        {
            Weights = weights;
        }
    }
}
