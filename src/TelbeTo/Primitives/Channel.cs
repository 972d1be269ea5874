namespace Agilent.B1500.Instrumentation.Models.TelbeTo.Primitives
{
	/// <summary>
	/// A channel: its frame index into Cuios and its number on that frame, (@Number).
	/// </summary>
	public class Channel
	{
		public Channel(int frameIndex, int number)
		{
			this.frameIndex = frameIndex;
			this.number = number;
		}

		public int FrameIndex
		{
			get { return frameIndex; }
		}

		public int Number
		{
			get { return number; }
		}

		public override bool Equals(object obj)
		{
			Channel other = obj as Channel;
			return other != null && other.frameIndex == frameIndex && other.number == number;
		}

		public override int GetHashCode()
		{
			return frameIndex * 100 + number;
		}

		public override string ToString()
		{
			return frameIndex + ":(@" + number + ")";
		}

		private int frameIndex;
		private int number;
	}
}
