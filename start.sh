#!/usr/bin/env bash
# Start command: builds, creates the database when it does not exist, and serves the site on 127.0.0.1
# (SQL Server stand-in, fastcgi-mono-server4, nginx) until Ctrl-C.
#   ./start.sh        serve on the ports in settings.env
#   ./start.sh test   build, serve on the test ports with a fresh database, run the tests, stop
set -euo pipefail
ROOT=$(cd "$(dirname "$0")" && pwd)
cd "$ROOT"
# settings.env gives each value unless the environment already sets it
eval "$(sed -nE 's/^([A-Z_]+)=(.*)$/: ${\1:=\2}/p' settings.env)"
MODE=${1:-start}
if [ "$MODE" = test ]; then
    SQL_PORT=$TEST_SQL_PORT FCGI_PORT=$TEST_FCGI_PORT WEB_PORT=$TEST_WEB_PORT
    RUN=$ROOT/.run/test
    mkdir -p "$ROOT/.run"
    exec 9>"$ROOT/.run/test.lock"
    flock 9
    rm -rf "$RUN"
else
    RUN=$ROOT/.run/${RUN_NAME:-start}
fi
DB=$RUN/signflow.db
SITE=$RUN/site
mkdir -p "$RUN/log" "$RUN/mail" "$RUN/tmp" "$SITE"

flock "$ROOT/.run/build.lock" dotnet build SignFlow.slnx -nologo -v q -clp:ErrorsOnly
STANDIN=$ROOT/stubs/SqlServerStandIn/bin/Debug/net10.0/SqlServerStandIn.dll

# The application root: Web.config, bin/, the two parts and the sign-in stand-in.
sed -e "s#@SQL_PORT@#$SQL_PORT#g" -e "s#@RUN_DIR@#$RUN#g" site/Web.config > "$SITE/Web.config"
ln -sfn "$ROOT/site/bin" "$SITE/bin"
ln -sfn "$ROOT/UI.SignFlow.Web/src" "$SITE/UI.SignFlow.Web"
ln -sfn "$ROOT/UI.BasicData.Web.Extend/src" "$SITE/UI.BasicData.Web.Extend"
ln -sfn "$ROOT/stubs/SignIn" "$SITE/SignIn"

if [ ! -f "$DB" ]; then
    dotnet "$STANDIN" --db "$DB" --load db/schema.sql db/settings.sql stubs/data/*.sql
fi

cat > "$RUN/nginx.conf" <<CONF
daemon off;
pid $RUN/nginx.pid;
error_log $RUN/log/nginx-error.log;
events {}
http {
    access_log $RUN/log/nginx-access.log;
    client_body_temp_path $RUN/tmp/body;
    fastcgi_temp_path $RUN/tmp/fastcgi;
    proxy_temp_path $RUN/tmp/proxy;
    uwsgi_temp_path $RUN/tmp/uwsgi;
    scgi_temp_path $RUN/tmp/scgi;
    include /etc/nginx/mime.types;
    server {
        listen 127.0.0.1:$WEB_PORT;
        root $SITE;
        index Default.aspx default.aspx;
        location / {
            try_files \$uri \$uri/ =404;
        }
        location ~* \.(aspx|ashx|axd)$ {
            fastcgi_pass 127.0.0.1:$FCGI_PORT;
            include /etc/nginx/fastcgi_params;
            fastcgi_param PATH_INFO "";
            fastcgi_param SCRIPT_FILENAME $SITE\$fastcgi_script_name;
        }
    }
}
CONF

PIDS=()
stop() { for p in "${PIDS[@]}"; do kill "$p" 2>/dev/null || true; done; wait 2>/dev/null || true; }
trap stop EXIT
trap 'exit 130' INT TERM

dotnet "$STANDIN" --db "$DB" --port "$SQL_PORT" >"$RUN/log/standin.log" 2>&1 & PIDS+=($!)
HOME=$RUN/tmp fastcgi-mono-server4 /applications=/:"$SITE" /socket=tcp:127.0.0.1:"$FCGI_PORT" \
    >"$RUN/log/fastcgi.log" 2>&1 & PIDS+=($!)
nginx -c "$RUN/nginx.conf" -p "$RUN" & PIDS+=($!)

URL=http://127.0.0.1:$WEB_PORT
for i in $(seq 1 60); do
    curl -s -o /dev/null "$URL/SignIn/Default.aspx" && break
    sleep 1
done

if [ "$MODE" = test ]; then
    export SIGNFLOW_RUN=$RUN
    dotnet test tests/SignFlow.Tests --no-build -nologo
else
    echo "SignFlow is served at $URL/SignIn/Default.aspx (sign in, then /UI.SignFlow.Web/Index.aspx). Ctrl-C stops it."
    wait
fi
