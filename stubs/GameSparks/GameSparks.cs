// Stand-in for the GameSparks leaderboard service: keeps the posted scores in memory and answers each request at once.
using System;
using System.Collections.Generic;
using System.Linq;

namespace GameSparks.Api
{
    public static class GameSparksService
    {
        public const string defaultDisplayName = "Player";

        // The name this player is known by; scores are posted under it.
        public static string displayName = defaultDisplayName;

        static readonly List<KeyValuePair<string, long>> scores = new List<KeyValuePair<string, long>>();

        internal static void PostScore(string userName, long score)
        {
            int index = scores.FindIndex(s => s.Key == userName);
            if (index >= 0)
                scores[index] = new KeyValuePair<string, long>(userName, score);
            else
                scores.Add(new KeyValuePair<string, long>(userName, score));
        }

        // Highest first; equal scores keep the order they were first posted in.
        internal static List<KeyValuePair<string, long>> TopScores(int count)
        {
            return scores.OrderByDescending(s => s.Value).Take(count).ToList();
        }

        public static void Reset()
        {
            scores.Clear();
            displayName = defaultDisplayName;
        }
    }
}

namespace GameSparks.Api.Responses
{
    public class AccountDetailsResponse
    {
        public string DisplayName { get; private set; }

        internal AccountDetailsResponse(string displayName)
        {
            DisplayName = displayName;
        }
    }

    public class LogEventResponse
    {
        public bool HasErrors { get; private set; }

        internal LogEventResponse(bool hasErrors)
        {
            HasErrors = hasErrors;
        }
    }

    public class LeaderboardData
    {
        public int Rank { get; private set; }
        public string UserName { get; private set; }
        readonly long score;

        internal LeaderboardData(int rank, string userName, long score)
        {
            Rank = rank;
            UserName = userName;
            this.score = score;
        }

        // Only "score" is kept for an entry; any other field is absent.
        public long? GetNumberValue(string name)
        {
            if (name == "score")
                return score;
            return null;
        }
    }

    public class LeaderboardDataResponse
    {
        public List<LeaderboardData> Data { get; private set; }

        internal LeaderboardDataResponse(List<LeaderboardData> data)
        {
            Data = data;
        }
    }
}

namespace GameSparks.Api.Requests
{
    using GameSparks.Api.Responses;

    public class AccountDetailsRequest
    {
        public void Send(Action<AccountDetailsResponse> callback)
        {
            // The name comes from a static field anyone can set, with no request to a server; the
            // real SDK returns the signed-in account's name in a response that arrives later.
            callback(new AccountDetailsResponse(GameSparksService.displayName));
        }
    }

    public class LogEventRequest_PostScore
    {
        long? score;

        public LogEventRequest_PostScore Set_score(long score)
        {
            this.score = score;
            return this;
        }

        // An event sent without its score is refused, as the service does.
        public void Send(Action<LogEventResponse> callback)
        {
            if (score.HasValue)
                GameSparksService.PostScore(GameSparksService.displayName, score.Value);
            callback(new LogEventResponse(!score.HasValue));
        }
    }

    public class LeaderboardDataRequest_highscoreLeaderboard
    {
        int entryCount = int.MaxValue;

        public LeaderboardDataRequest_highscoreLeaderboard SetEntryCount(int entryCount)
        {
            this.entryCount = entryCount;
            return this;
        }

        public void Send(Action<LeaderboardDataResponse> callback)
        {
            List<LeaderboardData> data = new List<LeaderboardData>();
            foreach (KeyValuePair<string, long> s in GameSparksService.TopScores(entryCount))
                data.Add(new LeaderboardData(data.Count + 1, s.Key, s.Value));
            callback(new LeaderboardDataResponse(data));
        }
    }
}
