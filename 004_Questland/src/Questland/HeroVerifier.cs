/*
 * Holds a static helper that checks whether two string-keyed dictionaries carry the same keys and
 * values.
 */
using System;
using System.Collections.Generic;
using Tornelia.Stone.Network;

namespace Questland
{
    public class HeroVerifier
    {
        public HeroVerifier()
        {
        }

        static bool SameValues(Dictionary<string, object> d1, Dictionary<string, object> d2)
        {
            // Equal counts plus the one-way key loop mean every key of each dictionary appears in
            // the other.
            if (d1.Keys.Count != d2.Keys.Count)
            {
                return false;
            }

            var joint = new List<string>(d1.Keys);

            foreach (string key in joint)
            {
                if (!d2.ContainsKey(key))
                {
                    return false;
                }

                if (d1[key] != d2[key])
                {
                    return false;
                }
            }

            return true;
        }
    }
}
