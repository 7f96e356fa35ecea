/*
 * Holds five public integers, each set to -1 until assigned.
 */
namespace eMonLib
{
	public class DrivePercent
	{
		public int i1 = -1;
		public int i2 = -1;
		public int i3 = -1;
		public int i4 = -1;
		public int i5 = -1;
	}
}
