namespace Agilent.B1500.Library.ServiceInterface
{
	/// <summary>
	/// Base of the type that names the data part of a function module.
	/// </summary>
	public class DataModule
	{
	}
}
