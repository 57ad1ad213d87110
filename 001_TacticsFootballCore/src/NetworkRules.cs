namespace TacticsFootball.Core
{
    // Regras puras da rede: qual time cada papel controla, quando uma nova conexão é
    // aceita e o checksum de divergência.
    public static class NetworkRules
    {
        /// <summary>
        /// The host always controls TeamA and the guest TeamB.
        /// </summary>
        public static Team TeamFor(NetworkRole role)
        {
            return role == NetworkRole.Host ? Team.TeamA : Team.TeamB;
        }

        public static bool CanAcceptNewConnection(int currentCount)
        {
            // Only two connections are allowed: an existing count of 0 or 1 is accepted, 2 or more
            // is refused.
            return currentCount < 2;
        }

        // Hash no estilo FNV-1a sobre rodada, vez, placar, jogador selecionado, PA/undo,
        // posse, bola solta, vencedor e jogadores. Omitir campos deixaria partidas
        // divergentes passarem pela verificação.
        public static uint ComputeChecksum(MatchState state)
        {
            // FNV-1a 32-bit offset basis and prime; the multiply wraps silently in an unchecked
            // context.
            uint value = 2166136261u;
            void Mix(int v)
            {
                value ^= unchecked((uint)v);
                value *= 16777619u;
            }

            Mix(state.RoundNumber);
            Mix((int)state.ActiveTeam);
            Mix(state.ScoreA);
            Mix(state.ScoreB);
            // -1 stands for an absent nullable value. Ids and coordinates are then assumed never
            // to be -1 themselves.
            Mix(state.SelectedPlayerId ?? -1);
            Mix(state.ActionPointsRemaining);
            Mix(state.CanUndoMove ? 1 : 0);
            Mix(state.BallOwnerId ?? -1);
            Mix(state.LooseBallCoord.HasValue ? state.LooseBallCoord.Value.X : -1);
            Mix(state.LooseBallCoord.HasValue ? state.LooseBallCoord.Value.Y : -1);
            Mix(state.Winner.HasValue ? (int)state.Winner.Value : -1);

            // Players are hashed in list order, so both sides must keep the same ordering or the
            // checksums will differ.
            foreach (PlayerState player in state.Players)
            {
                Mix(player.Id);
                Mix(player.Coord.X);
                Mix(player.Coord.Y);
                // Four flags packed into one value, e.g. activated plus weakened gives 1|8 = 9.
                Mix((player.HasActivated ? 1 : 0) | (player.HasUsedReaction ? 2 : 0) |
                    (player.HasTackledThisActivation ? 4 : 0) | (player.IsDefenseWeakened ? 8 : 0));
            }

            return value;
        }
    }
}
