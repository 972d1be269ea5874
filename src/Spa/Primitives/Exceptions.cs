using System;

namespace Agilent.B1500.Instrumentation.Models.Spa.Primitives
{
	/// <summary>
	/// A setup that the instrument cannot carry out.
	/// </summary>
	public class SetupException : Exception
	{
		public SetupException(string message) : base(message)
		{
		}
	}

	/// <summary>
	/// The instrument reported errors while a setup was applied; the message lists them.
	/// </summary>
	public class GenericSetupException : SetupException
	{
		public GenericSetupException(string message) : base(message)
		{
		}
	}

	/// <summary>
	/// Two data of a measurement have the same name.
	/// </summary>
	public class DuplicateDataNameException : SetupException
	{
		public DuplicateDataNameException(string name) : base("Datum named twice: " + name)
		{
		}
	}

	/// <summary>
	/// The pulse width lies outside the range from its least width to Max seconds that the pulsed outputs allow.
	/// </summary>
	public class SmuPulseWidthOutOfRangeException : SetupException
	{
		public SmuPulseWidthOutOfRangeException(double min, double max) : this("Pulse", min, max)
		{
		}

		protected SmuPulseWidthOutOfRangeException(string pulse, double min, double max)
			: base(pulse + " width must lie from " + min + " s to " + max + " s")
		{
			this.max = max;
		}

		public double Max
		{
			get { return max; }
		}

		private double max;
	}

	/// <summary>
	/// The width of a voltage pulse lies outside the range from its least width to Max seconds.
	/// </summary>
	public class SmuVPulseWidthOutOfRangeException : SmuPulseWidthOutOfRangeException
	{
		public SmuVPulseWidthOutOfRangeException(double min, double max) : base("Voltage pulse", min, max)
		{
		}
	}

	/// <summary>
	/// The width of a current pulse lies outside the range from its least width to Max seconds.
	/// </summary>
	public class SmuIPulseWidthOutOfRangeException : SmuPulseWidthOutOfRangeException
	{
		public SmuIPulseWidthOutOfRangeException(double min, double max) : base("Current pulse", min, max)
		{
		}
	}

	/// <summary>
	/// An I/V-t sampling has nothing to sample: no bias entry in use, or no SMU among the data it
	/// measures.
	/// </summary>
	public class IvtSamplingMonitoringException : SetupException
	{
		public IvtSamplingMonitoringException()
			: base("I/V-t sampling needs a bias entry in use and the V or I of an SMU among the selected data")
		{
		}
	}
}
