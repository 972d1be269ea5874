namespace Agilent.B1500.Instrumentation.Models.TelbeTo.Primitives
{
	/// <summary>
	/// An error code that a control unit reports, e.g. -222.
	/// </summary>
	public struct ErrorCode
	{
		public ErrorCode(int code)
		{
			this.code = code;
		}

		private int code;
	}
}
