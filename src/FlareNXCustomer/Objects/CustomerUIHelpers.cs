using System.Collections.Generic;
using System.Linq;

namespace FlareNXCustomer.Objects
{
    public static class CustomerUIHelpers
    {
        /// <summary>
        /// Keeps the first of each string, in order.
        /// </summary>
        public static List<string> RemoveDuplicateStringsFromCollection(List<string> collection)
        {
            return collection.Distinct().ToList();
        }
    }
}
