namespace Agilent.B1500.Library.ServiceInterface
{
	/// <summary>
	/// Base of the type that names the code part of a function module.
	/// </summary>
	public class CodeModule
	{
	}
}
