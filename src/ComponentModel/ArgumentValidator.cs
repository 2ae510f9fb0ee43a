/*
 * Argument checks for the ComponentModel helpers.
 */
namespace CameraEnhanced.ComponentModel
{
    using System;

    internal static class ArgumentValidator
    {
        /// <summary>
        /// Throws ArgumentNullException with the given name only when value is null; any other
        /// value returns without effect.
        /// </summary>
        public static void AssertNotNull(object value, string name)
        {
            if (value == null)
            {
                throw new ArgumentNullException(name);
            }
        }
    }
}
