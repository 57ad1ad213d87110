/*
 * Describes who a command acts through and the situation before it runs. It records the actor, the
 * actor's cell, a pass receiver's cell, and whether the actor held the ball and was under
 * pressure, all read from the given MatchState.
 */
namespace TacticsFootball.Core
{
    public readonly struct CommandContext
    {
        public readonly int ActorId;
        public readonly GridCoord ActorFrom;
        public readonly bool ActorHadBall;
        public readonly bool ActorWasUnderPressure;
        public readonly GridCoord ReceiverCoord;

        public CommandContext(int actorId, GridCoord actorFrom, GridCoord receiverCoord, bool actorHadBall, bool actorWasUnderPressure)
        {
            ActorId = actorId;
            ActorFrom = actorFrom;
            ReceiverCoord = receiverCoord;
            ActorHadBall = actorHadBall;
            ActorWasUnderPressure = actorWasUnderPressure;
        }

        public static CommandContext Capture(MatchState state, MatchCommand command)
        {
            // For SelectPlayer the newly chosen player is the actor. Otherwise it is the currently
            // selected player, or -1 when nobody is selected.
            int actorId = command.Type == MatchCommandType.SelectPlayer
                ? command.TargetPlayerId
                : state.SelectedPlayerId ?? -1;
            PlayerState actor = actorId >= 0 ? state.GetPlayer(actorId) : null;
            // With no actor, ActorFrom stays the default coordinate and both flags stay false.
            GridCoord actorFrom = actor?.Coord ?? default;
            GridCoord receiverCoord = default;
            // Only a Pass fills ReceiverCoord. An unknown receiver id leaves it at the default
            // coordinate.
            if (command.Type == MatchCommandType.Pass)
            {
                receiverCoord = state.GetPlayer(command.TargetPlayerId)?.Coord ?? default;
            }
            bool hadBall = actor != null && state.PlayerHasBall(actor.Id);
            bool underPressure = actor != null && state.IsUnderPressure(actor);
            return new CommandContext(actorId, actorFrom, receiverCoord, hadBall, underPressure);
        }
    }
}
