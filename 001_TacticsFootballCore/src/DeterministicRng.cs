/*
 * Produces a repeatable stream of doubles and bounded ints from an integer seed. The constructor
 * scrambles the seed into a nonzero state, and each draw advances it by three shift-and-xor steps;
 * State lets callers save and restore that position.
 */
namespace TacticsFootball.Core
{
    public sealed class DeterministicRng
    {
        private uint _state;

        public DeterministicRng(int seed)
        {
            Seed = seed;
            unchecked
            {
                uint x = (uint)((seed * -1640531535) + -1640531535);
                x ^= x >> 15;
                x *= 0x2C1B3C6Du;
                x ^= x >> 12;
                x *= 0x297A2D39u;
                x ^= x >> 15;
                _state = x == 0 ? 0x9E3779B9u : x;
            }
        }

        public int Seed { get; }

        public uint State
        {
            get { return _state; }
            // A zero state would stay zero under the shift-and-xor steps, so zero is replaced by
            // the constructor's fallback value.
            set { _state = value == 0 ? 0x9E3779B9u : value; }
        }

        private uint NextUInt()
        {
            unchecked
            {
                _state ^= _state << 13;
                _state ^= _state >> 17;
                _state ^= _state << 5;
                return _state;
            }
        }

        public double NextDouble()
        {
            return (NextUInt() & 0x00FFFFFFu) / 16777216.0;
        }

        public int NextInt(int maxExclusive)
        {
            if (maxExclusive <= 0)
            {
                return 0;
            }

            // NextDouble stays below 1, so results run from 0 to maxExclusive − 1; a non-positive
            // bound returns 0 without advancing the state.
            return (int)(NextDouble() * maxExclusive);
        }
    }
}
