/*
 * Holds the outcome of one command. A result is either accepted, with at most one outcome payload
 * set by the factory that built it, or refused with a CommandRejection reason.
 */
namespace TacticsFootball.Core
{
    public readonly struct CommandResult
    {
        public readonly bool Accepted;
        public readonly CommandRejection Rejection;
        public readonly MoveResult MoveResult;
        public readonly PassAttempt PassAttempt;
        public readonly TackleAttempt TackleAttempt;
        public readonly ShotAttempt ShotAttempt;

        /// <summary>
        /// Parameters that are left out fall back to MoveResult.Success and default attempts. So a
        /// refused result or a plain Ok still reports Success in MoveResult, and Accepted must be
        /// checked before any payload is read.
        /// </summary>
        private CommandResult(
            bool accepted,
            CommandRejection rejection,
            MoveResult moveResult = MoveResult.Success,
            PassAttempt passAttempt = default,
            TackleAttempt tackleAttempt = default,
            ShotAttempt shotAttempt = default)
        {
            Accepted = accepted;
            Rejection = rejection;
            MoveResult = moveResult;
            PassAttempt = passAttempt;
            TackleAttempt = tackleAttempt;
            ShotAttempt = shotAttempt;
        }

        /// <summary>
        /// Accepted with no move or attempt data.
        /// </summary>
        public static CommandResult Ok()
        {
            return new CommandResult(true, CommandRejection.None);
        }

        public static CommandResult OkMove(MoveResult move)
        {
            return new CommandResult(true, CommandRejection.None, move);
        }

        /// <summary>
        /// Each Ok factory sets exactly one payload and leaves the others at their default values.
        /// </summary>
        public static CommandResult OkPass(PassAttempt attempt)
        {
            return new CommandResult(true, CommandRejection.None, MoveResult.Success, attempt);
        }

        public static CommandResult OkTackle(TackleAttempt attempt)
        {
            return new CommandResult(true, CommandRejection.None, MoveResult.Success, default, attempt);
        }

        public static CommandResult OkShot(ShotAttempt attempt)
        {
            return new CommandResult(true, CommandRejection.None, MoveResult.Success, default, default, attempt);
        }

        /// <summary>
        /// Rejection is the only meaningful field on a refused result.
        /// </summary>
        public static CommandResult Refuse(CommandRejection rejection)
        {
            return new CommandResult(false, rejection);
        }
    }
}
