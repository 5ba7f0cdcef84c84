/*
 * Turns alliance data received as nested string-keyed dictionaries into model objects: a directory
 * of members keyed by integer id, each with rank, timestamps, blacklist times and a nested player
 * record, plus alliance details and the set of rights each rank holds. Every loader creates an
 * empty instance and fills it from whichever keys are present, so missing keys keep their
 * defaults. MemberDirectory and AllianceRankRightsMapping swallow any failure and return what was
 * added before it, while the other loaders let cast and parse exceptions reach the caller.
 * AllianceResult carries a call outcome, where an Error of 0 means success.
 */
using System;
using System.Collections.Generic;

namespace world.alliance
{
  /// <summary>
  /// Rank strings from data go through Enum.Parse, and ToString of a value forms the RankName
  /// localization key, so renaming a member affects both.
  /// </summary>
  public enum AllianceRank
  {
    none = 0,
    member = 1,
    moderator = 2,
    leader = 3
  };

  public enum InvitationalLevel
  {
    Open,
    InviteOnly,
    QueryOnly,
  }

  /// <summary>
  /// Alliance and Members start null with either constructor; isOK looks only at Error.
  /// </summary>
  public class AllianceResult
  {
    public AllianceResult()
    {
      this.Error = 0;
      this.Alliance = null;
      this.Members = null;
    }

    public AllianceResult(int error)
    {
      this.Error = error;
      this.Alliance = null;
      this.Members = null;
    }

    public int Error { get; set; }
    public Alliance Alliance { get; set; }

    public MemberDirectory Members { get; set; }

    public bool isOK()
    {
      return (this.Error == 0);
    }
  }

  public class MemberDirectory : Dictionary<int, MemberEntry>
  {
    public MemberDirectory() : base() { }
    /// <summary>
    /// Throws KeyNotFoundException for an id that is not in the directory.
    /// </summary>
    public string memberName(int id)
    {
      return this[id].Info.Name;
    }

    protected void init(Dictionary<string, object> data)
    {
      if (data == null) return;
      foreach (var key in data.Keys)
      {
        // Keys must be integer strings; a non-numeric key, or two keys naming one number such as
        // "7" and "07", throws and is caught in load, leaving only the entries added before it.
        Add(System.Int32.Parse(key), MemberEntry.load(data[key]));
      }
    }
    public static MemberDirectory load(System.Object data)
    {
      MemberDirectory result = new MemberDirectory();
      try
      {
        // A non-dictionary argument fails this cast and yields an empty directory.
        result.init((Dictionary<string, object>)data);
      }
      catch
      {
      }
      return result;
    }
  }


  public class MemberEntry
  {
    public MemberEntry() { }

    /// <summary>
    /// Sets only the join time; Info stays null, unlike entries made by load.
    /// </summary>
    public MemberEntry(uint joinedTS)
    {
      m_joined_ts = joinedTS;
    }

    public const string KEY_MEMBER_INFO = "info";
    public const string KEY_RANK = "rank";
    public const string KEY_NOTES = "notes";
    public const string KEY_JOINED_TS = "time";
    public const string KEY_LAST_SEEN_TS = "lastseen";
    public const string KEY_APPLICATION_TOKEN = "token";
    public const string KEY_PAYER = "pay";

    private string m_notes;
    public string Notes
    {
      get { return m_notes; }
    }


    private string m_applicationToken;
    public string ApplicationToken
    {
      get { return m_applicationToken; }
    }

    private AllianceRank m_rank;
    public AllianceRank Rank
    {
      get { return m_rank; }
      set { m_rank = value; }
    }

    /// <summary>
    /// For a moderator this looks up "alliancemember_rank_moderator" in the "ui" table.
    /// </summary>
    public string RankName
    {
      get { return Localizer.lookup("ui", "alliancemember_rank_" + m_rank.ToString()); }
    }

    private MemberInfo m_info;
    public MemberInfo Info
    {
      get { return m_info; }
    }

    private uint m_joined_ts;
    public uint JoinedTS
    {
      get { return m_joined_ts; }
    }

    private uint m_last_seen_ts;
    public uint LastSeenTS
    {
      get { return m_last_seen_ts; }
    }

    private uint m_blacklistApplyTS;
    public uint BlacklistApplyTS
    {
      get { return m_blacklistApplyTS; }
    }

    private uint m_blacklistInviteTS;
    public uint BlacklistInviteTS
    {
      get { return m_blacklistInviteTS; }
    }

    private uint m_blacklistKickTS;
    public uint BlacklistKickTS
    {
      get { return m_blacklistKickTS; }
    }

