/*
 * Adds CloneList, which returns a new List holding each item's Clone() result cast back to T.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace solvaZa.objectTTS
{
    public static class Extensions
    {
        public static IList<T> CloneList<T>(this IList<T> listToClone) where T : ICloneable
        {
            return listToClone.Select(item => (T)item.Clone()).ToList();
        }
    }
}
