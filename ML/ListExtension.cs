/*
 * Give List<ushort> a push_back method that appends one item through Add.
 */
using System.Collections.Generic;

namespace ML
{
    public static class ListExtension
    {
        public static void push_back(this List<ushort> list, ushort item)
        {
            list.Add(item);
        }
    }
}
