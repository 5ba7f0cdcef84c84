/*
 * Wraps the calls of the "alliance" service: each network method builds an argument dictionary,
 * sends it through net.CYTATEC.instance.call and answers its callback from the promise's onSuccess
 * or onFailure. Replies become objects through load, AllianceInfo.load and MemberDirectory.load.
 * The shared state is PlayerAlliance, the rank-rights table s_rights and the onAllianceChanged
 * listeners, and readPlayerAlliance and setPlayerAlliance are where they change. Actions that
 * change membership go through the private call helper, which can read the player's alliance again
 * after a success, so the cached PlayerAlliance and the screens listening to onAllianceChanged
 * follow the server.
 */
using System.Collections.Generic;

namespace world.alliance
{
  // An alliance: its info and member directory (the helper types are in Alliance.cs). PlayerAlliance
  // is the player's own, null until it has been read.
  public class Alliance
  {
    public delegate void OnResult(AllianceResult result);
    public delegate void OnChanged();

    public static Alliance PlayerAlliance = null;
    // Raised when the player's alliance has been read, joined or left.
    public static OnChanged onAllianceChanged;

    // The rights of each rank; the alliance read reply's "rights" replaces them.
    private static AllianceRankRightsMapping s_rights = defaultRights();

    private AllianceInfo m_info;
    private MemberDirectory m_members;

    public Alliance(AllianceInfo info, MemberDirectory members)
    {
      m_info = info;
      // A null directory becomes an empty one, so NumPayers, memberHasRight and Members.Count need
      // no null check.
      m_members = members ?? new MemberDirectory();
    }

    public AllianceInfo Info
    {
      get { return m_info; }
    }

    public MemberDirectory Members
    {
      get { return m_members; }
    }

    public int NumPayers()
    {
      // Counts members whose info marks them as payers: three members of whom one pays give 1, and
      // an empty directory gives 0.
      int payers = 0;
      foreach (MemberEntry member in m_members.Values)
      {
        if (member.Info.Payer)
        {
          payers++;
        }
      }
      return payers;
    }

    // Withdraws the invitation of userId to allianceId; the callback, if any, gets the outcome.
    public static void removeInvite(string allianceId, int userId, OnResult cb)
    {
      Dictionary<string, object> args = new Dictionary<string, object>();
      args.Add("aid", allianceId);
      args.Add("uid", userId);
      net.ResponsePromise promise = net.CYTATEC.instance.call("alliance", "remove_invite", args);
      promise.onSuccess = delegate(object data)
      {
        if (cb != null)
        {
          // Only a reply of false is reported as a failure, with ERROR_FAILURE; any other reply,
          // null included, counts as success.
          cb((data is bool && !(bool)data) ? new AllianceResult(ERROR_FAILURE) : new AllianceResult());
        }
      };
      promise.onFailure = delegate(int code)
      {
        if (cb != null)
        {
          cb(new AllianceResult(code));
        }
      };
    }

