/*
 * Assigns a new struct value by reference and reports whether it changed.
 */
namespace DormeTix.CSharp.System
{
	public static class Compare
	{
		public static bool SetStruct<T>(ref this T currentValue, T newValue) where T : struct
		{
			// Equal values leave the target untouched and return false.
			if(global::System.Collections.Generic.EqualityComparer<T>.Default.Equals(currentValue, newValue))
				return false;

			currentValue = newValue;
			return true;
		}
	}
}
