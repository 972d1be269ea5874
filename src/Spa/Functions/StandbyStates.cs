namespace Agilent.B1500.Instrumentation.Models.Spa.Functions
{
	/// <summary>
	/// Whether the standby SMUs are held at their biases (SmuOn) or not (SmuOff).
	/// </summary>
	public enum StandbyStates
	{
		SmuOff,
		SmuOn
	}
}
