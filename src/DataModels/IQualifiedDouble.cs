namespace Agilent.B1500.DataModels
{
	/// <summary>
	/// A measured value as the data sinkers receive it.
	/// </summary>
	public interface IQualifiedDouble
	{
		double Value { get; }
	}
}
