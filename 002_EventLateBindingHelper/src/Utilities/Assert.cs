/*
 * Throws a plain Exception carrying the given message when the checked condition is false.
 */
using System;

namespace Utilities
{
    public static class Assert
    {
        internal static void IsTrue(bool assertedCondition, string errorMessage)
        {
            if (!assertedCondition)
            {
                throw new Exception(errorMessage);
            }
        }
    }
}
