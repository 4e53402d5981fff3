/*
 * Orders ICompareObject instances descending by Tag by swapping the operands passed to CompareTo.
 */
using System;
using System.Collections.Generic;
using Telrerix.Api;

namespace Telrerix.Data.compares
{
    public class DescComparable : IComparer<ICompareObject>
    {
        public int Compare(ICompareObject x, ICompareObject y)
        {
            return y.Tag.CompareTo(x.Tag);

        }
    }
}
