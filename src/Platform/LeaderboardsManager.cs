/*
 * Leaderboard access: active always reports false, and reportScore treats a null board id as
 * LEADERBOARD_PLAYER_RATING.
 */
namespace Platform
{
  public class LeaderboardsManager
  {
    public const string LEADERBOARD_PLAYER_RATING = "rating";

    public static bool active
    {
      get
      {
         return false;
      }
    }

    public static void reportScore(long score, string leaderboard_id = null)
    {
      string lb = leaderboard_id == null ? LEADERBOARD_PLAYER_RATING : leaderboard_id;
    }

    public static void show()
    {
    }
  }
}
