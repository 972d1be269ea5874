/*
 * Holds the primary sweep, the primary's synchronous source and the secondary, and runs each
 * measurement phase over them: Inspect checks them, the Collect methods gather their columns and
 * compliances, SelectData builds one reader for all, and SetUp programs them and rearms that
 * reader.
 */
using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.Spa.Functions.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives;

namespace Agilent.B1500.Instrumentation.Models.TelbeTo.Primitives
{
	/// <summary>
	/// The sources of an I/V sweep: the primary sweep (by default SMU1, a voltage sweep from 0 to
	/// 1 V in 11 points) and the secondary steps (by default disabled).
	/// </summary>
	public class IvSweepSourceSetup : Setup, IIvSweepSourceSetup
	{
		public IvSweepSourceSetup(ISetupContext context) : base(context)
		{
			Defaults();
		}

		public PrimaryIvSweepSetup Primary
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

		/// <summary>
		/// MemberwiseClone would share primary, secondary and reader with the original, so the
		/// first two are cloned and the reader dropped; the copy gets its own from SelectData.
		/// </summary>
		public object Clone()
		{
			IvSweepSourceSetup copy = (IvSweepSourceSetup)MemberwiseClone();
			copy.primary = (PrimaryIvSweepSetup)primary.Clone();
			copy.secondary = (SecondaryIvSweepSetup)secondary.Clone();
			copy.reader = null;
			return copy;
		}

		/// <summary>Throws SetupException without a primary sweep or points, or for an SMU that is not configured or sources twice.</summary>
		public void Inspect()
		{
			if (!primary.Used || primary.Sweep.Points < 1) throw new SetupException("The primary sweep has no points");
			ChannelCollection channels = new ChannelCollection();
			// Only sources in use count: with primary and secondary both on SMU1, the secondary
			// finds SMU1 collected and throws.
			foreach (SmuIvSourceSetup source in Sources)
			{
				if (!source.Used) continue;
				if (channels.Contains(source.Channel)) throw new SetupException(source.Unit + " sources twice");
				channels.Add(source.Channel);
			}
		}

		public void CollectData(DatumDescriptorSet data)
		{
			foreach (SmuIvSourceSetup source in Sources) source.CollectData(data);
		}

		public void CollectCurrentCompliance(CurrentComplianceTable table)
		{
			foreach (SmuIvSourceSetup source in Sources) source.CollectCurrentCompliance(table);
		}

		public void ConfineSourceRange()
		{
			primary.ConfineSourceRange();
			secondary.ConfineSourceRange();
		}

		public IChannelDataReader SelectData(DatumDescriptorSet selection)
		{
			// One reader is handed to all three sources in turn.
			reader = new ChannelDataReader(Context, selection, true);
			foreach (SmuIvSourceSetup source in Sources) source.SelectData(reader);
			return reader;
		}

		public override void SetUp()
		{
			primary.SetUp();
			secondary.SetUp();
			// Runs after the sources are set up, and only once SelectData has made a reader.
			if (reader != null) reader.ClearDataEnded();
		}

		private SmuIvSourceSetup[] Sources
		{
			// A new array on each call; its order decides which of two duplicates Inspect reports.
			get { return new SmuIvSourceSetup[] { primary, primary.Sweep.Synchronous, secondary }; }
		}

		private void Defaults()
		{
			// Fresh objects replace earlier ones, so Preset drops every prior setting of both
			// sweeps.
			primary = new PrimaryIvSweepSetup(Context, new SmuDescriptor("SMU1"));
			secondary = new SecondaryIvSweepSetup(Context, new SmuDescriptor("SMU2"));
		}

		private PrimaryIvSweepSetup primary;
		private SecondaryIvSweepSetup secondary;
		private ChannelDataReader reader;
	}
}