    // Reads the player's alliance ({"info", "members", "rights"}) into PlayerAlliance, which stays
    // null when the player is in none; onAllianceChanged tells the listeners.
    public static void readPlayerAlliance(OnResult cb)
    {
      world.Player player = world.Player.getPlayer(world.UserSerialization.ELocation.Home);
      string allianceId = player != null ? player.Alliance : null;
      // With no home player or no alliance id there is nothing to ask for: the cache is cleared,
      // listeners are told, and the callback gets a success with no alliance.
      if (string.IsNullOrEmpty(allianceId))
      {
        setPlayerAlliance(null);
        if (cb != null) cb(new AllianceResult());
        return;
      }
      Dictionary<string, object> args = new Dictionary<string, object>();
      args.Add("aid", allianceId);
      net.ResponsePromise promise = net.CYTATEC.instance.call("alliance", "read", args);
      promise.onSuccess = delegate(object data)
      {
        Dictionary<string, object> reply = data as Dictionary<string, object>;
        // A reply without "info" fails with ERROR_FAILURE and leaves PlayerAlliance and s_rights
        // as they were.
        if (reply == null || !reply.ContainsKey("info"))
        {
          if (cb != null) cb(new AllianceResult(ERROR_FAILURE));
          return;
        }
        object members;
        reply.TryGetValue("members", out members);
        // The rights are replaced only when the reply carries them as a dictionary; otherwise the
        // earlier table, at first defaultRights, stays.
        if (reply.ContainsKey("rights") && reply["rights"] is Dictionary<string, object>)
        {
          s_rights = AllianceRankRightsMapping.load(reply["rights"]);
        }
        Alliance alliance = new Alliance(AllianceInfo.load(reply["info"]), MemberDirectory.load(members));
        // The cache is set and listeners are told before the callback runs, so the callback
        // already sees the new PlayerAlliance.
        setPlayerAlliance(alliance);
        if (cb != null)
        {
          AllianceResult result = new AllianceResult();
          result.Alliance = alliance;
          result.Members = alliance.Members;
          cb(result);
        }
      };
      // A network failure leaves the cache as it was; only the callback hears the code.
      promise.onFailure = delegate(int code)
      {
        if (cb != null) cb(new AllianceResult(code));
      };
    }

    // The player's alliance is now this one (null: none): the player's record takes its id.
    public static void setPlayerAlliance(Alliance alliance)
    {
      PlayerAlliance = alliance;
      world.Player player = world.Player.getPlayer(world.UserSerialization.ELocation.Home);
      if (player != null)
      {
        // Keeps the player's alliance id in step with the cache, since readPlayerAlliance takes
        // the id from the player's record.
        player.Alliance = alliance != null ? alliance.Info.Id : null;
      }
      UnityEngine.Debug.Log("[alliance] the player's alliance: " + (alliance != null ? alliance.Info.Name + " (" + alliance.Members.Count + " members)" : "none"));
      if (onAllianceChanged != null)
      {
        onAllianceChanged();
      }
    }

    // An alliance reply ({"info", "members"}), or null.
    public static Alliance load(object data)
    {
      // Same shape check as readPlayerAlliance, but nothing is cached and s_rights is not touched.
      Dictionary<string, object> reply = data as Dictionary<string, object>;
      if (reply == null || !reply.ContainsKey("info"))
      {
        return null;
      }
      object members;
      reply.TryGetValue("members", out members);
      return new Alliance(AllianceInfo.load(reply["info"]), MemberDirectory.load(members));
    }

    public delegate void OnAlliance(Alliance alliance);
    public delegate void OnAlliances(List<AllianceInfo> alliances);

    // Any alliance, as the screen shows it (null when there is none of that id).
    public static void read(string allianceId, OnAlliance cb)
    {
      Dictionary<string, object> args = new Dictionary<string, object>();
      args.Add("aid", allianceId);
      net.ResponsePromise promise = net.CYTATEC.instance.call("alliance", "read", args);
      // Unlike the OnResult methods, cb is called without a null check, so callers must pass one;
      // a malformed reply and a failure both give null.
      promise.onSuccess = delegate(object data) { cb(load(data)); };
      promise.onFailure = delegate(int code) { cb(null); };
    }

    // The alliances whose name or tag holds the query (every one for an empty query).
    public static void search(string query, OnAlliances cb)
    {
      Dictionary<string, object> args = new Dictionary<string, object>();
      args.Add("query", query ?? string.Empty);
      net.ResponsePromise promise = net.CYTATEC.instance.call("alliance", "search", args);
      promise.onSuccess = delegate(object data)
      {
        List<AllianceInfo> found = new List<AllianceInfo>();
        // A reply that is not a list gives an empty result; each element is handed to
        // AllianceInfo.load as it is.
        List<object> list = data as List<object>;
        if (list != null)
        {
          foreach (object info in list)
          {
            found.Add(AllianceInfo.load(info));
          }
        }
        cb(found);
      };
      // A failure also yields an empty list, so the callback cannot tell it from a search with no
      // matches.
      promise.onFailure = delegate(int code) { cb(new List<AllianceInfo>()); };
    }

