/*
 * Treats a null array and a zero-length array alike as empty.
 */
namespace DormeTix.CSharp.System
{
	public static class ArrayExtension
	{
		public static bool IsNullOrEmpty<T>(this T[] array)
		{
			return array == null || array.Length == 0;
		}
	}
}
