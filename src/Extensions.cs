/*
 * Float helpers that drop decimals or snap a value to an even whole number.
 */
using UnityEngine;

public static class Extensions
{
    public static float Truncate(this float value, int digits)
    {
        double mult = System.Math.Pow(10.0, digits);
        double result = System.Math.Truncate(mult * value) / mult;

        return (float)result;
    }

    public static float ToNearestEven(this float value)
    {
        double truncated = System.Math.Truncate(value);

        // An odd whole part moves one step away from zero: 3.7 gives 4, and -3.7 gives -4.
        return (float)(truncated + System.Math.Truncate(truncated) % 2);
    }
}