    /// <summary>
    /// No null check here, unlike the other init methods, so data must be a dictionary. Timestamps
    /// go through ToString before UInt32.Parse, so numeric and string values both work, but a
    /// negative or fractional number throws.
    /// </summary>
    protected void init(Dictionary<string, object> data)
    {
      if (data.ContainsKey(KEY_NOTES))
        m_notes = (string)data[KEY_NOTES];

      if (data.ContainsKey(KEY_JOINED_TS))
        m_joined_ts = System.UInt32.Parse(data[KEY_JOINED_TS].ToString());

      if (data.ContainsKey(KEY_LAST_SEEN_TS))
        m_last_seen_ts = System.UInt32.Parse(data[KEY_LAST_SEEN_TS].ToString());

      if (data.ContainsKey(KEY_RANK))
      {
        try
        {
          // A rank that fails to parse, including a null or non-string value, becomes member; when
          // the key is absent the rank stays none.
          m_rank = (AllianceRank)System.Enum.Parse(typeof(AllianceRank), (string)data[KEY_RANK]);
        }
        catch
        {
          m_rank = AllianceRank.member;
        }
      }

      if (data.ContainsKey(KEY_MEMBER_INFO))
      {
        m_info = MemberInfo.load(data[KEY_MEMBER_INFO]);
      }

      if (data.ContainsKey(KEY_APPLICATION_TOKEN))
      {
        m_applicationToken = (string)data[KEY_APPLICATION_TOKEN];
      }

      if (data.ContainsKey(BLACKLIST_APPLY))
        m_blacklistApplyTS = System.UInt32.Parse(data[BLACKLIST_APPLY].ToString());

      if (data.ContainsKey(BLACKLIST_INVITE))
        m_blacklistInviteTS = System.UInt32.Parse(data[BLACKLIST_INVITE].ToString());

      if (data.ContainsKey(BLACKLIST_KICK))
        m_blacklistKickTS = System.UInt32.Parse(data[BLACKLIST_KICK].ToString());

      // Ensures Info is not null after load, using MemberInfo defaults: name "UNKNOWN", command
      // rank 1, rating 1000.
      if (m_info == null)
        m_info = MemberInfo.load(null);
    }

    public const string BLACKLIST_APPLY = "apply";
    public const string BLACKLIST_INVITE = "invite";
    public const string BLACKLIST_KICK = "kick";

    /// <summary>
    /// A null or non-dictionary argument throws; inside MemberDirectory.load that ends the
    /// directory quietly with the entries already added.
    /// </summary>
    public static MemberEntry load(System.Object data)
    {
      MemberEntry result = new MemberEntry();
      result.init((Dictionary<string, object>)data);
      return result;
    }

  }

  public class MemberInfo
  {
    /// <summary>
    /// Private, so instances come only from load.
    /// </summary>
    private MemberInfo() { }

    private bool m_payer = false;

    private string m_name = "UNKNOWN";
    public string Name
    {
      get { return m_name; }
    }

    private int m_command_rank = 1;
    public int CommandRank
    {
      get { return m_command_rank; }
    }

    private int m_rating = 1000;
    public int Rating
    {
      get { return m_rating; }
    }

    public bool Payer
    {
      get { return m_payer; }
    }

    protected void init(Dictionary<string, object> data)
    {
      // Null data keeps all defaults, which MemberEntry relies on to fill a missing info record.
      if (data == null) return;
      if (data.ContainsKey("name"))
        m_name = (string)data["name"];
      if (data.ContainsKey("cr"))
        m_command_rank = System.Int32.Parse(data["cr"].ToString());
      if (data.ContainsKey("rt"))
        m_rating = System.Int32.Parse(data["rt"].ToString());
      if (data.ContainsKey("pay"))
        m_payer = data["pay"] == null ? false : System.Int32.Parse(data["pay"].ToString()) > 0;
    }

    public static MemberInfo load(System.Object data)
    {
      MemberInfo result = new MemberInfo();
      result.init((Dictionary<string, object>)data);
      return result;
    }
  }

  public class AllianceInfo
  {
    public AllianceInfo() { }

    private string m_id;
    public string Id
    {
      get { return m_id; }
    }

    private string m_tag;
    public string Tag
    {
      get { return m_tag; }
    }

    private string m_name;
    public string Name
    {
      get { return m_name; }
    }

    private string m_locale;

    public string LocalizedRegion
    {
      // Empty when no locale was loaded, otherwise the "regions" localization of the code.
      get { return (m_locale == null) ? string.Empty : Localizer.lookup("regions", m_locale); }
    }

