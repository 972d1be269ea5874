using System;
using System.Collections;
using System.Globalization;
using System.Threading;
using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.TelbeTo.Intrinsics;
using TimeoutException = Agilent.B1500.Instrumentation.Bus.ServiceInterface.TimeoutException;

namespace Agilent.B1500.Instrumentation.Models.TelbeTo.Primitives
{
	/// <summary>
	/// Reads columns point by point with :FETC:POIN? k: each column is a quantity of a channel's
	/// reading, 'V' voltage, 'I' current, 'T' time stamp or 'N' the sample number (k + 1).
	/// </summary>
	public class ChannelDataReader : IChannelDataReader
	{
		/// <param name="selection">The data asked for; the columns follow its order.</param>
		/// <param name="waiting">False: Read returns -2 after a millisecond while the point is still to come.</param>
		public ChannelDataReader(ISetupContext context, DatumDescriptorSet selection, bool waiting)
		{
			this.context = context;
			this.selection = selection;
			this.waiting = waiting;
			columns = new ArrayList();
			dscrs = new DatumDescriptorSet();
		}

		/// <summary>Adds the column when the selection holds its name.</summary>
		public void Offer(string name, Channel channel, char quantity)
		{
			int rank = selection.IndexOf(new DatumDescriptor(name));
			if (rank < 0 || dscrs.IndexOf(selection[rank]) >= 0) return;
			int at = 0;
			while (at < columns.Count && ((Column)columns[at]).Rank < rank) at++;
			columns.Insert(at, new Column(selection[rank], channel, quantity, rank));
			dscrs = new DatumDescriptorSet();
			foreach (Column column in columns) dscrs.Add(column.Datum);
		}

		public DatumDescriptorSet DatumDscrs
		{
			get { return dscrs; }
		}

		public bool DataEnded
		{
			get { return ended; }
		}

		/// <summary>
		/// Makes the reader follow the channel's points even without a column of it, so that it
		/// ends with the run; with no channel it has ended at once.
		/// </summary>
		public void Pace(Channel channel)
		{
			paced = true;
			pace = channel;
		}

		public int Read(int timeout, IQualifiedDouble[] buffer, int offset)
		{
			if (columns.Count == 0 && !paced) return 0;
			ArrayList channels = new ArrayList();
			foreach (Column column in columns)
			{
				if (!channels.Contains(column.Channel)) channels.Add(column.Channel);
			}
			if (channels.Count == 0 && pace != null) channels.Add(pace);
			if (channels.Count == 0)
			{
				ended = true;
				return -1;
			}
			DateTime deadline = DateTime.UtcNow.AddMilliseconds(timeout);
			Hashtable readings = new Hashtable();
			foreach (Channel channel in channels)
			{
				string[] reading = null;
				while (reading == null)
				{
					IControlUnitIO cuio = context.Cuios[channel.FrameIndex];
					string reply = cuio.QueryAsString(new ChannelCommand(":FETC:POIN?", point.ToString(CultureInfo.InvariantCulture), channel), timeout).Trim();
					if (reply == "END")
					{
						ended = true;
						return -1;
					}
					if (reply != "NONE") readings[channel] = reading = reply.Split(',');
					else if (DateTime.UtcNow > deadline && waiting) throw new TimeoutException("Point " + point + " of channel " + channel + " did not come within " + timeout + " ms");
					else
					{
						Thread.Sleep(1);
						if (!waiting) return -2;
					}
				}
			}
			for (int i = 0; i < columns.Count; i++)
			{
				Column column = (Column)columns[i];
				string[] reading = (string[])readings[column.Channel];
				double value = column.Quantity == 'N' ? point + 1 : double.Parse(reading["VIT".IndexOf(column.Quantity)], CultureInfo.InvariantCulture);
				buffer[offset + i] = new QualifiedDouble(value);
			}
			point++;
			return columns.Count;
		}

		public void ClearDataEnded()
		{
			ended = false;
			point = 0;
		}

		public DatumDescriptorSet CloneDatumDscrs()
		{
			return dscrs.Clone();
		}

		private class Column
		{
			public Column(DatumDescriptor datum, Channel channel, char quantity, int rank)
			{
				Datum = datum;
				Channel = channel;
				Quantity = quantity;
				Rank = rank;
			}

			public readonly DatumDescriptor Datum;
			public readonly Channel Channel;
			public readonly char Quantity;
			public readonly int Rank;
		}

		private ISetupContext context;
		private DatumDescriptorSet selection;
		private bool waiting;
		private ArrayList columns;
		private DatumDescriptorSet dscrs;
		private bool paced;
		private Channel pace;
		private volatile bool ended;
		private int point;
	}
}
