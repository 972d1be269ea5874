// Part of a simulated analyzer that stands in for the instrument in tests and the example.
using System;
using System.IO;
using System.Net.Sockets;
using System.Threading;

namespace Instrument
{
    /// <summary>
    /// Runs the simulated analyzer from the command line: prints one "127.0.0.1:port" line per frame and serves
    /// until standard input closes or Ctrl+C.
    /// </summary>
    internal static class Program
    {
        private const string Usage = "usage: Instrument [--frames 2] [--modules 1:MPSMU,101:HPSMU] [--resistance 1000]"
            + " [--revision A.01.00] [--fail-test 2,101] [--fail-cal 3] [--cut-line 5] [--test-ms 300] [--port 5025]";

        private static int Main(string[] args)
        {
            AnalyzerOptions options;
            Analyzer analyzer;
            try
            {
                options = AnalyzerOptions.Parse(args);
                analyzer = new Analyzer(options);
            }
            catch (ArgumentException e)
            {
                Console.Error.WriteLine(e.Message);
                Console.Error.WriteLine(Usage);
                return 2;
            }
            using (analyzer)
            {
                try
                {
                    analyzer.Start(options.Port);
                }
                catch (SocketException e)
                {
                    Console.Error.WriteLine(e.Message);
                    return 1;
                }
                foreach (string address in analyzer.Addresses) Console.WriteLine(address);
                Console.Out.Flush();

                ManualResetEvent done = new ManualResetEvent(false);
                Console.CancelKeyPress += delegate (object sender, ConsoleCancelEventArgs e)
                {
                    e.Cancel = true;
                    done.Set();
                };
                Thread input = new Thread(delegate ()
                {
                    try
                    {
                        while (Console.In.ReadLine() != null)
                        {
                        }
                    }
                    catch (IOException)
                    {
                    }
                    done.Set();
                });
                input.IsBackground = true;
                input.Start();
                done.WaitOne();
            }
            return 0;
        }
    }
}
