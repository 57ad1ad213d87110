/*
 * Immutable result of a pass request: the outcome, the chance used, who received the ball, where a
 * loose ball ended up and who intercepted it. Player ids use -1 for no player. Reject builds a
 * refused value with zero chance and no ball position.
 */
namespace TacticsFootball.Core
{
    public readonly struct PassAttempt
    {
        public readonly PassOutcome Outcome;
        public readonly PassRejection Rejection;
        public readonly double Chance;
        public readonly int ReceiverId;
        public readonly GridCoord? LooseBallCoord;
        public readonly int InterceptorId;

        public PassAttempt(PassOutcome outcome, PassRejection rejection, double chance, int receiverId, GridCoord? looseBallCoord, int interceptorId = -1)
        {
            Outcome = outcome;
            Rejection = rejection;
            Chance = chance;
            ReceiverId = receiverId;
            LooseBallCoord = looseBallCoord;
            InterceptorId = interceptorId;
        }

        public static PassAttempt Reject(PassRejection rejection)
        {
            return new PassAttempt(PassOutcome.Rejected, rejection, 0.0, -1, null, -1);
        }
    }
}
