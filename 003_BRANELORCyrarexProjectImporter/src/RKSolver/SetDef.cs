using System.Collections.Generic;

namespace BRANELOR.Cyrarex.RKSolver
{
    /// <summary>
    /// A named element set: its members as written, with each GEN start, end and increment
    /// expanded into the numbers it covers.
    /// </summary>
    public class SetDef
    {
        private List<string> _members = new List<string>();

        public string SetName { get; private set; }

        public SetDef(string setName)
        {
            SetName = setName;
        }

        public void Add(string member)
        {
            _members.Add(member.Trim());
        }

        public void Add(string genStart, string genEnd)
        {
            Add(genStart, genEnd, "1");
        }

        /// <summary>
        /// A GEN range that is not made of whole ascending numbers with a positive increment is
        /// kept as its two ends.
        /// </summary>
        public void Add(string genStart, string genEnd, string increment)
        {
            int start, end, step;
            if (!int.TryParse(genStart, out start) || !int.TryParse(genEnd, out end) || !int.TryParse(increment, out step) || step < 1 || end < start)
            {
                Add(genStart);
                Add(genEnd);
                return;
            }
            for (int i = start; i <= end; i += step)
                _members.Add(i.ToString());
        }
    }
}
