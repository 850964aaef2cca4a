/*
 * Adds IsNumeric, which is true whenever Convert.ToInt32 accepts the string, null included.
 */
using System;

public static class StringExtensions
{
    public static bool IsNumeric(this String value) {
        try {
            // Decimals like "1.5" or values beyond Int32 range throw, giving false.
            Int32 result = Convert.ToInt32(value);
            return true;
        } catch {
            return false;
        }  
    }
}
