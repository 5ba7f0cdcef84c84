using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Security;
using System.Text;
using System.Threading;
using System.Xml;

namespace daltezo.chat
{
	// The chat's XMPP link (RFC 6120/6121, XEP-0045 rooms): one TCP stream to the service, SASL PLAIN
	// with the player's handle and session token, resource bind, session, presence, then stanzas in
	// and out. It runs on its own thread and hands every stanza it reads to OnStanza on that thread:
	// ChatController queues them for the main thread. No TLS: the service is on the loopback.
	internal class XmppConnection
	{
		public const string NS_CLIENT = "jabber:client";
		public const string NS_STREAM = "http://etherx.jabber.org/streams";
		public const string NS_SASL = "urn:ietf:params:xml:ns:xmpp-sasl";
		public const string NS_BIND = "urn:ietf:params:xml:ns:xmpp-bind";
		public const string NS_SESSION = "urn:ietf:params:xml:ns:xmpp-session";
		public const string NS_MUC = "http://jabber.org/protocol/muc";
		public const string NS_MUC_USER = "http://jabber.org/protocol/muc#user";
		public const string NS_DELAY = "urn:xmpp:delay";

		private readonly ChatConfig m_config;
		private readonly object m_writeLock = new object();
		private TcpClient m_tcp;
		private NetworkStream m_stream;
		private Thread m_thread;
		private volatile bool m_closing;
		private int m_nextId;

		// On the connection's thread: each top-level stanza read once the session is up.
		public Action<XmlElement> OnStanza;
		// On the connection's thread: the full JID once bound and the initial presence sent.
		public Action<string> OnOnline;
		// On the connection's thread: why the link ended (null when Close asked for it).
		public Action<string> OnClosed;

		public XmppConnection(ChatConfig config)
		{
			m_config = config;
		}

		public string Jid { get; private set; }

		public void Open()
		{
			m_thread = new Thread(run);
			m_thread.IsBackground = true;
			m_thread.Name = "xmpp";
			m_thread.Start();
		}

		public void Close()
		{
			m_closing = true;
			try
			{
				Send("<presence type='unavailable'/></stream:stream>");
			}
			catch (Exception) { }
			try
			{
				if (m_tcp != null) m_tcp.Close();
			}
			catch (Exception) { }
		}

		public static string Escape(string text)
		{
			return SecurityElement.Escape(text ?? "");
		}

		public string NextId()
		{
			return "dos" + Interlocked.Increment(ref m_nextId);
		}

		public void Send(string xml)
		{
			NetworkStream stream = m_stream;
			if (stream == null) throw new InvalidOperationException("not connected");
			byte[] bytes = Encoding.UTF8.GetBytes(xml);
			lock (m_writeLock)
			{
				stream.Write(bytes, 0, bytes.Length);
			}
			// The credentials stay out of the trace.
			ChatLogger.Log("SEND " + (xml.StartsWith("<auth ") ? "<auth mechanism='PLAIN'>...</auth>" : xml));
		}

		private void run()
		{
			string reason = null;
			try
			{
				string host = string.IsNullOrEmpty(m_config.XmppHostname) ? m_config.XmppDomain : m_config.XmppHostname;
				m_tcp = new TcpClient();
				m_tcp.NoDelay = true;
				m_tcp.Connect(host, m_config.XmppPort);
				m_stream = m_tcp.GetStream();
				StanzaReader reader = new StanzaReader(m_stream);

				login(reader);
				while (!m_closing)
				{
					XmlElement stanza = reader.Next();
					if (stanza == null) break;
					if (OnStanza != null) OnStanza(stanza);
				}
				if (!m_closing) reason = "stream closed by the service";
			}
			catch (Exception e)
			{
				if (!m_closing) reason = e.Message;
			}
			try
			{
				if (m_tcp != null) m_tcp.Close();
			}
			catch (Exception) { }
			m_stream = null;
			if (OnClosed != null) OnClosed(reason);
		}

		private void openStream()
		{
			Send("<?xml version='1.0'?><stream:stream to='" + Escape(m_config.XmppDomain) + "' xmlns='" + NS_CLIENT +
			     "' xmlns:stream='" + NS_STREAM + "' version='1.0'>");
		}

		private XmlElement expect(StanzaReader reader)
		{
			XmlElement e = reader.Next();
			if (e == null) throw new Exception("stream closed during login");
			if (e.LocalName == "error" && e.NamespaceURI == NS_STREAM) throw new Exception("stream error: " + e.InnerXml);
			return e;
		}

