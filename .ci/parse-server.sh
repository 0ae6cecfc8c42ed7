#!/usr/bin/env bash
# Starts (installing what is missing) or stops the local parse-server on PostgreSQL that the analytics tests talk to.
# Usage: bash .ci/parse-server.sh start|stop. Loopback only; the keys match the defaults of stubs/Libs/Parse.cs.
set -euo pipefail
PARSE_HOME=${PARSE_HOME:-/opt/parse-server}
PARSE_VERSION=8.6.94
APP_ID=${PARSE_APP_ID:-game-analytics}
REST_KEY=${PARSE_REST_KEY:-game-rest-key}
MASTER_KEY=${PARSE_MASTER_KEY:-game-master-key}
URL=http://127.0.0.1:1337/parse
DB=parse
export DEBIAN_FRONTEND=noninteractive
cd /tmp

cluster() { pg_lsclusters -h | head -n 1 | awk '{print $1, $2, $3}'; }
running() { [ -f "$PARSE_HOME/server.pid" ] && kill -0 "$(cat "$PARSE_HOME/server.pid")" 2>/dev/null; }

start() {
	if ! command -v pg_ctlcluster >/dev/null || ! command -v psql >/dev/null || ! command -v curl >/dev/null; then
		apt-get update -q </dev/null
		apt-get install -y -q postgresql curl </dev/null
	fi
	if [ ! -x "$PARSE_HOME/node_modules/.bin/parse-server" ]; then
		mkdir -p "$PARSE_HOME"
		npm install --prefix "$PARSE_HOME" --no-audit --no-fund --loglevel=error "parse-server@$PARSE_VERSION" </dev/null
	fi
	[ -n "$(cluster)" ] || pg_createcluster "$(ls /usr/lib/postgresql | sort -n | tail -n 1)" main
	read -r ver name port < <(cluster)
	pg_ctlcluster "$ver" "$name" status >/dev/null || pg_ctlcluster "$ver" "$name" start
	sql() { runuser -u postgres -- psql -p "$port" -tAc "$1" </dev/null; }
	[ "$(sql "SELECT 1 FROM pg_roles WHERE rolname='$DB'")" = 1 ] || sql "CREATE ROLE $DB LOGIN PASSWORD '$DB'"
	[ "$(sql "SELECT 1 FROM pg_database WHERE datname='$DB'")" = 1 ] || sql "CREATE DATABASE $DB OWNER $DB"
	if ! running; then
		PARSE_SERVER_APPLICATION_ID=$APP_ID PARSE_SERVER_REST_API_KEY=$REST_KEY PARSE_SERVER_MASTER_KEY=$MASTER_KEY \
		PARSE_SERVER_DATABASE_URI="postgres://$DB:$DB@127.0.0.1:$port/$DB" PARSE_SERVER_HOST=127.0.0.1 PORT=1337 \
		PARSE_SERVER_MOUNT_PATH=/parse PARSE_SERVER_ALLOW_CLIENT_CLASS_CREATION=true \
			setsid nohup "$PARSE_HOME/node_modules/.bin/parse-server" </dev/null >"$PARSE_HOME/server.log" 2>&1 &
		echo $! >"$PARSE_HOME/server.pid"
	fi
	for _ in $(seq 120); do
		curl -sf "$URL/health" >/dev/null && { echo "parse-server answers at $URL"; return; }
		running || break
		sleep 0.5
	done
	echo "parse-server did not start; its log:" >&2
	tail -n 30 "$PARSE_HOME/server.log" >&2
	exit 1
}

stop() {
	if running; then
		pid=$(cat "$PARSE_HOME/server.pid")
		kill "$pid"
		for _ in $(seq 40); do kill -0 "$pid" 2>/dev/null || break; sleep 0.25; done
	fi
	rm -f "$PARSE_HOME/server.pid"
	if command -v pg_lsclusters >/dev/null && [ -n "$(cluster)" ]; then
		read -r ver name port < <(cluster)
		pg_ctlcluster "$ver" "$name" status >/dev/null && pg_ctlcluster "$ver" "$name" stop
	fi
	echo "parse-server and PostgreSQL stopped"
}

case "${1:-}" in
	start) start ;;
	stop) stop ;;
	*) echo "usage: $0 start|stop" >&2; exit 2 ;;
esac
