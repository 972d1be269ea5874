/*
 * Configures a second SMU that sweeps in step with a PrimaryIvSweepSetup. It keeps its own Start
 * and Stop but takes the point count, pulse choice and compliance from the primary's Sweep. Its
 * output switch follows the primary's Effective value only while Enabled is set.
 */
using Agilent.B1500.DataModels;

namespace Agilent.B1500.Instrumentation.Models.TelbeTo.Primitives
{
	/// <summary>
	/// An SMU that sweeps alongside the primary one, from its own Start to Stop, with the primary's
	/// source mode, points and compliance.
	/// </summary>
	public class SynchronousIvSweepSetup : SmuIvSourceSetup
	{
		internal SynchronousIvSweepSetup(PrimaryIvSweepSetup primary) : base(primary.Context, new SmuDescriptor("SMU2"))
		{
			this.primary = primary;
			start = new QualifiedDouble(0.0);
			stop = new QualifiedDouble(1.0);
		}

		public bool Enabled
		{
			get { return enabled; }
			set { enabled = value; }
		}

		public QualifiedDouble Start
		{
			get { return start; }
		}

		public QualifiedDouble Stop
		{
			get { return stop; }
		}

		public override void SetUp()
		{
			// Nothing is written unless the base reports the channel as Used. The points come from
			// the primary at SetUp time, so both sweeps share one point count.
			if (Used) WriteSweep(start.Value, stop.Value, primary.Sweep.Points, primary.Sweep.SynchronousPulsed);
		}

		public override void ConfineSourceRange()
		{
			Confine(start, Volt);
			Confine(stop, Volt);
		}

		internal PrimaryIvSweepSetup Primary
		{
			set { primary = value; }
		}

		protected override int Switch
		{
			// Clearing Enabled forces 0. Otherwise the primary's Effective value, cast to int, is
			// passed through unchanged.
			get { return enabled ? (int)primary.Effective : 0; }
		}

		protected override QualifiedDouble Limit
		{
			get { return primary.Sweep.Compliance; }
		}

		protected override void Detach()
		{
			// The values stay the same, but the objects become new instances, so this setup no
			// longer shares Start or Stop with any other setup that held the previous ones.
			start = new QualifiedDouble(start.Value);
			stop = new QualifiedDouble(stop.Value);
		}

		private PrimaryIvSweepSetup primary;
		private bool enabled;
		private QualifiedDouble start;
		private QualifiedDouble stop;
	}
}