    public string Region
    {
      get { return m_locale; }
    }

    private string m_insignia;
    public string Insignia
    {
      get { return m_insignia; }
    }

    private int m_num_members;
    public int NumMembers
    {
      get { return m_num_members; }
    }

    private int m_max_num_members;
    public int MaxNumMembers
    {
      get { return m_max_num_members; }
    }

    private int m_rating;
    public int Rating
    {
      get { return m_rating; }
    }

    private string m_description;
    public string Description
    {
      get { return m_description; }
    }

    private int m_owner;
    public int OwnerId
    {
      get { return m_owner; }
    }

    private InvitationalLevel m_invitational_level;

    public InvitationalLevel InvitationalLevel
    {
      get { return m_invitational_level; }
    }

    private int m_ratingRequirement;

    public int RatingRequirement
    {
      get { return m_ratingRequirement; }
    }

    protected void init(Dictionary<string, object> data)
    {
      // initial values
      m_max_num_members = 30;

      // The "_id" key is required: a missing key throws KeyNotFoundException, unlike every other
      // field here.
      m_id = (string)data["_id"];
      if (data.ContainsKey("tag"))
        m_tag = (string)data["tag"];
      if (data.ContainsKey("name"))
        m_name = (string)data["name"];
      if (data.ContainsKey("description"))
        m_description = (string)data["description"];
      // Unlike the count fields below, owner must arrive as a string, and a present but null value
      // throws in Int32.Parse.
      if (data.ContainsKey("owner"))
        m_owner = System.Int32.Parse((string)data["owner"]);
      // Must parse as an InvitationalLevel or this throws; when absent, the level stays Open (0).
      if (data.ContainsKey("invitational_level"))
        m_invitational_level = (InvitationalLevel)System.Enum.Parse(typeof(InvitationalLevel), (string)data["invitational_level"]);
      if (data.ContainsKey("nummembers") && data["nummembers"] != null)
        m_num_members = Int32.Parse(data["nummembers"].ToString());
      // Overrides the 30-member default set at the top of init.
      if (data.ContainsKey("maxnummembers") && data["maxnummembers"] != null)
        m_max_num_members = Int32.Parse(data["maxnummembers"].ToString());
      if (data.ContainsKey("insignia") && data["insignia"] != null)
        m_insignia = (string)data["insignia"];
      if (data.ContainsKey("rating") && data["rating"] != null)
        m_rating = Int32.Parse(data["rating"].ToString());
      if (data.ContainsKey("locale") && data["locale"] != null)
        m_locale = (string)data["locale"];
      if (data.ContainsKey("ratingrequirement") && data["ratingrequirement"] != null)
        m_ratingRequirement = Int32.Parse(data["ratingrequirement"].ToString());
    }

    public static AllianceInfo load( System.Object data )
    {
      AllianceInfo result = new AllianceInfo();
      result.init((Dictionary<string, object>)data);
      return result;
    }
  }

  public class AllianceRight
  {
    public const string RIGHT_PROMOTE = "promote";
    public const string RIGHT_KICK = "kick";
    public const string RIGHT_INVITE = "invite";
    public const string RIGHT_ACCEPT = "accept";
    public const string RIGHT_MODIFY = "modify";
  }

  /// <summary>
  /// Maps each rank to the set of right names it holds, read from data shaped as rank string to
  /// list of strings.
  /// </summary>
  public class AllianceRankRightsMapping : Dictionary<AllianceRank, HashSet<string>>
  {
    public AllianceRankRightsMapping()
      : base()
    {
    }

    protected void init( Dictionary<string, object> data )
    {
      if (data == null) return;

      foreach (var sRank in data.Keys)
      {
        // Each key must parse as an AllianceRank and each value must be a list of strings;
        // otherwise the exception escapes to load.
        var rank = (AllianceRank)System.Enum.Parse(typeof(AllianceRank), sRank);
        var rights = (List<object>)data[sRank];

        // Repeated right names in one list collapse to a single entry.
        var hsRights = new HashSet<string>();
        foreach (var r in rights)
        {
          hsRights.Add((string)r);
        }

        // Two keys for one rank, such as "leader" and "3", make Add throw; load catches it,
        // keeping the ranks added earlier.
        this.Add(rank, hsRights);
      }
    }

    public static AllianceRankRightsMapping load( System.Object data )
    {
      AllianceRankRightsMapping result = new AllianceRankRightsMapping();
      try
      {
        result.init((Dictionary<string, object>)data);
      }
      catch
      {}

      return result;
    }
  }
}
