/*
 * Generic serializable two-item container with value equality and a combined hash. Subclasses such
 * as IntPair can override the typed Equals, and both Equals(object) and the operators route
 * through it.
 */
using System;
using UnityEngine;

namespace JalbeVio
{
    [Serializable]
    public class Pair<T1, T2> : XKObject, IEquatable<Pair<T1, T2>>
    {
        /// <summary>
        /// Multiplier that spreads B's hash apart from A's: ints A=1 and B=2 hash to 65535*2+1 =
        /// 131071, wrapping on overflow in the default unchecked context.
        /// </summary>
        private static int s_HashWidth = 65535;

        [SerializeField]
        private T1 m_A;
        [SerializeField]
        private T2 m_B;

        /* ****************************************************************************************************** */

        public Pair(T1 item1, T2 item2)
        {
            m_A = item1;
            m_B = item2;
        }

        public Pair()
        { }

        public static bool operator == (Pair<T1, T2> p1, Pair<T1, T2> p2)
        {
            // Casting to object makes these null tests use reference comparison instead of
            // recursing into this operator; two nulls compare equal.
            object op1 = p1;
            object op2 = p2;
            if (op1 == null || op2 == null)
            {
                return op1 == op2;
            }
            else
            {
                return p1.Equals(p2);
            }
        }

        public static bool operator != (Pair<T1, T2> p1, Pair<T1, T2> p2)
        {
            object op1 = p1;
            object op2 = p2;
            if (op1 == null || op2 == null)
            {
                return op1 != op2;
            }
            else
            {
                return !p1.Equals(p2);
            }
        }

        /* ****************************************************************************************************** */

        public T1 A
        {
            get { return m_A; }
            set { m_A = value; }
        }

        public T2 B
        {
            get { return m_B; }
            set { m_B = value; }
        }

        public override bool Equals(object obj)
        {
            // The is test also accepts derived types such as IntPair, and the call goes to the
            // virtual typed Equals.
            if (obj == null || !(obj is Pair<T1, T2>))
            {
                return false;
            }

            return Equals(obj as Pair<T1, T2>); 
        }

        public override int GetHashCode()
        {
            // Calls GetHashCode on both items, so a null A or B throws here; ToString and the
            // typed Equals have the same requirement.
            return s_HashWidth * B.GetHashCode() + A.GetHashCode();
        }

        public override string ToString()
        {
            return "(" + m_A.ToString() + ", " + m_B.ToString() + ")";
        }

        public virtual bool Equals(Pair<T1, T2> other)
        {
            if (null == other)
            {
                return false;
            }

            return m_A.Equals(other.m_A) && m_B.Equals(other.m_B);
        }

    } // class
} // namespace
