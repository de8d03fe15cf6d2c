/*
 * Turns a LiveType value into its enum member name in lowercase letters.
 */
using System;

namespace RainClassroom.Live
{
    public static class LiveTypeExtension
    {
        public static string ExternalRepresentation(this LiveType ty)
        {
            return ty.ToString().ToLower();
        }
    }
}
