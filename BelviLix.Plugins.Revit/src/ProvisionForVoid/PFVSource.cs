/*
 * Holds the IDs of the structural and MEP elements that a provision for void relates to, as two
 * sorted, duplicate-free string sets. `AreSame` compares two instances by walking both sets in
 * sorted order.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelviLix.Plugins.Revit.ProvisionForVoid
{
    public class PFVSource
    {
        /// <summary>
        /// Sorted with the default string comparer, so enumeration order is deterministic;
        /// `AreSame` depends on this.
        /// </summary>
        private SortedSet<string> strElems;
        private SortedSet<string> mepElems;

        public PFVSource()
        {
            strElems = new SortedSet<string>();
            mepElems = new SortedSet<string>();
        }

        /// <summary>
        /// Throws `ArgumentException` on the first null or empty ID. Duplicate IDs are stored once.
        /// </summary>
        public PFVSource(IEnumerable<string> strElems, IEnumerable<string> mepElems)
        {
            this.strElems = new SortedSet<string>();
            this.mepElems = new SortedSet<string>();

            foreach (var strElem in strElems)
            {
                if (String.IsNullOrEmpty(strElem)) throw new ArgumentException("Null or empty object in strElems");
                this.strElems.Add(strElem);
            }

            foreach (var mepElem in mepElems)
            {
                if (String.IsNullOrEmpty(mepElem)) throw new ArgumentException("Null or empty object in mepElems");
                this.mepElems.Add(mepElem);
            }
        }

        /// <summary>
        /// Both properties return the underlying sets, so items added through them land in this
        /// instance.
        /// </summary>
        public ICollection<string> StrElems { get => strElems; }
        public ICollection<string> MepElems { get => mepElems; }

        /// <summary>
        /// Both arguments must be non-null. Sets of different sizes are never the same. Otherwise,
        /// the i-th items of each sorted set are compared ordinally ignoring case, so {"a","b"} and
        /// {"A","B"} are the same.
        /// </summary>
        public static bool AreSame(PFVSource o1, PFVSource o2)
        {
            if (o1 == null)
                throw new ArgumentException("o1 is null");
            if (o2 == null)
                throw new ArgumentException("o2 is null");

            if (o1.StrElems.Count != o2.StrElems.Count)
                return false;
            if (o1.MepElems.Count != o2.MepElems.Count)
                return false;

            var a1StrElems = new List<string>(o1.StrElems);
            var a2StrElems = new List<string>(o2.StrElems);
            for (var i = 0; i < a1StrElems.Count; i++)
            {
                if (String.Compare(a1StrElems[i], a2StrElems[i], StringComparison.OrdinalIgnoreCase) != 0)
                    return false;
            }

            var a1MepElems = new List<string>(o1.MepElems);
            var a2MepElems = new List<string>(o2.MepElems);
            for (var i = 0; i < a1MepElems.Count; i++)
            {
                if (String.Compare(a1MepElems[i], a2MepElems[i], StringComparison.OrdinalIgnoreCase) != 0)
                    return false;
            }

            return true;
        }
    }
}
