namespace Agilent.B1500.DataModels
{
	/// <summary>
	/// A number: a measured value, or a setting of a setup (start, stop, compliance ...).
	/// </summary>
	public class QualifiedDouble : IQualifiedDouble
	{
		public QualifiedDouble(double value)
		{
			this.value = value;
		}

		public double Value
		{
			get { return value; }
			set { this.value = value; }
		}

		private double value;
	}
}
