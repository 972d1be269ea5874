using Agilent.B1500.DataModels;

namespace Agilent.B1500.Instrumentation.Models.Spa.Functions
{
	/// <summary>Takes one row of data; null ends the data. A negative result asks for no more rows.</summary>
	public delegate int DataSinkingMethod(IQualifiedDouble[] buffer);

	/// <summary>Takes several rows at once; flushing marks the last call of a measurement.</summary>
	public delegate int BulkyDataSinkingMethod(IQualifiedDouble[][] buffer, bool flushing);
}
