/*
 * Holds an ID with either a float value or an integer rank, and sorting orders instances by Rank
 * ascending.
 */
using System;

namespace Game
{
    public class Ranking : IComparable<Ranking>
    {
        public float FloatValue;
        public int Rank;

        private int id;

        public int ID
        {
            get { return id; }
            private set { id = value; }
        }
 

        public Ranking(int i, float f)
        {
            id = i;
            FloatValue = f;
        }

        public Ranking(int i, int f)
        {
            id = i;
            Rank = f;
        }

        public int CompareTo(Ranking b)
        {
            // Instances made with the float constructor keep Rank at 0, so they compare equal to
            // each other.
            return Rank.CompareTo(b.Rank);
        }
    }
}
