/*
 * Node pairs a grid position with a heading in degrees; it serves as a robot action, goal and
 * start pose. Newtonsoft requires every property in JSON input. Equality and hashing use both
 * values, so nodes compare by content.
 */
using Newtonsoft.Json;

namespace Common.Scripts
{
    [JsonObject(ItemRequired = Required.Always)]
    public class Node
    {
        public Position GridPosition { get; set; }

        public int Degrees { get; }

        public Node(Position pos, int degrees)
        {
            GridPosition = pos;
            Degrees = degrees;
        }

        protected bool Equals(Node other)
        {
            // The static object.Equals handles a null GridPosition on either side.
            return Equals(GridPosition, other.GridPosition) && Degrees == other.Degrees;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != this.GetType()) return false;
            return Equals((Node) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // A null position hashes as 0, giving just Degrees.
                return ((GridPosition != null ? GridPosition.GetHashCode() : 0) * 397) ^ Degrees;
            }
        }

        public override string ToString()
        {
            return $"[({GridPosition.Row}, {GridPosition.Column}), {Degrees}]";
        }
    }
}
