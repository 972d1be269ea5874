using System.Collections;
using Agilent.B1500.Instrumentation.Models.TelbeTo.Primitives;

namespace Agilent.B1500.Instrumentation.Models.TelbeTo.Intrinsics
{
	/// <summary>
	/// A module slot of a frame, numbered frame * 100 + slot.
	/// </summary>
	public class ModuleSlot : Slot
	{
		public const int MaxFrames = 4;
		public const int SlotsPerFrame = 10;

		public ModuleSlot(int number) : base(number)
		{
		}

		/// <summary>
		/// Every slot that a system can have: 1 to 10, 101 to 110, 201 to 210 and 301 to 310.
		/// </summary>
		public static ModuleSlot[] Enumerate()
		{
			ArrayList slots = new ArrayList();
			for (int frame = 0; frame < MaxFrames; frame++)
			{
				for (int slot = 1; slot <= SlotsPerFrame; slot++)
				{
					slots.Add(new ModuleSlot(frame * 100 + slot));
				}
			}
			return (ModuleSlot[])slots.ToArray(typeof(ModuleSlot));
		}
	}
}
