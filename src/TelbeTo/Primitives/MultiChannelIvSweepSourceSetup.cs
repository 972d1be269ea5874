/*
 * Holds the two sources of a multi-channel I/V sweep and passes inspection, data collection, range
 * confinement, data selection and setup on to them. The Sources list puts each range of the
 * primary sweep first and the secondary last, so every pass walks them in the same order.
 * SelectData keeps the reader it builds so that a later SetUp can clear its data-ended state.
 * Defaults builds fresh primary and secondary parts both at construction and on Preset.
 */
using System.Collections;
using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;

namespace Agilent.B1500.Instrumentation.Models.TelbeTo.Primitives
{
	/// <summary>
	/// The sources of a multi-channel I/V sweep: the primary sweep, whose ranges sweep together,
	/// and the secondary steps (by default SMU2, disabled).
	/// </summary>
	public class MultiChannelIvSweepSourceSetup : Setup, IMultiChannelIvSweepSourceSetup
	{
		public MultiChannelIvSweepSourceSetup(ISetupContext context) : base(context)
		{
			Defaults();
		}

		public MultiChannelPrimaryIvSweepSetup Primary
		{
			get { return primary; }
		}

		public SecondaryIvSweepSetup Secondary
		{
			get { return secondary; }
		}

		public override void Preset(ISetupContext context)
		{
			base.Preset(context);
			Defaults();
		}

		public object Clone()
		{
			MultiChannelIvSweepSourceSetup copy = (MultiChannelIvSweepSourceSetup)MemberwiseClone();
			copy.primary = (MultiChannelPrimaryIvSweepSetup)primary.Clone();
			copy.secondary = (SecondaryIvSweepSetup)secondary.Clone();
			// The copy starts without a reader, so it never clears the data-ended state of this
			// setup's reader.
			copy.reader = null;
			return copy;
		}

		/// <summary>Throws SetupException without a range in use or points, or for an SMU that is not configured or sources twice.</summary>
		public void Inspect()
		{
			// Sweeping is false when SampleCount is below 1 or no range is Used, so an 11-point
			// sweep with every range unused fails here.
			if (!primary.Sweeping) throw new SetupException("The primary sweep has no range in use or no points");
			ChannelCollection channels = new ChannelCollection();
			foreach (SmuIvSourceSetup source in Sources)
			{
				// Only sources in use count; a range and the secondary both on SMU2 throw on the
				// second one met.
				if (!source.Used) continue;
				if (channels.Contains(source.Channel)) throw new SetupException(source.Unit + " sources twice");
				channels.Add(source.Channel);
			}
		}

		public void CollectData(DatumDescriptorSet data)
		{
			foreach (SmuIvSourceSetup source in Sources) source.CollectData(data);
		}

		public void ConfineSourceRange()
		{
			foreach (SmuIvSourceSetup source in Sources) source.ConfineSourceRange();
		}

		public IChannelDataReader SelectData(DatumDescriptorSet selection)
		{
			reader = new ChannelDataReader(Context, selection, true);
			foreach (SmuIvSourceSetup source in Sources) source.SelectData(reader);
			return reader;
		}

		public override void SetUp()
		{
			primary.SetUp();
			secondary.SetUp();
			// The reader is null until SelectData has run, so this clear is skipped before the
			// first selection.
			if (reader != null) reader.ClearDataEnded();
		}

		/// <summary>The ranges of the primary sweep, then the secondary.</summary>
		private ArrayList Sources
		{
			get
			{
				// A new list on each read, so ranges added to the primary's Sequence later are
				// included.
				ArrayList sources = new ArrayList();
				foreach (SmuIvSweepRangeSetup range in primary.Sequence) sources.Add(range);
				sources.Add(secondary);
				return sources;
			}
		}

		private void Defaults()
		{
			primary = new MultiChannelPrimaryIvSweepSetup(Context);
			secondary = new SecondaryIvSweepSetup(Context, new SmuDescriptor("SMU2"));
		}

		private MultiChannelPrimaryIvSweepSetup primary;
		private SecondaryIvSweepSetup secondary;
		private ChannelDataReader reader;
	}
}
