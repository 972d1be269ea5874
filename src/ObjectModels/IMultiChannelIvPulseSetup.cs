namespace Agilent.B1500.ObjectModels
{
	/// <summary>The pulses of the pulsed SMU outputs of a multi-channel measurement.</summary>
	public interface IMultiChannelIvPulseSetup
	{
	}
}