		// Stream, SASL PLAIN, restart, bind, session, initial presence.
		private void login(StanzaReader reader)
		{
			openStream();
			XmlElement features = expect(reader);
			if (!hasMechanism(features, "PLAIN")) throw new Exception("the service offers no PLAIN login");

			string user = m_config.UserHandle ?? "";
			string credentials = Convert.ToBase64String(Encoding.UTF8.GetBytes("\0" + user + "\0" + (m_config.Password ?? "")));
			Send("<auth xmlns='" + NS_SASL + "' mechanism='PLAIN'>" + credentials + "</auth>");
			XmlElement answer = expect(reader);
			if (answer.LocalName != "success") throw new Exception("login refused: " + answer.InnerXml);

			reader.Restart();
			openStream();
			features = expect(reader);

			string resource = string.IsNullOrEmpty(m_config.XmppResource) ? "dosclient" : m_config.XmppResource;
			Send("<iq type='set' id='bind'><bind xmlns='" + NS_BIND + "'><resource>" + Escape(resource) + "</resource></bind></iq>");
			XmlElement bound = expect(reader);
			XmlNode jid = bound.SelectSingleNode("*[local-name()='bind']/*[local-name()='jid']");
			if (bound.GetAttribute("type") != "result" || jid == null) throw new Exception("resource bind failed");
			Jid = jid.InnerText;

			if (features.SelectSingleNode("*[local-name()='session']") != null)
			{
				Send("<iq type='set' id='session'><session xmlns='" + NS_SESSION + "'/></iq>");
				expect(reader);
			}

			Send("<presence/>");
			if (OnOnline != null) OnOnline(Jid);
		}

		private static bool hasMechanism(XmlElement features, string name)
		{
			foreach (XmlNode n in features.SelectNodes("*[local-name()='mechanisms']/*[local-name()='mechanism']"))
				if (n.InnerText == name) return true;
			return false;
		}

		// Cuts the incoming bytes into top-level stanzas: the stream header opens depth 1, each
		// element at depth 1 is parsed on its own as soon as it is complete.
		private class StanzaReader
		{
			private readonly NetworkStream m_stream;
			private readonly Decoder m_decoder = Encoding.UTF8.GetDecoder();
			private readonly byte[] m_bytes = new byte[8192];
			private readonly char[] m_chars = new char[8192];
			private readonly StringBuilder m_text = new StringBuilder();
			private readonly Queue<XmlElement> m_ready = new Queue<XmlElement>();
			private int m_scan;
			private int m_depth;
			private int m_stanzaStart = -1;
			private bool m_ended;

			public StanzaReader(NetworkStream stream)
			{
				m_stream = stream;
			}

			// After SASL success the service opens a new stream.
			public void Restart()
			{
				m_text.Clear();
				m_scan = 0;
				m_depth = 0;
				m_stanzaStart = -1;
			}

			public XmlElement Next()
			{
				while (m_ready.Count == 0)
				{
					if (m_ended) return null;
					int n = m_stream.Read(m_bytes, 0, m_bytes.Length);
					if (n <= 0) return null;
					int c = m_decoder.GetChars(m_bytes, 0, n, m_chars, 0);
					m_text.Append(m_chars, 0, c);
					scan();
				}
				return m_ready.Dequeue();
			}

			private void scan()
			{
				while (true)
				{
					int open = indexOf('<', m_scan);
					if (open < 0) { m_scan = m_text.Length; break; }
					int close = tagEnd(open);
					if (close < 0) { m_scan = open; break; }
					m_scan = close + 1;

					char second = open + 1 < m_text.Length ? m_text[open + 1] : ' ';
					if (second == '?' || second == '!') continue;
					bool closing = second == '/';
					bool empty = m_text[close - 1] == '/';

					if (m_depth == 0)
					{
						// The stream header: nothing to hand on.
						if (!closing) m_depth = 1;
						continue;
					}
					if (closing)
					{
						m_depth--;
						if (m_depth == 0) { m_ended = true; break; }
						if (m_depth == 1) emit(close);
						continue;
					}
					if (m_depth == 1) m_stanzaStart = open;
					if (empty)
					{
						if (m_depth == 1) emit(close);
					}
					else m_depth++;
				}
				if (m_stanzaStart < 0 && m_scan > 0)
				{
					m_text.Remove(0, m_scan);
					m_scan = 0;
				}
			}

			private int indexOf(char ch, int from)
			{
				for (int i = from; i < m_text.Length; i++)
					if (m_text[i] == ch) return i;
				return -1;
			}

			// The '>' that ends the tag at open, skipping quoted attribute values.
			private int tagEnd(int open)
			{
				char quote = '\0';
				for (int i = open + 1; i < m_text.Length; i++)
				{
					char ch = m_text[i];
					if (quote != '\0') { if (ch == quote) quote = '\0'; }
					else if (ch == '"' || ch == '\'') quote = ch;
					else if (ch == '>') return i;
				}
				return -1;
			}

			private void emit(int close)
			{
				string xml = m_text.ToString(m_stanzaStart, close + 1 - m_stanzaStart);
				m_text.Remove(0, close + 1);
				m_scan = 0;
				m_stanzaStart = -1;
				ChatLogger.Log("RECV " + xml);

				XmlDocument doc = new XmlDocument();
				doc.LoadXml("<w xmlns='" + NS_CLIENT + "' xmlns:stream='" + NS_STREAM + "'>" + xml + "</w>");
				m_ready.Enqueue((XmlElement)doc.DocumentElement.FirstChild);
			}
		}
	}
}
