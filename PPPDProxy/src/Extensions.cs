/*
 * Validates a string argument: null raises ArgumentNullException, and empty or whitespace-only
 * text raises ArgumentException naming the parameter.
 */
using System;

namespace PPPDProxy
{
	public static class Extensions
	{
		public static void ThrowExceptionIfNUllOrEmpty(this string value, string stringVariableName)
		{
			if (value == null)
				throw new ArgumentNullException(stringVariableName);

			if (value.Trim() == string.Empty)
				throw new ArgumentException(stringVariableName + " cannot be empty string", stringVariableName);
		}
	}
}
