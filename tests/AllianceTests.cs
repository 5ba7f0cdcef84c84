/*
 * These tests drive the game through a host's text commands ("tap", "type", "wait", "escape") and
 * check both the screen text those commands return and the game server's log. ChatClient acts as a
 * second chat participant. A background thread appends everything read from its socket to one
 * shared buffer under a lock. The constructor runs the login handshake one step at a time, waiting
 * for text in that buffer before each next send. The test classes use either the shared "world"
 * host, a class fixture host of their own, or, through AllianceGateTests.World, a fresh data copy
 * with an edited player record.
 */
using System;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

// A second chat client for the tests: plain XMPP over TCP to the chat server (Prosody on
// 127.0.0.1:5222, started by .ci/run or stubs/Prosody/start.sh), in one room, keeping what it reads.
public sealed class ChatClient : IDisposable
{
    /// <summary>
    /// Next's upper bound is exclusive, so ids run from 30000 to 39998. The id serves as the login
    /// name and the room nickname, and the reply test matches "ReplyTo" against it.
    /// </summary>
    public readonly int UserId = new Random().Next(30000, 39999);
    /// <summary>
    /// The connection opens during field initialisation, before the constructor body runs, so a
    /// refused connect throws out of new ChatClient.
    /// </summary>
    readonly TcpClient m_tcp = new TcpClient("127.0.0.1", 5222);
    readonly NetworkStream m_stream;
    /// <summary>
    /// Everything read since connecting, never cleared. Every search in WaitFor can therefore match
    /// text that an earlier step already found.
    /// </summary>
    readonly StringBuilder m_read = new StringBuilder();
    readonly string m_room;

    public ChatClient(string room)
    {
        m_room = room + "@conference.127.0.0.1";
        m_stream = m_tcp.GetStream();
        // The reader loop ends when Read returns 0 because the peer closed, or when it throws
        // after Dispose closes the socket. The exception is swallowed. IsBackground keeps a thread
        // that is still blocked in Read from holding the test process open.
        new Thread(() =>
        {
            byte[] buffer = new byte[65536];
            try { for (int n; (n = m_stream.Read(buffer, 0, buffer.Length)) > 0;) lock (m_read) m_read.Append(Encoding.UTF8.GetString(buffer, 0, n)); }
            catch (Exception) { }
        }) { IsBackground = true }.Start();
        // The header is sent twice because XMPP restarts the stream after SASL success. Only the
        // second stream offers resource binding.
        string stream = "<?xml version='1.0'?><stream:stream to='127.0.0.1' xmlns='jabber:client' xmlns:stream='http://etherx.jabber.org/streams' version='1.0'>";
        Send(stream);
        WaitFor("PLAIN");
        // The SASL PLAIN payload is NUL-separated: an empty authorization id, the user id as the
        // user name, then the password, all base64-encoded.
        Send("<auth xmlns='urn:ietf:params:xml:ns:xmpp-sasl' mechanism='PLAIN'>" + Convert.ToBase64String(Encoding.UTF8.GetBytes("\0" + UserId + "\0token")) + "</auth>");
        WaitFor("<success");
        Send(stream);
        WaitFor("xmpp-bind");
        Send("<iq type='set' id='bind'><bind xmlns='urn:ietf:params:xml:ns:xmpp-bind'><resource>test</resource></bind></iq>");
        WaitFor("</jid>");
        // history maxstanzas='0' asks the room for no backlog, so only messages sent after this
        // join reach the buffer. Status 110 marks the presence that describes this client itself,
        // which means the join is complete.
        Send("<presence to='" + m_room + "/" + UserId + "'><x xmlns='http://jabber.org/protocol/muc'><history maxstanzas='0'/></x></presence>");
        WaitFor("status code='110'");
    }

    /// <summary>
    /// Returns a copy taken under the same lock the reader thread appends under.
    /// </summary>
    public string Read { get { lock (m_read) return m_read.ToString(); } }

    void Send(string xml)
    {
        byte[] bytes = Encoding.UTF8.GetBytes(xml);
        m_stream.Write(bytes, 0, bytes.Length);
    }

    // A message in the room, with the body the game sends (a DosChatMessage's JSON).
    public void Say(string json)
    {
        // Escape turns the JSON's quotes and angle brackets into entities so the body stays valid
        // XML. Each message gets a fresh id.
        Send("<message to='" + m_room + "' type='groupchat' id='t" + Guid.NewGuid().ToString("N") + "'><body>" + System.Security.SecurityElement.Escape(json) + "</body></message>");
    }

