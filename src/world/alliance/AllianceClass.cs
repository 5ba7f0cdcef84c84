using System.Collections.Generic;

namespace world.alliance
{
  // An alliance: its info and member directory (the helper types are in Alliance.cs). PlayerAlliance
  // is the player's own, null until it has been read.
  public class Alliance
  {
    public delegate void OnResult(AllianceResult result);

    public static Alliance PlayerAlliance = null;

    private AllianceInfo m_info;
    private MemberDirectory m_members;

    public Alliance(AllianceInfo info, MemberDirectory members)
    {
      m_info = info;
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

    public const int ERROR_FAILURE = 200;
  }
}
