/*
 * Orders ICompareObject instances ascending by Tag, using the Tag's own CompareTo.
 */
using Telrerix.Api;
using System;
using System.Collections.Generic;

namespace Telrerix.Data.compares
{
    public class AscComparable : IComparer<ICompareObject>
    {
        public int Compare(ICompareObject x, ICompareObject y)
        {
            return x.Tag.CompareTo(y.Tag);

        }
    }
}
