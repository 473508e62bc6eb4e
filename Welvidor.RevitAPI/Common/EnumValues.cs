using System;

namespace Welvidor.RevitAPI.Common
{
	/// <summary>
	/// Tells whether a value is one of the named values of its enum.
	/// </summary>
	public static class EnumValues<T> where T : struct
	{
		public static bool Contains(T value)
		{
			return Enum.IsDefined(typeof(T), value);
		}
	}
}
