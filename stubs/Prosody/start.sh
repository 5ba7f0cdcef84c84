#!/bin/bash
# Starts the chat service for the game: Prosody (Debian's package, installed here when missing)
# on 127.0.0.1:5222 with the config beside this script, written to $DOS_CHAT_DIR
# (/tmp/prosody-dos by default). Returns once the port answers; Prosody runs on in the
# background (its pid in $DOS_CHAT_DIR/prosody.pid, its log in $DOS_CHAT_DIR/prosody.log).
set -e
here="$(cd "$(dirname "$0")" && pwd)"
export DOS_CHAT_DIR="${DOS_CHAT_DIR:-/tmp/prosody-dos}"

if ! command -v prosody >/dev/null 2>&1; then
	export DEBIAN_FRONTEND=noninteractive
	apt-get update -qq
	apt-get install -y -qq prosody >/dev/null
	# The package may start its own service with the system config: this one takes its place.
	invoke-rc.d prosody stop >/dev/null 2>&1 || true
fi

# Started before by this script: nothing to do.
if [ -f "$DOS_CHAT_DIR/prosody.pid" ] && kill -0 "$(cat "$DOS_CHAT_DIR/prosody.pid")" 2>/dev/null; then
	echo "prosody already running (pid $(cat "$DOS_CHAT_DIR/prosody.pid"))"
	exit 0
fi

mkdir -p "$DOS_CHAT_DIR/data" "$DOS_CHAT_DIR/plugins" "$DOS_CHAT_DIR/certs"
cp "$here/prosody.cfg.lua" "$DOS_CHAT_DIR/prosody.cfg.lua"
cp "$here/mod_auth_gametoken.lua" "$DOS_CHAT_DIR/plugins/"

nohup prosody --config "$DOS_CHAT_DIR/prosody.cfg.lua" -F >"$DOS_CHAT_DIR/stdout.log" 2>&1 &
echo $! > "$DOS_CHAT_DIR/prosody.pid"

for i in $(seq 1 50); do
	if (exec 3<>/dev/tcp/127.0.0.1/5222) 2>/dev/null; then
		echo "prosody listening on 127.0.0.1:5222 (pid $(cat "$DOS_CHAT_DIR/prosody.pid"))"
		exit 0
	fi
	sleep 0.2
done
echo "prosody did not start; see $DOS_CHAT_DIR/stdout.log and $DOS_CHAT_DIR/prosody.err" >&2
cat "$DOS_CHAT_DIR/stdout.log" >&2 || true
exit 1
