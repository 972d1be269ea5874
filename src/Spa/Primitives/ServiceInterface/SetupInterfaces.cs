namespace Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface
{
	/// <summary>The output ports of every channel.</summary>
	public interface IMultiChannelPortSetup
	{
	}

	/// <summary>The SMUs held at a bias during a measurement.</summary>
	public interface IMultiChannelBiasSetup
	{
	}

	/// <summary>The analog-to-digital converter of the measuring channels.</summary>
	public interface IAdcSetup
	{
	}

	/// <summary>Extra waiting before each point.</summary>
	public interface IWaitTimeSetup
	{
	}

	/// <summary>The pulse generator modules.</summary>
	public interface IMultiChannelSpguSetup
	{
	}

	/// <summary>The selector's semiconductor relays.</summary>
	public interface ISelectorSemiconductorRelaySetup
	{
	}

	/// <summary>The point timing of an I/V sweep.</summary>
	public interface IIvSweepTimingSetup
	{
	}
}
