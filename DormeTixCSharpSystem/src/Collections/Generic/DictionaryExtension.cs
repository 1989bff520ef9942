/*
 * Reports true for a null dictionary or one holding no entries.
 */
using System.Collections.Generic;

namespace DormeTix.CSharp.System.Collections.Generic
{
	public static class DictionaryExtension
	{
		public static bool IsNullOrEmpty<T1 , T2>(this Dictionary<T1 , T2> dic)
		{
			return dic == null || dic.Count == 0;
		}
	}
}
