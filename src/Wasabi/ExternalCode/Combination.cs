/*
 * Adds a Combinations extension that returns every k-element subset of a sequence, keeping the
 * input order. Each element is paired with the combinations of the elements after it.
 */
using System.Security.Cryptography;
using System.Collections.Generic;
using System.Linq;

namespace Wasabi.ExternalCode
{
    public static class Combination
    {
        public static IEnumerable<T[]> Combinations<T>(this IEnumerable<T> elements, int k)
        {
            var combinations = new List<T[]>();
            if (k == 0)
            {
                combinations.Add(new T[0]);
            }
            else
            {
                int i = 1;
                foreach (var element in elements)
                {
                    // Only later elements are combined, so [a,b,c] with k=2 gives [a,b], [a,c],
                    // [b,c]; a k larger than the count gives an empty result. The source is
                    // enumerated again at each level.
                    combinations.AddRange(elements.Skip(i++).Combinations(k - 1).Select(combination => new[] { element }.Concat(combination).ToArray()));
                }
            }
            return combinations;
        }
    }
}
