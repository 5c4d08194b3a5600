/*
 * Serializable pair of two ints whose equality compares A first and reads B only when A matches.
 */
using System;

namespace JalbeVio
{
    [Serializable]
    public class IntPair : Pair<int, int>
    {
        public IntPair(int item1, int item2) : base(item1, item2) { }

        public IntPair()
            : base()
        { }

        public override bool Equals(Pair<int, int> other)
        {
            // A null pair is never equal, so the comparison cannot throw here.
            if (null == other)
            {
                return false;
            }

            if(A.Equals(other.A))
            {
                return B.Equals(other.B);
            }

            return false;
        }
    }
}
