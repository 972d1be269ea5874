using Agilent.B1500.DataModels;

namespace Agilent.B1500.Instrumentation.Models.TelbeTo.Primitives
{
	/// <summary>
	/// Base of the monitor setups: which channels a measurement reads (those whose "V{n}" or
	/// "I{n}" the last selection holds) and the "Time" column, the time stamp of the first of them.
	/// </summary>
	public abstract class IvMonitorSetup : Setup
	{
		/// <param name="waiting">False: the reader returns -2 at once while a point is still to come.</param>
		protected IvMonitorSetup(ISetupContext context, bool waiting) : base(context)
		{
			this.waiting = waiting;
			sequence = new ChannelSequence();
		}

		public ChannelSequence Sequence
		{
			get { return sequence; }
		}

		/// <summary>A copy without the channels of a selection, which its own SelectData gives it.</summary>
		public object Clone()
		{
			IvMonitorSetup copy = (IvMonitorSetup)MemberwiseClone();
			copy.sequence = new ChannelSequence();
			copy.reader = null;
			return copy;
		}

		public void CollectTimeStampData(DatumDescriptorSet data)
		{
			data.Add(new DatumDescriptor("Time"));
		}

		public void ApplyTriggerCount(int count)
		{
			WriteTo(sequence.GetMonitoredChannels(), ":TRIG:COUN", count.ToString());
		}

		public virtual IChannelDataReader SelectData(DatumDescriptorSet selection)
		{
			sequence.Select(Context, selection);
			reader = new ChannelDataReader(Context, selection, waiting);
			ChannelCollection channels = sequence.GetMonitoredChannels();
			// The monitor ends with the run of its first channel, or at once when nothing is measured.
			reader.Pace(channels.Count > 0 ? channels[0] : null);
			if (channels.Count > 0) reader.Offer("Time", channels[0], 'T');
			return reader;
		}

		/// <summary>Makes the reader start at the first point of the next run.</summary>
		public override void SetUp()
		{
			if (reader != null) reader.ClearDataEnded();
		}

		/// <summary>The monitored channels.</summary>
		public class ChannelSequence
		{
			internal ChannelSequence()
			{
				channels = new ChannelCollection();
			}

			public ChannelCollection GetMonitoredChannels()
			{
				return channels;
			}

			/// <summary>Takes every configured SMU whose V or I column the selection holds.</summary>
			internal void Select(ISetupContext context, DatumDescriptorSet selection)
			{
				ChannelCollection selected = new ChannelCollection();
				foreach (ChannelUnit unit in context.Configuration.GetChannelUnits())
				{
					string n = unit.Slot.Number.ToString();
					if (unit is Smu && (selection.IndexOf(new DatumDescriptor("V" + n)) >= 0 || selection.IndexOf(new DatumDescriptor("I" + n)) >= 0))
					{
						selected.Add(unit.Channel);
					}
				}
				channels = selected;
			}

			private ChannelCollection channels;
		}

		private bool waiting;
		private ChannelSequence sequence;
		private ChannelDataReader reader;
	}
}
