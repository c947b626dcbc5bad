#!/usr/bin/env bash
# Starts PostgreSQL and parse-server in the background, waits till the server is healthy, then seeds it.
set -e
cd "$(dirname "$0")"
url=${PARSE_SERVER_URL:-http://localhost:1337/parse}
compgen -G '/usr/lib/postgresql/*/bin/postgres' >/dev/null || { apt-get update && DEBIAN_FRONTEND=noninteractive apt-get install -y postgresql; }
service postgresql start
# The role and database of the default database URI, made when absent.
su postgres -c 'createuser parse' 2>/dev/null && echo "ALTER ROLE parse PASSWORD :'pw'" | su postgres -c 'psql -q -v pw=parse'
su postgres -c 'createdb -O parse parse' 2>/dev/null || true
[ -d node_modules ] || npm ci --no-audit --no-fund
if ! curl -sf "$url/health" >/dev/null; then
	# Run where the uploaded files are kept, beside the database, which outlives this checkout.
	mkdir -p /var/lib/parse-server
	(cd /var/lib/parse-server && nohup node "$OLDPWD/node_modules/.bin/parse-server" "$OLDPWD/config.js" >"$OLDPWD/parse-server.log" 2>&1 &)
	for i in $(seq 60); do
		curl -sf "$url/health" >/dev/null && break
		sleep 1
	done
fi
node seed.js
