using System;

namespace Bounce.Unmanaged
{
// This class provides utility methods for enums.
	public static class EnumUtils
	{
		// This method takes an enum value as an argument and converts it to its corresponding long value.
		public static unsafe long ToLong<T>(T enumVal) where T : unmanaged, Enum
		{
			// Create a new long (64-bit integer) variable result that is initialized to zero.
			long result = default;

			// Cast the address of the result variable to a pointer to type T.
			// This allows us to treat the result variable as if it were of type T.
			*(T*) &result = enumVal;
			// Return the long value of the result variable, which now holds the enum value passed as an argument.
			return result;
		}

		// This method takes a long value as an argument and converts it to its corresponding enum value of type T.
		public static unsafe T FromLong<T>(long src) where T : unmanaged, Enum
		{
			// Cast the address of the src variable to a pointer to type T and then dereference it.
			// This allows us to treat the src variable as if it were of type T.
			return *(T*) &src;
		}
	}
}
