/*
 * Grid cell coordinates with value equality, so a freshly built Position finds existing entries in
 * dictionaries such as goalNodesColors.
 */
namespace Common.Scripts
{
    public class Position
    {
        public int Row { get; set; }
        public int Column { get; set; }

        public Position(int row, int column)
        {
            Row = row;
            Column = column;
        }

        protected bool Equals(Position other)
        {
            return Row == other.Row && Column == other.Column;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // The exact type check means a subclass instance never equals a base Position.
            if (obj.GetType() != this.GetType()) return false;
            return Equals((Position) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Example: (2,3) gives 794 ^ 3 = 793.
                return (Row * 397) ^ Column;
            }
        }
    }
}
