/*
 * Describes how one secondary sweep source steps and turns a step index into a level. Step spaces
 * Count values evenly from Start to Stop and passes the result to the owning
 * SecondaryIvSweepSetup's WriteLevel. Enabled follows the owner's Effective switch, and Copy binds
 * a duplicate to a new owner.
 */
using Agilent.B1500.DataModels;

namespace Agilent.B1500.Instrumentation.Models.TelbeTo.Primitives
{
	/// <summary>
	/// The steps of a secondary sweep: Count values from Start to Stop (V or A).
	/// </summary>
	public class SmuSecondarySweepSetup
	{
		internal SmuSecondarySweepSetup(SecondaryIvSweepSetup owner)
		{
			this.owner = owner;
			// A fresh setup has one step with Start and Stop both 0, so every Step writes 0 until
			// these are changed.
			count = 1;
			start = new QualifiedDouble(0.0);
			stop = new QualifiedDouble(0.0);
			compliance = new QualifiedDouble(0.1);
		}

		/// <summary>True unless the secondary's Effective is Disabled.</summary>
		public bool Enabled
		{
			get { return owner.Effective != SecondaryIvSweepSetup.SetupSwitch.Disabled; }
		}

		public int Count
		{
			get { return count; }
			set { count = value; }
		}

		public QualifiedDouble Start
		{
			get { return start; }
		}

		public QualifiedDouble Stop
		{
			get { return stop; }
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

		public bool MultiChannelPulsed
		{
			get { return multiChannelPulsed; }
			set { multiChannelPulsed = value; }
		}

		/// <summary>Sets the source to step j (0 = Start, Count - 1 = Stop).</summary>
		public void Step(int j)
		{
			// The spacing divides by Count - 1, so a Count of 1 or less uses a span of 0 and every
			// step writes Start instead of dividing by zero. For example, Count 5 from 0 to 2
			// gives a span of 0.5, and step 3 writes 1.5. j is not checked against Count.
			double span = count > 1 ? (stop.Value - start.Value) / (count - 1) : 0.0;
			owner.WriteLevel(start.Value + j * span);
		}

		internal SmuSecondarySweepSetup Copy(SecondaryIvSweepSetup owner)
		{
			// MemberwiseClone copies count and both pulse flags. The QualifiedDouble fields are
			// replaced so that edits to the copy's Start, Stop or Compliance do not reach this
			// instance.
			SmuSecondarySweepSetup copy = (SmuSecondarySweepSetup)MemberwiseClone();
			copy.owner = owner;
			copy.start = new QualifiedDouble(start.Value);
			copy.stop = new QualifiedDouble(stop.Value);
			copy.compliance = new QualifiedDouble(compliance.Value);
			return copy;
		}

		private SecondaryIvSweepSetup owner;
		private int count;
		private QualifiedDouble start;
		private QualifiedDouble stop;
		private QualifiedDouble compliance;
		private bool pulsed;
		private bool multiChannelPulsed;
	}
}
