namespace Agilent.B1500.Instrumentation.Models.TelbeTo.Primitives
{
	/// <summary>
	/// What every setup works on: the units and their configuration.
	/// </summary>
	public interface ISetupContext
	{
		/// <summary>The first frame's unit.</summary>
		IControlUnitIO Cuio { get; }

		IControlUnitIOCollection Cuios { get; }

		Configuration Configuration { get; }
	}
}
