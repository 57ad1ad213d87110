/*
 * Decides whether a match command is legal and then carries it out on a MatchState. Validate
 * checks in a fixed order: match over, then whose turn it is, then rules for each command type.
 * Most commands act on the selected player, so they share RequireOwnSelection. Apply always runs
 * Validate first and returns before calling any acting state method if a check fails. Otherwise it
 * calls the matching MatchState method and turns its result into a CommandResult, so a command can
 * still be refused after passing validation.
 */
using System;

namespace TacticsFootball.Core
{
    // O ponto único que decide se um comando é legal e o aplica ao estado. Validar uma única
    // vez aqui impede que caminhos diferentes divirjam.
    public static class MatchCommandProcessor
    {
        /// <summary>
        /// The first failing check decides the rejection. For example, a command from the inactive
        /// team after the match has ended reports MatchOver, not NotYourTurn.
        /// </summary>
        public static CommandRejection Validate(MatchState state, MatchCommand command)
        {
            if (state.IsMatchOver)
            {
                return CommandRejection.MatchOver;
            }

            // The turn check runs before any player lookup, so the inactive team gets NotYourTurn
            // even when it names a player id that does not exist.
            if (command.IssuerTeam != state.ActiveTeam)
            {
                return CommandRejection.NotYourTurn;
            }

            switch (command.Type)
            {
                case MatchCommandType.SelectPlayer:
                    // An unknown id comes back as null here, which is reported as NoSuchPlayer
                    // before any team check is made.
                    PlayerState target = state.GetPlayer(command.TargetPlayerId);
                    if (target == null)
                    {
                        return CommandRejection.NoSuchPlayer;
                    }

                    if (target.Team != command.IssuerTeam)
                    {
                        return CommandRejection.NotYourPlayer;
                    }

                    if (target.HasActivated)
                    {
                        return CommandRejection.PlayerAlreadyActivated;
                    }

                    // Trocar de selecionado depois de gastar PA não é permitido.
                    if (state.SelectedPlayerId.HasValue && state.HasSpentActionPoints)
                    {
                        return CommandRejection.ActivationCommitted;
                    }

                    // With no action points spent, reselecting is allowed even while another
                    // player is selected, so the current choice is simply replaced.
                    return CommandRejection.None;

                case MatchCommandType.Deselect:
                    if (state.SelectedPlayer == null)
                    {
                        return CommandRejection.NoSelection;
                    }

                    // A missing selection was already reported above, so at this point an
                    // ownership failure can only be NotYourPlayer.
                    CommandRejection deselectOwnership = RequireOwnSelection(state, command);
                    if (deselectOwnership != CommandRejection.None)
                    {
                        return deselectOwnership;
                    }

                    // Com PA já gasto, soltar o selecionado não é permitido.
                    return state.HasSpentActionPoints ? CommandRejection.ActivationCommitted : CommandRejection.None;

                case MatchCommandType.Move:
                    CommandRejection moveOwnership = RequireOwnSelection(state, command);
                    if (moveOwnership != CommandRejection.None)
                    {
                        return moveOwnership;
                    }

                    // Move is checked for ownership only here. Cost, destination and the
                    // once-per-activation rule are judged by MoveSelectedTo, and Apply turns its
                    // result into a rejection.
                    return CommandRejection.None;

                case MatchCommandType.Pass:
                    CommandRejection passOwnership = RequireOwnSelection(state, command);
                    if (passOwnership != CommandRejection.None)
                    {
                        return passOwnership;
                    }

                    // A pass needs both a known chance to the target and at least PassActionCost
                    // points left. Either failure reports IllegalPass, so a shortage of points is
                    // not told apart from a bad target.
                    return state.TryGetPassChance(command.TargetPlayerId, out _) && state.ActionPointsRemaining >= state.Config.PassActionCost ? CommandRejection.None : CommandRejection.IllegalPass;

                case MatchCommandType.Tackle:
                    CommandRejection tackleOwnership = RequireOwnSelection(state, command);
                    if (tackleOwnership != CommandRejection.None)
                    {
                        return tackleOwnership;
                    }

                    return state.CanTackle() ? CommandRejection.None : CommandRejection.IllegalTackle;

                case MatchCommandType.Shoot:
                    CommandRejection shootOwnership = RequireOwnSelection(state, command);
                    if (shootOwnership != CommandRejection.None)
                    {
                        return shootOwnership;
                    }

                    return state.TryGetShotForecast(command.TargetCoord, out _) ? CommandRejection.None : CommandRejection.IllegalShot;

                case MatchCommandType.Lob:
                    CommandRejection lobOwnership = RequireOwnSelection(state, command);
                    if (lobOwnership != CommandRejection.None)
                    {
                        return lobOwnership;
                    }

                    // Lob reuses the IllegalShot rejection, so callers cannot tell a refused lob
                    // from a refused shot by the rejection code alone.
                    return state.TryGetLobForecast(command.TargetCoord, out _) ? CommandRejection.None : CommandRejection.IllegalShot;

                case MatchCommandType.EndActivation:
                    // Ending an activation only needs a selected player of the issuer's own team.
                    // Remaining action points are not checked.
                    return RequireOwnSelection(state, command);

                case MatchCommandType.UndoMove:
                    CommandRejection undoOwnership = RequireOwnSelection(state, command);
                    if (undoOwnership != CommandRejection.None)
                    {
                        return undoOwnership;
                    }

                    return state.CanUndoMove ? CommandRejection.None : CommandRejection.CannotUndoMove;

                default:
                    return CommandRejection.NotYourTurn;
            }
        }