    /// <summary>
    /// Polls every 100 ms, ten times a second, so the default 20 seconds gives 200 tries. Incoming
    /// &amp;quot; is turned back into a quote so callers can search for JSON text. On a match it
    /// returns everything from the last "&lt;message" before the match to the end of the buffer.
    /// For example, a match at 500 with "&lt;message" at 420 returns text from 420 onward,
    /// including later stanzas. With no "&lt;message" before it, LastIndexOf gives -1 and Math.Max
    /// starts the text at 0.
    /// </summary>
    public string WaitFor(string text, int seconds = 20)
    {
        for (int i = 0; i < seconds * 10; i++)
        {
            string read = Read.Replace("&quot;", "\"");
            int at = read.IndexOf(text, StringComparison.Ordinal);
            if (at >= 0) return read.Substring(Math.Max(0, read.LastIndexOf("<message", at, StringComparison.Ordinal)));
            Thread.Sleep(100);
        }
        throw new TimeoutException("the chat client read no \"" + text + "\" in:\n" + Read);
    }

    public void Dispose()
    {
        // The stream may already be closed, so a failed goodbye is ignored. Disposing the
        // TcpClient also ends the reader thread's blocking Read.
        try { Send("</stream:stream>"); } catch (Exception) { }
        m_tcp.Dispose();
    }
}

// The jobs of the alliance that leave the player where he was (the shared world host).
[Collection("world")]
public class AllianceTests
{
    readonly WorldHost m_world;

    public AllianceTests(WorldHost world) { m_world = world; }

    [Fact]
    public void TheLeaderboardsListTheServersPlayersAndTheirAlliances()
    {
        string board = m_world.Do("tap Button Leaderboards", "wait 2");
        m_world.Do("tap Button Close", "wait 1");
        Assert.Contains("[leaderboard] Marshal Ito 1800, Sable 1500, Vexa 1350, Commander 1200", m_world.Server.Log);
        // Removing "\r" lets the expected "\n  " indentation match whatever line endings the host
        // output uses.
        Assert.Contains("[Label Rank] 1\n  [Label Name] Marshal Ito\n  [Label CommandRank] 9\n  [Label Rating] 1800\n  [Label Alliance] Red Dawn", board.Replace("\r", ""));
    }

    [Fact]
    public void TheLeaderEditsTheMessageOfTheDayThroughTheTextFilter()
    {
        // A six-character random suffix makes the text unique, so the log check below finds only
        // this run's edit.
        string text = "Muster at " + Guid.NewGuid().ToString("N").Substring(0, 6);
        string edited = m_world.Do("tap Chat(Clone)/Button Alliance", "wait 1", "type Alliance MOTD(Clone) " + text, "wait 2");
        Assert.Contains("[Alliance MOTD(Clone)] " + text, edited);
        Assert.Contains("modified: {\"aid\":\"1\",\"description\":\"" + text + "\"", m_world.Server.Log);
        // The text review refuses it: the field says so and nothing is saved.
        string refused = m_world.Do("type Alliance MOTD(Clone) the gamemaster rules", "wait 1");
        m_world.Do("tap Chat(Clone)/Button Global", "wait 0.5");
        Assert.Contains("[Alliance MOTD(Clone)] That text is not allowed.", refused);
        Assert.DoesNotContain("gamemaster", m_world.Server.Log);
    }

    [Fact]
    public void ChatMessagesGoBothWaysThroughTheChatServerAndAReplyNamesTheSender()
    {
        string id = Guid.NewGuid().ToString("N").Substring(0, 6);
        // The client joins the room before the game speaks, because it asks for no history and
        // would miss anything sent earlier.
        using (ChatClient other = new ChatClient("dawnofsteel_global"))
        {
            m_world.Do("tap Chat(Clone)/Button Global", "wait 0.5", "type Chat Input hello " + id, "wait 1");
            Assert.Contains("\"SenderName\":\"Commander\"", other.WaitFor("\"HumanReadableMessage\":\"hello " + id));

            // SenderId is the client's own UserId, so the reply sent later must name that id in
            // ReplyTo.
            other.Say("{\"HumanReadableMessage\":\"hi " + id + "\",\"SenderName\":\"Tester\",\"SenderId\":" + other.UserId + ",\"DuplicateId\":\"" + id + "\"}");
            string shown = m_world.Do("wait 1", "tap Chat(Clone)/Button Alliance", "wait 0.5", "tap Chat(Clone)/Button Global", "wait 1").Replace("\r", "");
            Assert.Contains("[Label Name] Tester\n  [Label Message] hi " + id, shown);

            // The pooled rows (Chat Item 0 ...) show in their order: the one that holds the message.
            string[] rows = Array.FindAll(shown.Split('\n'), l => l.StartsWith("  [Label Message]"));
            // The position of the matching row among the "[Label Message]" lines picks the pooled
            // row. For example, the third message row is "Chat Item 2". If no row matches, IndexOf
            // gives -1.
            string card = m_world.Do("tap Chat Item " + Array.IndexOf(rows, "  [Label Message] hi " + id) + "/Label Name", "wait 0.5");
            Assert.Contains("(button) Button Reply", card);
            m_world.Do("tap Button Reply", "wait 0.5", "type Chat Input thanks " + id, "wait 1");
            Assert.Contains("\"ReplyTo\":" + other.UserId, other.WaitFor("\"HumanReadableMessage\":\"thanks " + id));

            // The text review refuses it: it is not sent.
            string log = m_world.Do("type Chat Input a gamemaster " + id, "wait 2");
            Assert.Contains("[chat] not sent to dawnofsteel_global: the text filter refused \"a gamemaster " + id + "\"", log);
            // Read is checked at once, without waiting, so this relies on the two-second wait
            // above to give a sent message time to arrive.
            Assert.DoesNotContain("gamemaster " + id, other.Read);
        }
    }

