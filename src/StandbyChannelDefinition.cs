using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Xml.Serialization;
using Agilent.B1500.DataModels;
using Agilent.B1500.Library;
using Agilent.B1500.Library.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.TelbeTo.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.TelbeTo.Primitives;
using Agilent.B1500.Instrumentation.Models.Spa.Functions.ServiceInterface;

namespace Agilent.B1500.Instrumentation.Models.TelbeTo.Functions
{
	[FunctionModule(typeof(CodeModule), typeof(DataModule), typeof(PrivateProfile), ModificationControl = false)]
	[Guid("CD458D94-ECBE-47f6-BF24-4A4A3233C2CC")]
	[XmlRoot("StandbyChannelDefinition", Namespace="Agilent.B1500.Instrumentation.Models.TelbeTo.Functions")]
	public class StandbyChannelDefinition : FunctionModule, IStandbyChannelDefinition
	{
		#region Fields
		private ArrayList assignments;
		#endregion

		public StandbyChannelDefinition()
		{
			assignments = new ArrayList();
		}
		
		/// <summary>
		///    Assignments to SMUs of standby operation.
		/// </summary>
		public StandbyChannelAssignment[] Assignments
		{
			get { return (StandbyChannelAssignment[])assignments.ToArray(typeof(StandbyChannelAssignment)); }
			set
			{
				Throw.ForNull(value);
				assignments = new ArrayList(value);
			}
		}

		#region IStandbyChannelDefinition implementation
		/// <summary>
		///    The number of assignments.
		/// </summary>
		public int Count
		{
			get { return assignments.Count; }
		}

		IStandbyChannelAssignment IStandbyChannelDefinition.this[int index]
		{
			get { return GetAssignmentAt(index); }
		}


		/// <summary>
		///    Acquire an assignment at the specified index.
		/// </summary>
		/// <param name="index">An assignment index.</param>
		public StandbyChannelAssignment this[int index]
		{
			get { return GetAssignmentAt(index); }
		}

		/// <summary>
		///    Add an empty assignment.
		/// </summary>
		/// <returns>Assignment with no SMU connected.</returns>
		public StandbyChannelAssignment Add()
		{
			StandbyChannelAssignment assignment = new StandbyChannelAssignment();
			int index = assignments.Add(assignment);
			return (StandbyChannelAssignment)assignments[index];
		}

		/// <summary>
		///    Remove an assignment.
		/// </summary>
		/// <param name="item">Assignment to remove.</param>
		public void Remove(IStandbyChannelAssignment item)
		{
			//	Abandoned removals are O(N)...
			assignments.Remove(item);
		}

		/// <summary>
		///    Relocate an assignment at specific position to 
		///    the specified value forward or backward.
		/// </summary>
		/// <param name="item">Assignment to relocate.</param>
		/// <param name="step">Step of relocation.</param>
		/// <returns>Index of new position.</returns>
		public int Move(IStandbyChannelAssignment item, int step)
		{
			// Example: with 4 items, moving index 3 by +2 gives (3+2)%4 = 1.
			int oldIndex = assignments.IndexOf(item);
			if (oldIndex < 0)
			{
				throw new ArgumentException();
			}

			// Wraps in both directions, so any step lands in range; Count is at least 1 here since
			// the item was found.
			int newIndex = CirculateIndex(oldIndex + step);

			//	Abandoned moves are O(N).
			object target = assignments[oldIndex];
			assignments.RemoveAt(oldIndex);
			assignments.Insert(newIndex, target);

			return newIndex;
		}

		/// <summary>
		///    Check the definition for consistency.
		/// </summary>
		public void Verify()
		{
			//	Asserting channel duplication is necessary.
			AssertChannelUniqueness();

			//	On the way there's nothing additional to do but ask
			//	invoked assignments for verifications.
			for (int i = 0; i < assignments.Count; i++)
			{
				StandbyChannelAssignment assignment = (StandbyChannelAssignment)assignments[i];
				assignment.Verify();
			}
		}
		#endregion
		#region Extensions for StandbyChannelControl
		//	This method aborbs theese differencies;
		//		descriptor(Unit) -- no corresponding SMU in the line,
		//		SMU in the line -- no corresponding descriptor(Unit),
		//	which may occur after the attaching and/or detaching to the line.
		public StandbyChannelAssignment FindAssignmentFor(SmuDescriptor unit)
		{
			for (int i = 0; i < assignments.Count; i++)
			{
				StandbyChannelAssignment assignment = (StandbyChannelAssignment)assignments[i];
				if (assignment.Unit.Equals(unit))
				{
					return assignment;
				}
			}

			return null;
		}

		/// <summary>
		/// False both for a unit not listed and for a listed unit that cannot or is not set to
		/// stand by.
		/// </summary>
		public bool IsStandby(Smu unit)
		{
			for (int i = 0; i < assignments.Count; i++)
			{
				StandbyChannelAssignment assignment = (StandbyChannelAssignment)assignments[i];
				if (assignment.GetSmu().Equals(unit))
				{
					return assignment.CanStandby && assignment.Standby;
				}
			}

			return false;
		}
		#endregion
		#region Helper stuffs
		private void AssertChannelUniqueness()
		{
			//	This intended that the array is quite small,
			//	so that the simplest algorithm O(N*N) is adopted.

			for (int i = 0; i < assignments.Count; i++)
			{
				StandbyChannelAssignment assignment = (StandbyChannelAssignment)assignments[i];

				for (int j = i + 1; j < assignments.Count; j++)
				{
					StandbyChannelAssignment duplicant = (StandbyChannelAssignment)assignments[j];

					if (assignment.Unit.Equals(duplicant.Unit))
					{
						throw new DuplicateStandbyChannelAssignmentException(assignment.Unit.ToString());
					}
				}
			}
		}

		private StandbyChannelAssignment GetAssignmentAt(int index)
		{
			if (index < 0 || index >= assignments.Count)
			{
				throw new ArgumentOutOfRangeException();
			}

			return (StandbyChannelAssignment)assignments[index];
		}

		private int CirculateIndex(int index)
		{
			index %= assignments.Count;
			if (index >= 0)
			{
				return index;
			}
			else
			{
				// C# % keeps the sign of the dividend: -1 % 4 is -1, so 4 + -1 gives 3.
				return assignments.Count + index;
			}
		}
		#endregion
	}
}
