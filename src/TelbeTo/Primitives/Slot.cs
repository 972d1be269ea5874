using Agilent.B1500.Instrumentation.Models.Spa.Intrinsics.ServiceInterface;

namespace Agilent.B1500.Instrumentation.Models.TelbeTo.Primitives
{
	/// <summary>
	/// A module slot numbered frame * 100 + slot; slot 203 is slot 3 of frame 2.
	/// </summary>
	public class Slot : ISlot
	{
		public Slot(int number)
		{
			this.number = number;
		}

		public int Number
		{
			get { return number; }
		}

		public override bool Equals(object obj)
		{
			Slot other = obj as Slot;
			return other != null && other.number == number;
		}

		public override int GetHashCode()
		{
			return number;
		}

		public override string ToString()
		{
			return number.ToString();
		}

		private int number;
	}
}