        /// <summary>
        /// NoSelection is checked before NotYourPlayer, so a command with nothing selected never
        /// reports an ownership problem.
        /// </summary>
        private static CommandRejection RequireOwnSelection(MatchState state, MatchCommand command)
        {
            PlayerState selected = state.SelectedPlayer;
            if (selected == null)
            {
                return CommandRejection.NoSelection;
            }

            if (selected.Team != command.IssuerTeam)
            {
                return CommandRejection.NotYourPlayer;
            }

            return CommandRejection.None;
        }

        /// <summary>
        /// Apply is the only entry point here that changes state. A rejection from Validate is
        /// returned before any state method that acts is called.
        /// </summary>
        public static CommandResult Apply(MatchState state, MatchCommand command)
        {
            CommandRejection rejection = Validate(state, command);
            if (rejection != CommandRejection.None)
            {
                return CommandResult.Refuse(rejection);
            }

            switch (command.Type)
            {
                case MatchCommandType.SelectPlayer:
                    // SelectPlayer can still return false after validation passes. That case is
                    // reported as ActivationCommitted.
                    return state.SelectPlayer(command.TargetPlayerId) ? CommandResult.Ok() : CommandResult.Refuse(CommandRejection.ActivationCommitted);

                case MatchCommandType.Deselect:
                    return state.Deselect() ? CommandResult.Ok() : CommandResult.Refuse(CommandRejection.ActivationCommitted);

                case MatchCommandType.Move:
                    // Success returns the move result to the caller. Two failures keep their own
                    // rejection codes, and every other MoveResult value becomes IllegalMove.
                    MoveResult moveResult = state.MoveSelectedTo(command.TargetCoord);
                    switch (moveResult)
                    {
                        case MoveResult.Success:
                            return CommandResult.OkMove(moveResult);
                        case MoveResult.MoveAlreadyUsed:
                            return CommandResult.Refuse(CommandRejection.MoveAlreadyUsed);
                        case MoveResult.NotEnoughActionPoints:
                            return CommandResult.Refuse(CommandRejection.NotEnoughActionPoints);
                        default:
                            return CommandResult.Refuse(CommandRejection.IllegalMove);
                    }

                case MatchCommandType.Pass:
                    PassAttempt pass = state.TryPass(command.TargetPlayerId);
                    // Only a Rejected outcome is refused. Any other outcome, including one where
                    // the ball does not reach the receiver, is returned as accepted together with
                    // the attempt.
                    return pass.Outcome == PassOutcome.Rejected ? CommandResult.Refuse(CommandRejection.IllegalPass) : CommandResult.OkPass(pass);

                case MatchCommandType.Tackle:
                    TackleAttempt tackle = state.TryTackle();
                    return tackle.Outcome == TackleOutcome.Rejected ? CommandResult.Refuse(CommandRejection.IllegalTackle) : CommandResult.OkTackle(tackle);

                case MatchCommandType.Shoot:
                    ShotAttempt shot = state.TryShoot(command.TargetCoord);
                    return shot.Outcome == ShotOutcome.Rejected ? CommandResult.Refuse(CommandRejection.IllegalShot) : CommandResult.OkShot(shot);

                case MatchCommandType.Lob:
                    ShotAttempt lob = state.TryLob(command.TargetCoord);
                    return lob.Outcome == ShotOutcome.Rejected ? CommandResult.Refuse(CommandRejection.IllegalShot) : CommandResult.OkShot(lob);

                case MatchCommandType.EndActivation:
                    // EndActivation has no failure path once validation passes, so it always
                    // reports Ok.
                    state.EndActivation();
                    return CommandResult.Ok();

                case MatchCommandType.UndoMove:
                    return state.UndoMove() ? CommandResult.Ok() : CommandResult.Refuse(CommandRejection.CannotUndoMove);

                default:
                    return CommandResult.Refuse(CommandRejection.NotYourTurn);
            }
        }
    }
}
