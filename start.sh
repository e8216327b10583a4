#!/usr/bin/env bash
# Starts iSpy Central at http://127.0.0.1:$PORT/ (8080 by default): the licence server's stand-in,
# fastcgi-mono-server4 for the web root and nginx in front of it. Ctrl-C or SIGTERM stops them all.
# WEBROOT names another copy of web/ to serve (the tests use one with a database of its own).
set -e
ROOT=$(cd "$(dirname "$0")" && pwd)
WEBROOT=$(cd "${WEBROOT:-$ROOT/web}" && pwd)
PORT=${PORT:-8080}
FCGI_PORT=${FCGI_PORT:-$((PORT + 1000))}
RUN=$(mktemp -d)

if [ ! -f "$WEBROOT/App_Data/db.sdf" ]; then
    sqlite3 "$WEBROOT/App_Data/db.sdf" < "$WEBROOT/App_Data/db.sql"
fi

cat > "$RUN/nginx.conf" <<CONF
daemon off;
pid $RUN/nginx.pid;
error_log $RUN/error.log;
events { }
http {
    access_log off;
    client_max_body_size 4m;
    client_body_temp_path $RUN;
    fastcgi_temp_path $RUN;
    server {
        listen 127.0.0.1:$PORT;
        root $WEBROOT;
        location / {
            index default.aspx;
            fastcgi_pass 127.0.0.1:$FCGI_PORT;
            include /etc/nginx/fastcgi_params;
            fastcgi_param HTTP_HOST \$http_host;
            fastcgi_param PATH_INFO "";
            fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
        }
    }
}
CONF

pids=""
stop() {
    kill $pids 2>/dev/null || true
    wait 2>/dev/null || true
    rm -rf "$RUN"
    exit 0
}
trap stop INT TERM

mono "$ROOT/stubs/ActivationService/bin/Debug/net48/ActivationService.exe" http://127.0.0.1:8099/ 2>/dev/null &
pids="$pids $!"
fastcgi-mono-server4 /applications=/:"$WEBROOT"/ /socket=tcp:127.0.0.1:$FCGI_PORT &
pids="$pids $!"
nginx -c "$RUN/nginx.conf" &
pids="$pids $!"
echo "iSpy Central: http://127.0.0.1:$PORT/"
wait
