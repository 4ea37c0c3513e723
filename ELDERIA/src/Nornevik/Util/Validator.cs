/*
 * Argument guards. AssertNotNull with a name is an extension method on any object and throws
 * ArgumentNullException. The IEnumerable overloads throw ValidationException instead.
 */
using System;
using System.Collections;
using System.ComponentModel.DataAnnotations;

namespace Nornevik.Util
{
    public static class Validator
    {
        public static void AssertNotNull(this object argumentValue, string argumentName)
        {
            if (argumentValue == null)
            {
                throw new ArgumentNullException(argumentName);
            }
        }

        public static void AssertNotNull(IEnumerable value)
        {
            if (value == null)
            {
                throw new ValidationException("Value cannot be null.");
            }
        }

        public static void AssertNotNullOrEmpty(IEnumerable value)
        {
            // Emptiness is tested by calling MoveNext on a fresh enumerator, so a lazy sequence is
            // run up to its first element.
            if (value == null || !value.GetEnumerator().MoveNext())
            {
                throw new ValidationException("Value cannot be null or empty.");
            }
        }
    }
}