    // Founds an alliance that the player leads; the server takes its cost (settings.Settings.AllianceCreateCost).
    public static void create(string name, string tag, string description, string insignia, InvitationalLevel level, OnResult cb)
    {
      Dictionary<string, object> args = new Dictionary<string, object>();
      args.Add("name", name);
      args.Add("tag", tag);
      args.Add("description", description);
      args.Add("insignia", insignia);
      // The level is sent as its enum name.
      args.Add("invitational_level", level.ToString());
      net.ResponsePromise promise = net.CYTATEC.instance.call("alliance", "create", args);
      promise.onSuccess = delegate(object data)
      {
        Alliance alliance = load(data);
        if (alliance == null)
        {
          cb(new AllianceResult(ERROR_FAILURE));
          return;
        }
        // load succeeded, so data is a dictionary and the cast holds. Its "r" list holds the
        // player's resource amounts after the cost; each of the first three is applied as a
        // difference from the current amount, e.g. 500 now and 350 in the reply gives an update of
        // -150 under the Sync context.
        List<object> resources = ((Dictionary<string, object>)data).ContainsKey("r") ? ((Dictionary<string, object>)data)["r"] as List<object> : null;
        world.Player player = world.Player.getPlayer(world.UserSerialization.ELocation.Home);
        for (int i = 0; resources != null && i < resources.Count && i < 3; i++)
        {
          player.updateResources(i, System.Convert.ToInt32(resources[i]) - player.getResource(i), world.Player.EUpdateResourcesContext.Sync, "alliance");
        }
        // The HUD is refreshed with the new amounts before the alliance is cached and listeners
        // are told.
        UI.UIDispatcher.Instance.OnUpdatePlayerUI();
        setPlayerAlliance(alliance);
        AllianceResult result = new AllianceResult();
        result.Alliance = alliance;
        cb(result);
      };
      promise.onFailure = delegate(int code) { cb(new AllianceResult(code)); };
    }

    // Asks to join an alliance that takes members by application.
    public static void apply(string allianceId, string message, OnResult cb)
    {
      Dictionary<string, object> args = new Dictionary<string, object>();
      args.Add("aid", allianceId);
      args.Add("message", message);
      // Applying does not make the player a member, so the alliance is not read again.
      call("apply", args, cb, false);
    }

    public void leave(OnResult cb)
    {
      Dictionary<string, object> args = new Dictionary<string, object>();
      args.Add("aid", m_info.Id);
      // The cache is cleared only when leaving succeeds; no reread follows, as the player no
      // longer belongs to it.
      call("leave", args, delegate(AllianceResult result)
      {
        if (result.isOK())
        {
          setPlayerAlliance(null);
        }
        if (cb != null) cb(result);
      }, false);
    }

    public void promote(int userId, OnResult cb)
    {
      // Promote, demote and kick all go through answerApplication, which sends the action's name
      // with the alliance and user ids.
      answerApplication("promote", userId, cb);
    }

    public void demote(int userId, OnResult cb)
    {
      answerApplication("demote", userId, cb);
    }

    public void kick(int userId, OnResult cb)
    {
      answerApplication("kick", userId, cb);
    }

    public bool memberHasRight(int userId, string right)
    {
      MemberEntry member;
      HashSet<string> rights;
      // True only when the user is a member, his rank has an entry in s_rights and that set holds
      // the right; under defaultRights a moderator has RIGHT_KICK but not RIGHT_PROMOTE.
      return m_members.TryGetValue(userId, out member) && s_rights.TryGetValue(member.Rank, out rights) && rights.Contains(right);
    }

    // A null argument leaves that field as it is; on success the alliance is read again.
    public void modify(string name, string tag, string description, InvitationalLevel invitationalLevel, string insignia, string region, int ratingRequirement, OnResult cb)
    {
      Dictionary<string, object> args = new Dictionary<string, object>();
      args.Add("aid", m_info.Id);
      if (name != null) args.Add("name", name);
      if (tag != null) args.Add("tag", tag);
      args.Add("description", description);
      args.Add("invitational_level", invitationalLevel.ToString());
      if (insignia != null) args.Add("insignia", insignia);
      // The region goes under the key "locale".
      if (region != null) args.Add("locale", region);
      args.Add("ratingrequirement", ratingRequirement);
      call("modify", args, cb, true);
    }