    [Fact]
    public void AReplayIsSharedWithTheAllianceRoom()
    {
        string id = Guid.NewGuid().ToString("N").Substring(0, 6);
        using (ChatClient member = new ChatClient("dawnofsteel_alliance_1"))
        {
            string prompt = m_world.Do("tap 2 Log", "wait 2", "tap Tab 1", "wait 1", "tap Row 0/RungLog/Button03", "wait 0.5");
            Assert.Contains("[Label Header] Share with your alliance", prompt);
            string banner = m_world.Do("type Input Look " + id, "tap Button Yes", "wait 0.5");
            m_world.Do("wait 3", "tap Button Close", "wait 1");
            Assert.Contains("[Label Body] The replay is shared with your alliance.", banner);
            string message = member.WaitFor("\"HumanReadableMessage\":\"Look " + id);
            // ReplayMetaData must be a non-empty quoted string.
            Assert.Matches("\"ReplayMetaData\":\"[^\"]+\"", message);
        }
    }
}

// The alliance screen, from the start: the player leaves, joins and founds alliances on a host and
// server of his own.
public class AllianceScreenTests : IClassFixture<WorldHost>
{
    readonly WorldHost m_world;

    public AllianceScreenTests(WorldHost world) { m_world = world; }

    [Fact]
    public void TheScreenBrowsesJoinsLeavesFoundsAndRanksMembersAsTheRightsAllow()
    {
        // The steps build on one another's state on this class's own host. Rook is promoted before
        // being kicked, and the player leaves before joining or founding.
        string own = m_world.Do("tap Button Alliance", "wait 2");
        Assert.Contains("[Label Name] Iron Wolves\n  [Label Tag] IW", own.Replace("\r", ""));
        Assert.Contains("[Label Name] Rook\n  [Label Rank] Member", own.Replace("\r", ""));

        string promoted = m_world.Do("tap Member Rook/Button Promote", "wait 1");
        Assert.Contains("[alliance] 10003 is now moderator of Iron Wolves", m_world.Server.Log);
        Assert.Contains("[Label Name] Rook\n  [Label Rank] Officer", promoted.Replace("\r", ""));
        m_world.Do("tap Member Rook/Button Kick", "wait 1");
        Assert.Contains("[alliance] inbox 10003 <- alkick", m_world.Server.Log);

        string found = m_world.Do("type Input Search hawk", "wait 1");
        Assert.Contains("[alliance] search \"hawk\" -> Steel Hawks\n", m_world.Server.Log.Replace("\r", ""));
        Assert.DoesNotContain("(button) Alliance Red Dawn", found);

        string none = m_world.Do("tap Info/Button Leave", "wait 1");
        Assert.Contains("[Label NoAlliance] You are in no alliance.", none);
        string joined = m_world.Do("tap Alliance Steel Hawks", "wait 1", "tap Info/Button Join", "wait 1");
        Assert.Contains("[alliance] 10001 joined Steel Hawks (2/2)", m_world.Server.Log);
        Assert.Contains("[Label Body] You joined Steel Hawks.", joined);

        // Founding: the name is checked, then the cost is paid.
        m_world.Do("tap JoinedAlliance(Clone)/Button Close", "wait 0.5", "tap Info/Button Leave", "wait 1");
        // Iron Wolves is the alliance the player started in, so founding under that name is
        // refused.
        string taken = m_world.Do("type Create/Input Name Iron Wolves", "type Create/Input Tag IX", "tap Create/Button Create", "wait 1");
        Assert.Contains("[Label Body] The alliance could not be founded: its name or tag may be taken.", taken);
        string founded = m_world.Do("tap Button OK", "type Create/Input Name Night Owls", "type Create/Input Tag NO", "tap Create/Button Create", "wait 1");
        Assert.Contains("[alliance] 10001 founded Night Owls", m_world.Server.Log);
        Assert.Contains("[Label PlayerCredits] 2000", founded);
        Assert.Contains("[Label Name] Commander\n  [Label Rank] Leader", founded.Replace("\r", ""));
        Assert.DoesNotContain("[Exception]", m_world.Host.Output);
    }
}

