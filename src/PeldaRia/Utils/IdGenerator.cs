using System;
using System.Collections.Generic;

namespace PeldaRia.Utils
{
    public static class IdGenerator
    {
        /// <summary>The smallest id above firstId that usedIds does not hold (firstId itself stays reserved).</summary>
        public static int GenerateId(IEnumerable<int> usedIds, int firstId)
        {
            var used = new HashSet<int>(usedIds ?? Array.Empty<int>());
            int id = firstId + 1;
            while (used.Contains(id))
                id++;
            return id;
        }
    }
}
