-- Prosody for the game's chat (XMPP), on 127.0.0.1 only. start.sh beside this file copies it and
-- mod_auth_gametoken.lua to a folder under /tmp ($DOS_CHAT_DIR, /tmp/prosody-dos by default) and
-- starts Prosody on it. The session payload (stubs/GameServer, data/session.json) names the
-- service: xmppdomain and xmpphostname 127.0.0.1, xmppport 5222.
--
-- Login: the game (daltezo.chat.ChatController) logs in with SASL PLAIN, its user id as the user
-- name and its session token as the password. The game server hands out a new token at each
-- login, so no account list made in advance could hold it, and in-band registration would fix the
-- first token for good. So authentication is mod_auth_gametoken: it takes a numeric user name
-- (the game's user ids) with a non-empty token; the token was checked by the game server that
-- issued it, and this service listens on the loopback only. No TLS: plain login is allowed on
-- the unencrypted loopback stream.
--
-- Rooms: the conference component holds the game's rooms, which the client makes by joining:
-- <ChatServiceName>_global and <ChatServiceName>_alliance_<alliance id>.

local dir = ENV_DOS_CHAT_DIR or "/tmp/prosody-dos"

run_as_root = true
pidfile = dir .. "/prosody.pid"
data_path = dir .. "/data"
plugin_paths = { dir .. "/plugins" }
certificates = dir .. "/certs"
log = { info = dir .. "/prosody.log"; error = dir .. "/prosody.err" }

admins = { }
interfaces = { "127.0.0.1" }
local_interfaces = { "127.0.0.1" }
c2s_ports = { 5222 }
c2s_interfaces = { "127.0.0.1" }
modules_disabled = { "s2s"; "offline" }
modules_enabled = { "roster"; "saslauth"; "disco"; "ping"; "time"; "version" }

-- One account may be signed in from more than one client at once (the tests run several hosts of
-- the seeded player side by side): a second login under the same resource gets one of its own
-- (dosclient#1) rather than closing the first.
conflict_resolve = "increment"

c2s_require_encryption = false
allow_unencrypted_plain_auth = true
authentication = "gametoken"
storage = "internal"

VirtualHost "127.0.0.1"

Component "conference.127.0.0.1" "muc"
	restrict_room_creation = false
	muc_room_locking = false
	muc_room_default_public = true
	muc_room_default_persistent = true
	muc_room_default_history_length = 50
	max_history_messages = 50
