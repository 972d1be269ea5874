// Part of a simulated analyzer that stands in for the instrument in tests and the example.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Instrument
{
    /// <summary>
    /// One frame: slots 1..10, digital terminals 1..10, the error queue and one TCP connection that is served
    /// line by line. All state is guarded by the analyzer-wide lock.
    /// </summary>
    public class Frame
    {
        private const int MaxErrors = 30;
        private readonly Analyzer analyzer;
        private readonly object sync;
        private readonly int index;
        private readonly SimChannel[] channels = new SimChannel[11];
        private readonly string[] functions = new string[11];
        private readonly List<string> log = new List<string>();
        private readonly Queue<string> errors = new Queue<string>();
        private uint data;
        private double waitOffset;
        private bool online = true;
        private long origin = Stopwatch.GetTimestamp();
        private TcpListener listener;
        private TcpClient client;

        internal Frame(Analyzer analyzer, int index)
        {
            this.analyzer = analyzer;
            this.sync = analyzer.Sync;
            this.index = index;
            for (int t = 1; t <= 10; t++) functions[t] = "TINP";
        }

        public SimChannel this[int slot]
        {
            get { return slot >= 1 && slot <= 10 ? channels[slot] : null; }
        }

        public string TerminalFunction(int terminal)
        {
            if (terminal < 1 || terminal > 10) throw new ArgumentOutOfRangeException("terminal");
            lock (sync) return functions[terminal];
        }

        public List<string> Log { get { lock (sync) return new List<string>(log); } }

        public void Disconnect()
        {
            TcpListener l;
            TcpClient c;
            lock (sync)
            {
                online = false;
                l = listener;
                c = client;
                listener = null;
                client = null;
            }
            if (l != null) l.Stop();
            if (c != null) c.Close();
        }

        internal void AddChannel(int slot, string model)
        {
            channels[slot] = new SimChannel(sync, slot, model, analyzer.Options.Resistance);
        }

        /// <summary>True while terminal t is DIO and its output bit is 1.</summary>
        internal bool Drive(int t)
        {
            return functions[t] == "DIO" && ((data >> (t - 1)) & 1u) != 0;
        }

        internal bool IsTriggerInput(int t)
        {
            return functions[t] == "TINP";
        }

        /// <summary>A rising edge seen by a TINP terminal of this frame starts its waiting runs.</summary>
        internal void StartWaitingRuns(long now)
        {
            for (int n = 1; n <= 10; n++)
            {
                if (channels[n] != null && channels[n].Waiting) Begin(channels[n], now, "TRIGGER");
            }
        }

        private void Begin(SimChannel channel, long now, string by)
        {
            if (!channel.Begin(now, by)) AddError(-222, "Data out of range; Channel" + channel.Number);
        }

        private void AddError(int code, string message)
        {
            // Once 30 errors are queued, this stub drops each further one. A SCPI error queue
            // instead replaces its newest entry with -350,"Queue overflow".
            if (errors.Count < MaxErrors) errors.Enqueue(code.ToString(CultureInfo.InvariantCulture) + ",\"" + message + "\"");
        }

        // ---- connection -------------------------------------------------------------------------------------

        internal string Listen(int port)
        {
            TcpListener l = new TcpListener(IPAddress.Loopback, port);
            l.Start();
            lock (sync) listener = l;
            Thread accept = new Thread(delegate () { AcceptLoop(l); });
            accept.IsBackground = true;
            accept.Name = "Frame" + index + " accept";
            accept.Start();
            return "127.0.0.1:" + ((IPEndPoint)l.LocalEndpoint).Port.ToString(CultureInfo.InvariantCulture);
        }

        private void AcceptLoop(TcpListener l)
        {
            while (true)
            {
                TcpClient c;
                try
                {
                    c = l.AcceptTcpClient();
                }
                catch (SocketException)
                {
                    return;
                }
                catch (ObjectDisposedException)
                {
                    return;
                }
                catch (InvalidOperationException)
                {
                    // The listener was stopped before the thread got here.
                    return;
                }
                c.NoDelay = true;
                TcpClient old;
                lock (sync)
                {
                    if (!online)
                    {
                        c.Close();
                        return;
                    }
                    old = client;
                    client = c;
                }
                if (old != null) old.Close();
                Thread serve = new Thread(delegate () { Serve(c); });
                serve.IsBackground = true;
                serve.Name = "Frame" + index + " connection";
                serve.Start();
            }
        }

        private void Serve(TcpClient c)
        {
            try
            {
                NetworkStream stream = c.GetStream();
                StreamReader reader = new StreamReader(stream, new UTF8Encoding(false));
                StreamWriter writer = new StreamWriter(stream, new UTF8Encoding(false));
                writer.AutoFlush = true;
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    if (line.Trim().Length == 0) continue;
                    lock (sync) log.Add(line);
                    string reply = Handle(line);
                    if (reply != null) writer.Write(reply + "\n");
                }
            }
            catch (IOException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
            catch (SocketException)
            {
            }
            catch (InvalidOperationException)
            {
                // Closed by a newer connection before it was served.
            }
            finally
            {
                c.Close();
                lock (sync)
                {
                    if (client == c) client = null;
                }
            }
        }

        /// <summary>Executes one command; returns its reply line (queries) or null (commands).</summary>
        internal string Handle(string command)
        {
            string text = command.Trim();
            if (text.Length == 0) return null;
            int space = 0;
            while (space < text.Length && !char.IsWhiteSpace(text[space])) space++;
            string header = text.Substring(0, space).ToUpperInvariant().TrimStart(':');
            string args = text.Substring(space).Trim();
            bool query = header.EndsWith("?");
            if (header == "*TST?" || header == "*CAL?")
            {
                // The reply (and everything after it on this connection) waits; other frames go on.
                Thread.Sleep(analyzer.Options.TestMilliseconds);
                lock (sync)
                {
                    if (header == "*TST?") return Test(analyzer.Options.FailTestSlots, -330, "Self-test failed");
                    return Test(analyzer.Options.FailCalSlots, -340, "Calibration failed");
                }
            }
            lock (sync)
            {
                string reply;
                try
                {
                    reply = Dispatch(header, args);
                }
                catch (BadValue)
                {
                    AddError(-222, "Data out of range");
                    reply = null;
                }
                if (query && reply == null) reply = "0";
                return query ? reply : null;
            }
        }

        // ---- commands ---------------------------------------------------------------------------------------

        private string Dispatch(string header, string args)
        {
            List<string> values;
            List<int> list;
            try
            {
                SplitArguments(args, out values, out list);
            }
            catch (BadValue)
            {
                values = null;   // every use of the arguments then answers -222; an unknown header still -113
                list = null;
            }
            long now = Stopwatch.GetTimestamp();
            for (int n = 1; n <= 10; n++) if (channels[n] != null) channels[n].Settle(now);
            SimChannel ch;
            switch (header)
            {
                case "*IDN?":
                    return "SIMULATED,ANALYZER," + index.ToString(CultureInfo.InvariantCulture) + "," + analyzer.Options.Revision;
                case "*OPT?":
                    StringBuilder options = new StringBuilder();
                    for (int n = 1; n <= 10; n++)
                    {
                        if (n > 1) options.Append(',');
                        options.Append(channels[n] == null ? "0" : channels[n].Model + "/" + analyzer.Options.Revision);
                    }
                    return options.ToString();
                case "*CLS":
                    // This stub only empties the error queue. Under IEEE 488.2, *CLS also clears
                    // the status event registers.
                    errors.Clear();
                    return null;
                case "*STB?":
                    // Only bit 2 (value 4, error/event queue not empty) is ever reported here. A
                    // real IEEE 488.2 status byte can also carry other summary bits, such as
                    // message available (16) and the event status summary (32).
                    return errors.Count > 0 ? "4" : "0";
                case "*OPC?":
                    // Answers 1 at once, even while runs started by INIT are still in progress.
                    // Under IEEE 488.2, *OPC? replies only after pending operations have
                    // completed.
                    return "1";
                case "SYST:ERR?":
                    return errors.Count > 0 ? errors.Dequeue() : "0,\"No error\"";
                case "SYST:HVL":
                    OnOff(One(values));
                    return null;
                case "SYST:WAIT:OFFS":
                    waitOffset = AtLeast(One(values), 0);
                    return null;
                case "SYST:TIME:TIM:COUN:RES":
                    origin = now;
                    return null;
                case "SOUR:DIG:DATA":
                    double d = Number(One(values));
                    if (d < 0 || d > uint.MaxValue || d != Math.Floor(d)) throw new BadValue();
                    analyzer.ChangeLines(delegate () { data = (uint)d; });
                    return null;
                case "SOUR:DIG:DATA?":
                    uint levels = 0;
                    for (int t = 1; t <= 10; t++) if (analyzer.Level(index, t)) levels |= 1u << (t - 1);
                    return levels.ToString(CultureInfo.InvariantCulture);
                case "SOUR:FUNC:MODE":
                    Each(list, delegate (SimChannel c) { c.mode = Word(One(values), "VOLT", "CURR"); });
                    return null;
                case "SOUR:VOLT":
                    Each(list, delegate (SimChannel c) { c.voltLevel = Limit(One(values), c.VoltageLimit); });
                    return null;
                case "SOUR:CURR":
                    Each(list, delegate (SimChannel c) { c.currLevel = Limit(One(values), c.CurrentLimit); });
                    return null;
                case "SENS:CURR:PROT":
                    Each(list, delegate (SimChannel c) { c.currCompliance = Math.Abs(Limit(One(values), c.CurrentLimit)); });
                    return null;
                case "SENS:VOLT:PROT":
                    Each(list, delegate (SimChannel c) { c.voltCompliance = Math.Abs(Limit(One(values), c.VoltageLimit)); });
                    return null;
                case "OUTP":
                    Each(list, delegate (SimChannel c) { c.output = OnOff(One(values)); });
                    return null;
                case "SOUR:VOLT:MODE":
                case "SOUR:CURR:MODE":
                    Each(list, delegate (SimChannel c) { c.sourceMode = Word(One(values), "FIX", "SWE", "LIST"); });
                    return null;
                case "SOUR:VOLT:STAR":
                    Each(list, delegate (SimChannel c) { c.voltStart = Limit(One(values), c.VoltageLimit); });
                    return null;
                case "SOUR:VOLT:STOP":
                    Each(list, delegate (SimChannel c) { c.voltStop = Limit(One(values), c.VoltageLimit); });
                    return null;
                case "SOUR:CURR:STAR":
                    Each(list, delegate (SimChannel c) { c.currStart = Limit(One(values), c.CurrentLimit); });
                    return null;
                case "SOUR:CURR:STOP":
                    Each(list, delegate (SimChannel c) { c.currStop = Limit(One(values), c.CurrentLimit); });
                    return null;
                case "SOUR:VOLT:POIN":
                    Each(list, delegate (SimChannel c) { c.voltPoints = Integer(One(values), 1); });
                    return null;
                case "SOUR:CURR:POIN":
                    Each(list, delegate (SimChannel c) { c.currPoints = Integer(One(values), 1); });
                    return null;
                case "SOUR:LIST:VOLT":
                    Each(list, delegate (SimChannel c) { c.voltList = Numbers(values, c.VoltageLimit); });
                    return null;
                case "SOUR:LIST:CURR":
                    Each(list, delegate (SimChannel c) { c.currList = Numbers(values, c.CurrentLimit); });
                    return null;
                case "SOUR:FUNC:SHAP":
                    Each(list, delegate (SimChannel c) { c.shape = Word(One(values), "DC", "PULS"); });
                    return null;
                case "SOUR:PULS:WIDT":
                    Each(list, delegate (SimChannel c) { c.pulseWidth = AtLeast(One(values), 0); });
                    return null;
                case "SOUR:PULS:DEL":
                    // In this stub the delay is only checked to be non-negative and is then
                    // discarded. On a real SCPI source it sets the pulse delay.
                    Each(list, delegate (SimChannel c) { AtLeast(One(values), 0); });
                    return null;
                case "TRIG:COUN":
                    Each(list, delegate (SimChannel c) { c.count = Integer(One(values), 1); });
                    return null;
                case "TRIG:TIM":
                    Each(list, delegate (SimChannel c) { c.period = AtLeast(One(values), 0.0001); });
                    return null;
                case "ARM:TRAN:SOUR":
                    Each(list, delegate (SimChannel c) { c.tranArmInternal = Word(One(values), "AINT") == "AINT"; });
                    return null;
                case "ARM:ACQ:SOUR":
                    Each(list, delegate (SimChannel c) { c.acqArmInternal = Word(One(values), "AINT") == "AINT"; });
                    return null;
                case "SOUR:TOUT:STAT":
                    Each(list, delegate (SimChannel c) { c.sourceTriggerOutput = OnOff(One(values)); });
                    return null;
                case "SENS:TOUT:STAT":
                    Each(list, delegate (SimChannel c) { c.senseTriggerOutput = OnOff(One(values)); });
                    return null;
                case "SENS:CURR:RANG":
                    // In this stub the range is only checked (0 or a value beyond the current
                    // limit is refused) and is then discarded. On a real SCPI source it sets the
                    // current measurement range.
                    Each(list, delegate (SimChannel c) { if (Limit(One(values), c.CurrentLimit) == 0) throw new BadValue(); });
                    return null;
                case "SENS:CURR:APER":
                    // In this stub the aperture is only checked to be positive and is then
                    // discarded. On a real SCPI source it sets the measurement integration time.
                    Each(list, delegate (SimChannel c) { AtLeast(One(values), double.Epsilon); });
                    return null;
                case "INIT":
                    if (values == null || values.Count != 0) throw new BadValue();
                    bool anyTriggerInput = false;
                    for (int t = 1; t <= 10; t++) anyTriggerInput |= IsTriggerInput(t);
                    Each(list, delegate (SimChannel c)
                    {
                        c.Arm(waitOffset);
                        if (c.tranArmInternal || c.acqArmInternal || !anyTriggerInput) Begin(c, now, "INIT");
                    });
                    return null;
                case "ABOR":
                    if (values == null || values.Count != 0) throw new BadValue();
                    Each(list, delegate (SimChannel c) { c.Abort(now); });
                    return null;
                case "FETC:POIN?":
                    int k = Integer(One(values), 0);
                    ch = QueryChannel(list);
                    return ch == null ? null : ch.Fetch(k, now, origin);
            }
            int terminal;
            if (header.StartsWith("SOUR:DIG:EXT") && header.EndsWith(":FUNC")
                && int.TryParse(header.Substring(12, header.Length - 17), NumberStyles.None, CultureInfo.InvariantCulture, out terminal)
                && terminal >= 1 && terminal <= 10)
            {
                string function = Word(One(values), "DIO", "DINP", "TINP");
                analyzer.ChangeLines(delegate () { functions[terminal] = function; });
                return null;
            }
            AddError(-113, "Undefined header");
            return null;
        }

        /// <summary>Applies a setting to every listed channel; errors name the channel.</summary>
        private void Each(List<int> list, Action<SimChannel> action)
        {
            if (list == null || list.Count == 0) throw new BadValue();
            foreach (int n in list)
            {
                SimChannel c = this[n];
                if (c == null)
                {
                    AddError(-241, "Hardware missing; Channel" + n);
                    continue;
                }
                try
                {
                    action(c);
                }
                catch (BadValue)
                {
                    AddError(-222, "Data out of range; Channel" + n);
                }
            }
        }

        private SimChannel QueryChannel(List<int> list)
        {
            if (list == null || list.Count != 1) throw new BadValue();
            SimChannel c = this[list[0]];
            if (c == null) AddError(-241, "Hardware missing; Channel" + list[0]);
            return c;
        }

        private string Test(int[] slots, int code, string message)
        {
            bool failed = false;
            foreach (int slot in slots)
            {
                if (slot / 100 != index) continue;
                AddError(code, message + "; Channel" + slot % 100);
                failed = true;
            }
            return failed ? "1" : "0";
        }

        // ---- argument parsing -------------------------------------------------------------------------------

        private sealed class BadValue : Exception
        {
        }

        /// <summary>"v1,v2,(@n,m)" -> values and channels (null when there is no channel list).</summary>
        private static void SplitArguments(string args, out List<string> values, out List<int> list)
        {
            values = new List<string>();
            list = null;
            string head = args;
            int at = args.IndexOf("(@", StringComparison.Ordinal);
            if (at >= 0)
            {
                int close = args.IndexOf(')', at);
                if (close < 0 || args.Substring(close + 1).Trim().Length != 0) throw new BadValue();
                list = new List<int>();
                foreach (string item in args.Substring(at + 2, close - at - 2).Split(',')) list.Add(Integer(item, 0));
                head = args.Substring(0, at).Trim();
                if (head.EndsWith(",")) head = head.Substring(0, head.Length - 1);
                else if (head.Length != 0) throw new BadValue();
            }
            if (head.Trim().Length == 0) return;
            foreach (string item in head.Split(',')) values.Add(item.Trim());
        }

        private static string One(List<string> values)
        {
            if (values == null || values.Count != 1) throw new BadValue();
            return values[0];
        }

        private static double Number(string text)
        {
            double value;
            if (!double.TryParse(text.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out value)
                || double.IsNaN(value) || double.IsInfinity(value)) throw new BadValue();
            return value;
        }

        private static int Integer(string text, int minimum)
        {
            double value = Number(text);
            if (value != Math.Floor(value) || value < minimum || value > int.MaxValue) throw new BadValue();
            return (int)value;
        }

        private static double Limit(string text, double limit)
        {
            double value = Number(text);
            if (Math.Abs(value) > limit) throw new BadValue();
            return value;
        }

        private static double AtLeast(string text, double minimum)
        {
            double value = Number(text);
            if (value < minimum) throw new BadValue();
            return value;
        }

        private static double[] Numbers(List<string> values, double limit)
        {
            if (values == null || values.Count == 0) throw new BadValue();
            double[] result = new double[values.Count];
            for (int i = 0; i < result.Length; i++) result[i] = Limit(values[i], limit);
            return result;
        }

        /// <summary>The word in upper case; one of allowed.</summary>
        private static string Word(string text, params string[] allowed)
        {
            string word = text.Trim().ToUpperInvariant();
            foreach (string a in allowed) if (a == word) return word;
            throw new BadValue();
        }

        private static bool OnOff(string text)
        {
            string word = text.Trim().ToUpperInvariant();
            if (word == "ON" || word == "1") return true;
            if (word == "OFF" || word == "0") return false;
            throw new BadValue();
        }
    }
}