// The inbox's alliance rows, from the start, on a host and server of their own.
public class AllianceInboxTests : IClassFixture<WorldHost>
{
    readonly WorldHost m_world;

    public AllianceInboxTests(WorldHost world) { m_world = world; }

    [Fact]
    public void TheAllianceRowsOpenTheCardAcceptTheApplicationAndTheInvite()
    {
        string rows = m_world.Do("tap 2 Log", "wait 2", "tap Tab 3", "wait 1");
        Assert.Contains("[Label Body] Vexa:Kestrel was removed from the alliance.", rows);
        string card = m_world.Do("tap Row 1", "wait 0.5");
        Assert.Contains("[Label Name] Vexa", card);

        string accepted = m_world.Do("tap Row 2/RungAlliance/Button01", "wait 1");
        Assert.Contains("[alliance] 10004 joined Iron Wolves (4/30)", m_world.Server.Log);
        Assert.Contains("[Label Body] Kestrel is now in your alliance.", accepted);

        string viewed = m_world.Do("tap Button OK", "wait 0.5", "tap Row 2/RungAlliance/Button03", "wait 1");
        Assert.Contains("[Label Description] By invitation.", viewed);
        // Accepting the invite while still a member makes the player leave Iron Wolves first, as
        // the log checks below show.
        string joined = m_world.Do("tap AllianceScreen(Clone)/Button Close", "wait 1", "tap Row 2/RungAlliance/Button01", "wait 1");
        Assert.Contains("[alliance] 10001 left Iron Wolves", m_world.Server.Log);
        Assert.Contains("[alliance] 10001 joined Red Dawn (2/30)", m_world.Server.Log);
        Assert.Contains("[Label Body] You joined Red Dawn.", joined);
        Assert.DoesNotContain("Marshal Ito:Join Red Dawn.", m_world.Do("tap JoinedAlliance(Clone)/Button Close", "wait 1"));
    }
}

// The gates before the alliance and the chat, each on a player of its own: below the unlock rank the
// alliance button explains; a player banned from the chat can't speak.
public class AllianceGateTests
{
    /// <summary>
    /// Copies the game data into a new temp directory and lets the caller edit the parsed
    /// player.json record. It then writes the record back and runs the commands on a server and
    /// host started on that copy. Both are disposed once the output is returned.
    /// </summary>
    internal static string World(Action<System.Text.Json.Nodes.JsonObject> change, params string[] commands)
    {
        string data = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "standin-data-" + Guid.NewGuid().ToString("N"));
        // The player callback does nothing here; the edit is applied through change afterwards.
        CombatHost.CopyData(data, player => { });
        string file = System.IO.Path.Combine(data, "player.json");
        var record = System.Text.Json.Nodes.JsonNode.Parse(System.IO.File.ReadAllText(file)).AsObject();
        change(record);
        System.IO.File.WriteAllText(file, record.ToJsonString());
        using (GameServer server = GameServer.Serving(data))
        using (HostRun host = new HostRun(server.Url))
        {
            host.Start();
            return host.Do(commands);
        }
    }

    [Fact]
    public void BelowTheUnlockRankTheAllianceButtonTellsTheRank()
    {
        // Command rank 3 puts the player below the rank the screen names for alliances.
        string screen = World(r => r["data"]["player"]["command_rank"] = 3, "wait 1", "tap Button Alliance", "wait 1");
        Assert.Contains("[Label Body] Alliances open at command rank 4.", screen);
        Assert.DoesNotContain("[Label Name] Iron Wolves", screen);
    }

    [Fact]
    public void APlayerBannedFromTheChatCannotSpeak()
    {
        // chat_banned is set one hour past the current Unix time in seconds, so the ban is still
        // in force while the test runs.
        string screen = World(r => r["chat_banned"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds() + 3600, "wait 1", "escape", "wait 0.5", "type Chat Input hello all", "wait 2");
        Assert.Contains("[Chat Input] you are forbidded to speak", screen);
        // The host output echoes the typed command, so that echo is removed before checking that
        // the words appear nowhere else.
        Assert.DoesNotContain("hello all", screen.Replace("type Chat Input hello all", ""));
    }
}
