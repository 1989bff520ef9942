/*
 * Reports true when the collection is null or its Count is zero.
 */
using System.Collections.Generic;

namespace DormeTix.CSharp.System.Collections
{
	public static class CollectionExtension
	{
		public static bool IsNullOrEmpty<T>(this ICollection<T> collection)
		{
			return collection == null || collection.Count == 0;
		}
	}
}
