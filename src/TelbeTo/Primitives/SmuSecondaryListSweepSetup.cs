using Agilent.B1500.DataModels;
using Agilent.B1500.Details;

namespace Agilent.B1500.Instrumentation.Models.TelbeTo.Primitives
{
	/// <summary>
	/// The steps of a secondary list sweep: the values of Sources (row 0, V or A), one per step.
	/// </summary>
	public class SmuSecondaryListSweepSetup
	{
		internal SmuSecondaryListSweepSetup(SecondaryIvListSweepSetup owner)
		{
			this.owner = owner;
			sources = new ListSweepSourceTable(1);
			compliance = new QualifiedDouble(0.1);
		}

		/// <summary>True unless the secondary's Effective is Disabled.</summary>
		public bool Enabled
		{
			get { return owner.Effective != SecondaryIvListSweepSetup.SetupSwitch.Disabled; }
		}

		/// <summary>The count of steps: the count of values.</summary>
		public int Count
		{
			get { return sources.Depth; }
		}

		public ListSweepSourceTable Sources
		{
			get { return sources; }
		}

		public QualifiedDouble Compliance
		{
			get { return compliance; }
		}

		public bool Pulsed
		{
			get { return pulsed; }
			set { pulsed = value; }
		}

		/// <summary>Sets the source to the value of step j.</summary>
		public void Step(int j)
		{
			owner.WriteLevel(sources[0][j]);
		}

		internal SmuSecondaryListSweepSetup Copy(SecondaryIvListSweepSetup owner)
		{
			SmuSecondaryListSweepSetup copy = (SmuSecondaryListSweepSetup)MemberwiseClone();
			copy.owner = owner;
			copy.sources = sources.Copy();
			copy.compliance = new QualifiedDouble(compliance.Value);
			return copy;
		}

		private SecondaryIvListSweepSetup owner;
		private ListSweepSourceTable sources;
		private QualifiedDouble compliance;
		private bool pulsed;
	}
}
