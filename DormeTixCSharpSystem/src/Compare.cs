namespace DormeTix.CSharp.System
{
	public static class Compare
	{
		public static bool SetStruct<T>(ref this T cV, T nV) where T : struct
		{
			if(global::System.Collections.Generic.EqualityComparer<T>.Default.Equals(cV, nV))
				return false;

			cV = nV;
			return true;
		}
	}
}
