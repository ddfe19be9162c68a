/*
 * Converts ints to strings through a cache seeded with 0 to 10. Each new value adds one entry, so
 * repeated values return the same string instance.
 */
using System.Collections.Generic;

public static class IntExtensions {
    private static Dictionary<int, string> IntStringTable = new Dictionary<int, string>() {
        { 0, "0" },
        { 1, "1" },
        { 2, "2" },
        { 3, "3" },
        { 4, "4" },
        { 5, "5" },
        { 6, "6" },
        { 7, "7" },
        { 8, "8" },
        { 9, "9" },
        { 10, "10" }
    };

    public static string AsString(this int value) {
        if(!IntStringTable.ContainsKey(value)) {
            IntStringTable.Add(value, value.ToString());
        }

        return IntStringTable[value];
    }
}
