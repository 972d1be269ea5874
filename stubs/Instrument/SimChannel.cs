// Part of a simulated analyzer that stands in for the instrument in tests and the example.
using System;
using System.Diagnostics;
using System.Globalization;

namespace Instrument
{
    /// <summary>
    /// One SMU module of a frame: its source settings and the run/point model (a resistor from the channel to
    /// ground). The frame changes the internal fields while it holds the analyzer lock; the public properties
    /// read them under the same lock.
    /// </summary>
    public class SimChannel
    {
        private readonly object sync;
        private readonly int number;
        private readonly string model;
        private readonly double resistance;
        internal readonly double VoltageLimit;
        internal readonly double CurrentLimit;

        internal bool output;
        internal string mode;
        internal double voltLevel, currLevel;
        internal double voltCompliance, currCompliance;   // compliance of an I source / of a V source
        internal string sourceMode, shape;
        internal double voltStart, voltStop, currStart, currStop;
        internal int voltPoints, currPoints;
        internal double[] voltList, currList;
        internal double pulseWidth, period;
        internal int count;
        internal bool tranArmInternal, acqArmInternal, sourceTriggerOutput, senseTriggerOutput;
        private string startedBy = "";
        private int runs;
        private Run run;   // latest run; null when the channel never ran

        internal SimChannel(object sync, int number, string model, double resistance)
        {
            this.sync = sync;
            this.number = number;
            this.model = model;
            this.resistance = resistance;
            bool high = model == "HPSMU";
            this.VoltageLimit = high ? 200.0 : 100.0;
            this.CurrentLimit = high ? 1.0 : 0.1;
            Reset();
        }

        public int Number { get { return number; } }
        public string Model { get { return model; } }
        public bool Output { get { lock (sync) return output; } }
        public string Mode { get { lock (sync) return mode; } }
        public double Level { get { lock (sync) { Settle(Stopwatch.GetTimestamp()); return mode == "VOLT" ? voltLevel : currLevel; } } }
        public string SourceMode { get { lock (sync) return sourceMode; } }
        public bool TranArmInternal { get { lock (sync) return tranArmInternal; } }
        public bool AcqArmInternal { get { lock (sync) return acqArmInternal; } }
        public bool SourceTriggerOutput { get { lock (sync) return sourceTriggerOutput; } }
        public bool SenseTriggerOutput { get { lock (sync) return senseTriggerOutput; } }
        public string StartedBy { get { lock (sync) return startedBy; } }
        public int Runs { get { lock (sync) return runs; } }

        /// <summary>Start state.</summary>
        private void Reset()
        {
            output = false;
            mode = "VOLT";
            voltLevel = currLevel = 0;
            currCompliance = 0.1;
            voltCompliance = VoltageLimit;
            sourceMode = "FIX";
            shape = "DC";
            voltStart = voltStop = currStart = currStop = 0;
            voltPoints = currPoints = 1;
            voltList = new double[0];
            currList = new double[0];
            pulseWidth = 0.0001;
            period = 0.001;
            count = 1;
            tranArmInternal = acqArmInternal = false;
            sourceTriggerOutput = senseTriggerOutput = true;
        }

        /// <summary>:INIT: a new run with the present settings, waiting until Begin; the output goes on. The frame's
        /// wait offset (s) comes before every point.</summary>
        internal void Arm(double offset)
        {
            bool volt = mode == "VOLT";
            run = new Run();
            run.Count = count;
            run.Period = period;
            run.Offset = offset;
            run.Volt = volt;
            run.SourceMode = sourceMode;
            run.Level = volt ? voltLevel : currLevel;
            run.Start = volt ? voltStart : currStart;
            run.Stop = volt ? voltStop : currStop;
            run.Points = volt ? voltPoints : currPoints;
            run.List = volt ? voltList : currList;
            run.Compliance = volt ? currCompliance : voltCompliance;
            run.Pulsed = shape == "PULS";
            run.Width = pulseWidth;
            output = true;
        }

        internal bool Waiting { get { return run != null && run.Waiting && !run.Aborted; } }

        /// <summary>Starts the waiting run; false when it is refused (pulse wider than the period).</summary>
        internal bool Begin(long now, string by)
        {
            if (!Waiting) return true;
            if (run.Pulsed && run.Width > run.Period)
            {
                run = null;
                return false;
            }
            run.Waiting = false;
            run.StartTicks = now;
            startedBy = by;
            runs++;
            return true;
        }

        internal void Abort(long now)
        {
            if (run != null && !run.Aborted)
            {
                run.Aborted = true;
                run.AbortTicks = now;
            }
        }

        /// <summary>Once the run's last point is measured, the DC level becomes that point's source value.</summary>
        internal void Settle(long now)
        {
            if (run == null || run.Waiting || run.Settled) return;
            int last = run.Count - 1;
            double at = run.At(last);
            if (Seconds(now - run.StartTicks) < at || (run.Aborted && Seconds(run.AbortTicks - run.StartTicks) < at)) return;
            run.Settled = true;
            if (run.Volt) voltLevel = run.Value(last);
            else currLevel = run.Value(last);
        }

        /// <summary>:FETC:POIN? k -> "V,I,T", "NONE" or "END".</summary>
        internal string Fetch(int k, long now, long origin)
        {
            if (run == null || k >= run.Count) return "END";
            if (run.Waiting) return run.Aborted ? "END" : "NONE";
            double at = run.At(k);
            if (run.Aborted && Seconds(run.AbortTicks - run.StartTicks) < at) return "END";
            if (Seconds(now - run.StartTicks) < at) return "NONE";
            double value = run.Value(k);
            double v, i;
            // Here the measured quantity is computed from the fixed resistance and clipped at the
            // run's compliance, whereas a real SMU reads it from whatever device is connected to
            // the channel.
            if (run.Volt)
            {
                v = value;
                i = Clamp(v / resistance, run.Compliance);
            }
            else
            {
                i = value;
                v = Clamp(i * resistance, run.Compliance);
            }
            double t = Seconds(run.StartTicks - origin) + at;
            return Format(v) + "," + Format(i) + "," + Format(t);
        }

        internal static double Seconds(long ticks)
        {
            return ticks / (double)Stopwatch.Frequency;
        }

        internal static string Format(double value)
        {
            return value.ToString("R", CultureInfo.InvariantCulture);
        }

        private static double Clamp(double value, double limit)
        {
            return Math.Max(-limit, Math.Min(limit, value));
        }

        private class Run
        {
            public bool Waiting = true, Aborted, Settled;
            public long StartTicks, AbortTicks;
            public int Count, Points;
            public double Period, Offset, Level, Start, Stop, Compliance, Width;
            public bool Volt, Pulsed;
            public string SourceMode;
            public double[] List;

            /// <summary>Seconds from the start to point k.</summary>
            public double At(int k)
            {
                return k * Period + (k + 1) * Offset;
            }

            public double Value(int k)
            {
                if (SourceMode == "SWE")
                {
                    if (Points <= 1) return Start;
                    return Start + Math.Min(k, Points - 1) * (Stop - Start) / (Points - 1);
                }
                if (SourceMode == "LIST" && List.Length > 0) return List[Math.Min(k, List.Length - 1)];
                return Level;
            }
        }
    }
}
