using System;

namespace Agilent.B1500.InterOpModels
{
	/// <summary>
	/// Base of the objects that callers in other application domains or processes reach by
	/// reference.
	/// </summary>
	public class AutoMarshalByRefObject : MarshalByRefObject
	{
	}
}
