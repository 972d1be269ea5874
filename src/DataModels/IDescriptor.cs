namespace Agilent.B1500.DataModels
{
	/// <summary>
	/// A named value, such as a diagnosis result or a target; callers compare and print it only.
	/// </summary>
	public interface IDescriptor
	{
	}
}
