/*
 * A Dictionary subclass that adds no members, so it behaves exactly like Dictionary.
 */
using System.Collections.Generic;

public class EnumDictionary<TKey, TValue> : Dictionary<TKey, TValue>
{
}
