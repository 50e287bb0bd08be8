// Stand-in for the game's server: its state kept in one JSON file (the host names server.json in
// the data folder, beside the device's prefs.json), read when the server starts and written after
// each request that may change it, so a later start knows the players an earlier one registered.
// The catalogue is built by code and the RSA key pair is new at each start (the game is sent the
// public key at every log-in); do_logging's lines stay in memory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace Stubs.GameServer
{
    public sealed partial class GameServer
    {
        /// <summary>What the file holds: every player (the seeded ones too) and the id counters.</summary>
        sealed class State
        {
            public List<Player> Players = new List<Player>();
            public int NextUserId, NextScoreId;
            public long ScoreOrder;
        }

        /// <summary>Commands that change nothing; every other request is followed by a save.</summary>
        static readonly HashSet<string> ReadOnlyCommands = new HashSet<string> { "get_game_info", "get_leaderboard", "get_shop_item", "do_logging" };

        readonly string stateFile;

        /// <summary>Reads the file when there is one; false when there is none (or no file is kept).</summary>
        bool Load()
        {
            if (stateFile == null || !File.Exists(stateFile)) return false;
            var state = JsonConvert.DeserializeObject<State>(File.ReadAllText(stateFile));
            foreach (var p in state.Players) players[p.Token] = p;
            nextUserId = state.NextUserId;
            nextScoreId = state.NextScoreId;
            scoreOrder = state.ScoreOrder;
            return true;
        }

        /// <summary>Writes the state (called under the gate).</summary>
        void Save()
        {
            if (stateFile == null) return;
            var state = new State { Players = players.Values.ToList(), NextUserId = nextUserId, NextScoreId = nextScoreId, ScoreOrder = scoreOrder };
            File.WriteAllText(stateFile, JsonConvert.SerializeObject(state, Formatting.Indented));
        }
    }
}
