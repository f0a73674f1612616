using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace CobraMote.Infrastructure
{
    /// <summary>
    /// One page of a sequence: the items of page pageIndex (from 0) when the sequence is cut into
    /// pages of pageSize items.
    /// </summary>
    public class PagedList<T> : IEnumerable<T>
    {
        private readonly List<T> mItems;

        public PagedList(IEnumerable<T> source, int pageIndex, int pageSize)
        {
            var all = source.ToList();
            PageCount = (int)Math.Ceiling(all.Count / (double)pageSize);
            mItems = all.Skip(pageIndex * pageSize).Take(pageSize).ToList();
        }

        public int PageCount { get; private set; }

        public IEnumerator<T> GetEnumerator()
        {
            return mItems.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