    public void acceptApplication(int userId, OnResult cb)
    {
      answerApplication("accept_application", userId, cb);
    }

    public void declineApplication(int userId, OnResult cb)
    {
      answerApplication("decline_application", userId, cb);
    }

    // An action of the player on a member or an applicant (userId); the alliance is read again after it.
    private void answerApplication(string action, int userId, OnResult cb)
    {
      Dictionary<string, object> args = new Dictionary<string, object>();
      args.Add("aid", m_info.Id);
      args.Add("uid", userId);
      // Every action but decline_application reads the player's alliance again after a success.
      call(action, args, cb, action != "decline_application");
    }

    // A reply of false fails; reread: the player's alliance is read again after a success.
    private static void call(string action, Dictionary<string, object> args, OnResult cb, bool reread)
    {
      net.ResponsePromise promise = net.CYTATEC.instance.call("alliance", action, args);
      promise.onSuccess = delegate(object data)
      {
        // Same rule as removeInvite: only a reply of false is a failure.
        bool failed = data is bool && !(bool)data;
        if (!failed && reread)
        {
          // The reread runs without a callback and cb does not wait for it; the new state reaches
          // listeners through onAllianceChanged.
          readPlayerAlliance(null);
        }
        if (cb != null)
        {
          cb(failed ? new AllianceResult(ERROR_FAILURE) : new AllianceResult());
        }
      };
      promise.onFailure = delegate(int code)
      {
        if (cb != null)
        {
          cb(new AllianceResult(code));
        }
      };
    }

    // An alliance message without text of its own (a kick) gets the text of its kind; null leaves
    // the message to the inbox's own reading.
    public static string getMessageBody(Dictionary<string, object> data, string sender)
    {
      // A message with its own "message" text returns null, so the inbox shows that text.
      if (data == null || data.ContainsKey("message"))
      {
        return null;
      }
      Dictionary<string, string> subs = new Dictionary<string, string>();
      subs["name"] = sender ?? string.Empty;
      // A missing or null "alliancename" becomes an empty string in the localized text.
      subs["alliance"] = data.ContainsKey("alliancename") && data["alliancename"] != null ? data["alliancename"].ToString() : string.Empty;
      return Localizer.lookup("notices", "alliance_kicked", subs);
    }

    public static string getMessageHeader(Dictionary<string, object> data)
    {
      // Null also when the message brings its own header.
      if (data == null || data.ContainsKey("message") || data.ContainsKey("header"))
      {
        return null;
      }
      return Localizer.lookup("notices", "alliance_kickedHeader");
    }

    private static AllianceRankRightsMapping defaultRights()
    {
      // The starting table until a read reply carries "rights": each rank from member up holds the
      // rights of the rank below plus more, and none holds no rights.
      AllianceRankRightsMapping rights = new AllianceRankRightsMapping();
      rights[AllianceRank.none] = new HashSet<string>();
      rights[AllianceRank.member] = new HashSet<string> { AllianceRight.RIGHT_INVITE };
      rights[AllianceRank.moderator] = new HashSet<string> { AllianceRight.RIGHT_INVITE, AllianceRight.RIGHT_ACCEPT, AllianceRight.RIGHT_KICK };
      rights[AllianceRank.leader] = new HashSet<string> { AllianceRight.RIGHT_INVITE, AllianceRight.RIGHT_ACCEPT, AllianceRight.RIGHT_KICK, AllianceRight.RIGHT_PROMOTE, AllianceRight.RIGHT_MODIFY };
      return rights;
    }

    /// <summary>
    /// The result code given when the server answers false or a reply cannot be read.
    /// </summary>
    public const int ERROR_FAILURE = 200;
  }
}
