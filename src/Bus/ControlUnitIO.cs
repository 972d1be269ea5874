using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Net.Sockets;
using System.Text;
using Agilent.B1500.Instrumentation.Models.TelbeTo.Intrinsics;
using Agilent.B1500.Instrumentation.Models.TelbeTo.Primitives;
using TimeoutException = Agilent.B1500.Instrumentation.Bus.ServiceInterface.TimeoutException;

namespace Agilent.B1500.Instrumentation.Bus
{
	/// <summary>
	/// SCPI text over one TCP connection to a control unit: a line per command or reply. Replies
	/// come in the order of the queries, so the replies to the status queries that this class sends
	/// itself (after each flush and each timed-out read) are told apart by their place in that
	/// order.
	/// </summary>
	public class ControlUnitIO : IControlUnitIO, IDisposable
	{
		/// <summary>Time allowed for a read that names none, in ms.</summary>
		public const int DefaultTimeout = 10000;

		/// <summary>Status byte bit that the unit sets while its error queue holds errors.</summary>
		public const int ErrorQueueBit = 4;

		/// <summary>Connects to "host:port".</summary>
		public ControlUnitIO(string address)
		{
			int colon = address.LastIndexOf(':');
			if (colon < 0) throw new ArgumentException("address must be host:port", "address");
			this.address = address;
			client = new TcpClient();
			client.NoDelay = true;
			client.Connect(address.Substring(0, colon), int.Parse(address.Substring(colon + 1), CultureInfo.InvariantCulture));
			stream = client.GetStream();
			received = new StringBuilder();
			queue = new StringBuilder();
			owed = new Queue();
			sync = new object();
		}

		public event EventHandler ErrorOccurred;

		public void AssertOnline()
		{
			lock (sync)
			{
				Socket socket = client.Client;
				if (!client.Connected || (socket.Poll(0, SelectMode.SelectRead) && socket.Available == 0))
				{
					throw new IOException("Control unit at " + address + " is offline");
				}
			}
		}

		/// <summary>Reads and drops the replies that have arrived.</summary>
		public void ClearBuffer()
		{
			lock (sync)
			{
				string line;
				while ((line = TakeLine(0)) != null) Settle(line);
			}
		}

		public void Write(ScpiCommand command)
		{
			lock (sync)
			{
				if (queueing) queue.Append(command.Text).Append('\n');
				else Send(command.Text + "\n");
			}
		}

		public string ReadAsString(int timeout)
		{
			lock (sync)
			{
				SendQueued();
				DateTime deadline = DateTime.UtcNow.AddMilliseconds(timeout);
				while (true)
				{
					int left = (int)(deadline - DateTime.UtcNow).TotalMilliseconds;
					string line = TakeLine(Math.Max(left, 0));
					if (line == null)
					{
						AskStatus();
						throw new TimeoutException("No reply from " + address + " within " + timeout + " ms");
					}
					if (Settle(line)) return line;
				}
			}
		}

		public string[] ReadCsvAsStringArray()
		{
			return ReadCsvAsStringArray(DefaultTimeout);
		}

		public string[] ReadCsvAsStringArray(int timeout)
		{
			return SplitCsv(ReadAsString(timeout));
		}

		public string QueryAsString(ScpiCommand query, int timeout)
		{
			lock (sync)
			{
				Write(query);
				return ReadAsString(timeout);
			}
		}

		public void OpenQueue()
		{
			lock (sync) queueing = true;
		}

		public void FlushQueue()
		{
			lock (sync)
			{
				if (SendQueued()) AskStatus();
			}
		}

		public void CloseQueue()
		{
			lock (sync)
			{
				FlushQueue();
				queueing = false;
			}
		}

		public void ResetQueue()
		{
			lock (sync) queue.Length = 0;
		}

		public bool WaitForIssue(TimeSpan span)
		{
			lock (sync)
			{
				SendQueued();
				return HasLine() || client.Client.Poll((int)(span.TotalMilliseconds * 1000), SelectMode.SelectRead);
			}
		}

		public void Dispose()
		{
			client.Close();
		}

		/// <summary>Splits a reply at commas outside quotes and drops the quotes.</summary>
		public static string[] SplitCsv(string line)
		{
			ArrayList fields = new ArrayList();
			StringBuilder field = new StringBuilder();
			bool quoted = false;
			foreach (char c in line)
			{
				if (c == '"') quoted = !quoted;
				else if (c == ',' && !quoted)
				{
					fields.Add(field.ToString());
					field.Length = 0;
				}
				else field.Append(c);
			}
			fields.Add(field.ToString());
			return (string[])fields.ToArray(typeof(string));
		}

		private bool SendQueued()
		{
			if (queue.Length == 0) return false;
			string text = queue.ToString();
			queue.Length = 0;
			Send(text);
			return true;
		}

		private void Send(string text)
		{
			foreach (string line in text.Split('\n'))
			{
				if (line.Split(' ')[0].EndsWith("?")) owed.Enqueue(false);
			}
			Transmit(text);
		}

		private void Transmit(string text)
		{
			byte[] bytes = Encoding.ASCII.GetBytes(text);
			stream.Write(bytes, 0, bytes.Length);
		}

		/// <summary>
		/// Asks the status byte. Its reply is read at once when no other reply is owed before it,
		/// otherwise when the replies before it have been read.
		/// </summary>
		private void AskStatus()
		{
			Transmit(new StbQ().Text + "\n");
			owed.Enqueue(true);
			if (owed.Count == 1)
			{
				string line = TakeLine(DefaultTimeout);
				if (line != null) Settle(line);
			}
		}

		/// <summary>Accounts for a reply; false when it answered the class's own status query.</summary>
		private bool Settle(string line)
		{
			if (owed.Count == 0 || !(bool)owed.Dequeue()) return true;
			int status;
			if (int.TryParse(line.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out status)
				&& (status & ErrorQueueBit) != 0 && ErrorOccurred != null)
			{
				ErrorOccurred(this, EventArgs.Empty);
			}
			return false;
		}

		private bool HasLine()
		{
			for (int i = 0; i < received.Length; i++)
			{
				if (received[i] == '\n') return true;
			}
			return false;
		}

		/// <summary>The next line, waiting up to timeout ms; null when none came.</summary>
		private string TakeLine(int timeout)
		{
			DateTime deadline = DateTime.UtcNow.AddMilliseconds(timeout);
			byte[] buffer = new byte[4096];
			while (!HasLine())
			{
				int left = (int)(deadline - DateTime.UtcNow).TotalMilliseconds;
				if (!client.Client.Poll(Math.Max(left, 0) * 1000, SelectMode.SelectRead))
				{
					return null;
				}
				int count = stream.Read(buffer, 0, buffer.Length);
				if (count == 0) throw new IOException("Control unit at " + address + " closed the connection");
				received.Append(Encoding.ASCII.GetString(buffer, 0, count));
			}
			string text = received.ToString();
			int end = text.IndexOf('\n');
			received.Remove(0, end + 1);
			return text.Substring(0, end).TrimEnd('\r');
		}

		private string address;
		private TcpClient client;
		private NetworkStream stream;
		private StringBuilder received;
		private StringBuilder queue;
		private bool queueing;
		// One entry per reply still to come: true for the class's own status queries.
		private Queue owed;
		private object sync;
	}
}
