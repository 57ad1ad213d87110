/*
 * Describes how a shot missed: its kind, a side value and a ricochet offset. HitsWoodwork is true
 * only for the post and crossbar kinds.
 */
namespace TacticsFootball.Core
{
    public readonly struct ShotMiss
    {
        public readonly ShotMissKind Kind;
        public readonly int Side;
        public readonly int RicochetOffset;

        public ShotMiss(ShotMissKind kind, int side, int ricochetOffset)
        {
            Kind = kind;
            Side = side;
            RicochetOffset = ricochetOffset;
        }

        public bool HitsWoodwork => Kind == ShotMissKind.Post || Kind == ShotMissKind.Crossbar;
    }
}
