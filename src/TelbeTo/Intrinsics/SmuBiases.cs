namespace Agilent.B1500.Instrumentation.Models.TelbeTo.Intrinsics
{
	/// <summary>
	/// A voltage an SMU is held at: Level in V, Compliance the current limit in A.
	/// </summary>
	public class SmuVBias
	{
		public SmuVBias(double level, double compliance)
		{
			this.level = level;
			this.compliance = compliance;
		}

		public double Level
		{
			get { return level; }
		}

		public double Compliance
		{
			get { return compliance; }
		}

		private double level;
		private double compliance;
	}

	/// <summary>
	/// A current an SMU is held at: Level in A, Compliance the voltage limit in V.
	/// </summary>
	public class SmuIBias
	{
		public SmuIBias(double level, double compliance)
		{
			this.level = level;
			this.compliance = compliance;
		}

		public double Level
		{
			get { return level; }
		}

		public double Compliance
		{
			get { return compliance; }
		}

		private double level;
		private double compliance;
	}
}
