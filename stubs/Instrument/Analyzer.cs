// Part of a simulated analyzer that stands in for the instrument in tests and the example.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;

namespace Instrument
{
    /// <summary>Settings of the simulated analyzer; Parse reads them from a command line.</summary>
    public class AnalyzerOptions
    {
        public int Frames = 1;
        public string Modules = "1:MPSMU,2:MPSMU";
        public double Resistance = 1000.0;
        public string Revision = "A.01.00";
        public int[] FailTestSlots = new int[0];
        public int[] FailCalSlots = new int[0];
        public int CutLine = 0;
        public int TestMilliseconds = 300;
        public int Port = 0;   // --port: first TCP port (frame i listens on Port + i); 0 = ephemeral ports

        public static AnalyzerOptions Parse(string[] args)
        {
            AnalyzerOptions options = new AnalyzerOptions();
            for (int i = 0; i < args.Length; i++)
            {
                string name = args[i].ToLowerInvariant();
                if (i + 1 >= args.Length) throw new ArgumentException("Missing value after " + args[i]);
                string value = args[++i];
                switch (name)
                {
                    case "--frames": options.Frames = Integer(name, value); break;
                    case "--modules": options.Modules = value; break;
                    case "--resistance": options.Resistance = Number(name, value); break;
                    case "--revision": options.Revision = value; break;
                    case "--fail-test": options.FailTestSlots = Integers(name, value); break;
                    case "--fail-cal": options.FailCalSlots = Integers(name, value); break;
                    case "--cut-line": options.CutLine = Integer(name, value); break;
                    case "--test-ms": options.TestMilliseconds = Integer(name, value); break;
                    case "--port": options.Port = Integer(name, value); break;
                    default: throw new ArgumentException("Unknown option " + args[i - 1]);
                }
            }
            return options;
        }

        private static int Integer(string name, string value)
        {
            int result;
            if (!int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out result))
                throw new ArgumentException("Bad value for " + name + ": " + value);
            return result;
        }

        private static double Number(string name, string value)
        {
            double result;
            if (!double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out result))
                throw new ArgumentException("Bad value for " + name + ": " + value);
            return result;
        }

        private static int[] Integers(string name, string value)
        {
            List<int> result = new List<int>();
            foreach (string item in value.Split(','))
            {
                if (item.Trim().Length != 0) result.Add(Integer(name, item.Trim()));
            }
            return result.ToArray();
        }
    }

    /// <summary>
    /// The simulated analyzer: frames with their TCP listeners on 127.0.0.1 and the trigger lines they share.
    /// One analyzer-wide lock guards all state, so a line edge on one frame can start runs on another safely.
    /// </summary>
    public class Analyzer : IDisposable
    {
        internal readonly object Sync = new object();
        internal readonly AnalyzerOptions Options;
        private readonly Frame[] frames;
        private string[] addresses = new string[0];
        private readonly int cutLine;

        public Analyzer(AnalyzerOptions options)
        {
            if (options == null) throw new ArgumentNullException("options");
            if (options.Frames < 1) throw new ArgumentException("Frames must be at least 1");
            CheckLine(options.CutLine);
            Options = options;
            cutLine = options.CutLine;
            frames = new Frame[options.Frames];
            for (int i = 0; i < frames.Length; i++) frames[i] = new Frame(this, i);
            foreach (string entry in (options.Modules ?? "").Split(','))
            {
                if (entry.Trim().Length == 0) continue;
                string[] parts = entry.Split(':');
                int number;
                if (parts.Length != 2 || !int.TryParse(parts[0].Trim(), NumberStyles.None, CultureInfo.InvariantCulture, out number)
                    || number % 100 < 1 || number % 100 > 10 || number / 100 >= frames.Length || parts[1].Trim().Length == 0)
                    throw new ArgumentException("Bad module entry: " + entry);
                frames[number / 100].AddChannel(number % 100, parts[1].Trim().ToUpperInvariant());
            }
        }

        public void Start(int firstPort = 0)
        {
            string[] result = new string[frames.Length];
            try
            {
                for (int i = 0; i < frames.Length; i++) result[i] = frames[i].Listen(firstPort == 0 ? 0 : firstPort + i);
            }
            catch
            {
                Dispose();
                throw;
            }
            lock (Sync) addresses = result;
        }

        public string[] Addresses { get { lock (Sync) return (string[])addresses.Clone(); } }

        public Frame[] Frames { get { return (Frame[])frames.Clone(); } }

        public void Dispose()
        {
            foreach (Frame frame in frames) frame.Disconnect();
        }

        private static void CheckLine(int line)
        {
            if (line != 0 && line != 1 && (line < 3 || line > 10)) throw new ArgumentOutOfRangeException("line");
        }

        /// <summary>
        /// Applies a change to terminal functions or outputs; every frame on which a TINP terminal
        /// then sees a rising edge starts its waiting runs.
        /// </summary>
        internal void ChangeLines(Action change)
        {
            lock (Sync)
            {
                bool[,] before = Levels();
                change();
                bool[,] after = Levels();
                long now = Stopwatch.GetTimestamp();
                for (int f = 0; f < frames.Length; f++)
                {
                    for (int t = 1; t <= 10; t++)
                    {
                        if (frames[f].IsTriggerInput(t) && !before[f, t] && after[f, t])
                        {
                            frames[f].StartWaitingRuns(now);
                            break;
                        }
                    }
                }
            }
        }

        private bool[,] Levels()
        {
            bool[,] levels = new bool[frames.Length, 11];
            for (int f = 0; f < frames.Length; f++)
            {
                for (int t = 1; t <= 10; t++) levels[f, t] = Level(f, t);
            }
            return levels;
        }

        /// <summary>The level terminal t of frame f reads (caller holds Sync).</summary>
        internal bool Level(int f, int t)
        {
            if (t == 1)
            {
                if (f != 0 || cutLine == 1) return frames[f].Drive(1);
                return ArmLine();
            }
            if (t == 2) return cutLine != 1 && ArmLine();
            if (cutLine == t) return frames[f].Drive(t);
            foreach (Frame frame in frames) if (frame.Drive(t)) return true;
            return false;
        }

        private bool ArmLine()
        {
            if (frames[0].Drive(1)) return true;
            foreach (Frame frame in frames) if (frame.Drive(2)) return true;
            return false;
        }
    }
}
