namespace Agilent.B1500.Instrumentation.Bus.ServiceInterface
{
	/// <summary>
	/// Thrown when a control unit gives no reply within the time allowed for a read.
	/// </summary>
	public class TimeoutException : System.TimeoutException
	{
		public TimeoutException(string message) : base(message)
		{
		}
	}
}
