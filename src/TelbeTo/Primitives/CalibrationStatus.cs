/*
 * Three fixed descriptors, each pairing a four-character code with its text, name a module's
 * calibration state: not yet calibrated, passed or failed.
 */
using Agilent.B1500.DataModels;

namespace Agilent.B1500.Instrumentation.Models.TelbeTo.Primitives
{
	/// <summary>
	/// The results of a module's self-calibration.
	/// </summary>
	public static class CalibrationStatus
	{
		public static readonly IDescriptor None = new Descriptor("----", "Not calibrated yet.");
		public static readonly IDescriptor Pass = new Descriptor("PASS", "Calibration passed.");
		public static readonly IDescriptor Fail = new Descriptor("FAIL", "Calibration failed.");
	}
}
