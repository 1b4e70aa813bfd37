#!/usr/bin/env bash
# Starts StudentCenter on this machine: the SQL Server stand-in (stubs/SqlServer) on 127.0.0.1:14330,
# fastcgi-mono-server4 serving site/ on 127.0.0.1:9000 and nginx on http://127.0.0.1:8080/.
# It installs what is missing and builds first; the process ids go to run/*.pid.
set -euo pipefail
cd "$(dirname "$0")"
ROOT=$PWD RUN=$PWD/run DB_PORT=14330 FCGI_PORT=9000 WEB_PORT=8080

if ! command -v mono >/dev/null || ! command -v fastcgi-mono-server4 >/dev/null || ! command -v nginx >/dev/null || ! command -v curl >/dev/null; then
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y mono-complete mono-fastcgi-server4 nginx-light curl
fi
mkdir -p "$RUN/tmp"
dotnet build src -c Release
dotnet build stubs/SqlServer -c Release -o "$RUN/SqlServer"

dotnet "$RUN/SqlServer/SqlServer.dll" $DB_PORT "$RUN/StudentCenter.db" db/schema.sql db/data.sql > "$RUN/sqlserver.log" 2>&1 &
echo $! > "$RUN/sqlserver.pid"
(cd "$RUN" && exec fastcgi-mono-server4 /applications=/:"$ROOT/site" /socket=tcp:127.0.0.1:$FCGI_PORT > "$RUN/fastcgi.log" 2>&1) &
echo $! > "$RUN/fastcgi.pid"
cat > "$RUN/nginx.conf" <<EOF
daemon off;
pid $RUN/tmp/nginx.pid;
error_log $RUN/nginx-error.log;
events {}
http {
    access_log off;
    client_max_body_size 4m;
    client_body_temp_path $RUN/tmp/body;
    fastcgi_temp_path $RUN/tmp/fastcgi;
    proxy_temp_path $RUN/tmp/proxy;
    uwsgi_temp_path $RUN/tmp/uwsgi;
    scgi_temp_path $RUN/tmp/scgi;
    server {
        listen 127.0.0.1:$WEB_PORT;
        location / {
            root $ROOT/site;
            fastcgi_pass 127.0.0.1:$FCGI_PORT;
            include /etc/nginx/fastcgi_params;
            fastcgi_param PATH_INFO "";
            fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
        }
    }
}
EOF
nginx -c "$RUN/nginx.conf" > "$RUN/nginx.log" 2>&1 &
echo $! > "$RUN/nginx.pid"

# the first request compiles the site
for i in $(seq 180); do
    curl -sf -o /dev/null "http://127.0.0.1:$WEB_PORT/Login.aspx" && echo "StudentCenter is up on http://127.0.0.1:$WEB_PORT/" && exit 0
    sleep 1
done
echo "StudentCenter did not answer; see $RUN/*.log" >&2
exit 1
