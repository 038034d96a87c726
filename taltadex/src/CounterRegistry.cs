/*
 * Holds one static, process-wide map from string keys to integer counts.
 */
using System.Collections.Generic;

internal class CounterRegistry
{
    internal static Dictionary<string, int> Counters;
}
