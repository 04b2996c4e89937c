#!/usr/bin/env bash
# Starts the site on http://127.0.0.1:$SELFSERVICE_PORT/ (8080 unless set) and runs until
# interrupted: PostgreSQL (its data kept in .run/), the support website stand-in,
# fastcgi-mono-server4 and nginx.
set -euo pipefail
source "$(dirname "$0")/common.sh"

PORT=${SELFSERVICE_PORT:-8080}
DATABASE_PORT=5433
FASTCGI_PORT=9000
RUN="$REPOSITORY/.run"

install_packages
dotnet build "$REPOSITORY/src" -nologo -v quiet
mkdir -p "$RUN"
chmod 755 "$RUN"

stop() {
    trap - EXIT INT TERM
    kill $(jobs -p) 2>/dev/null || true
    wait 2>/dev/null || true
    stop_cluster "$RUN/pgdata" || true
}
trap stop EXIT INT TERM

start_cluster "$RUN/pgdata" $DATABASE_PORT
create_database $DATABASE_PORT selfservice

python3 "$REPOSITORY/stubs/SupportWebsite.py" 8091 > "$RUN/support-website.log" 2>&1 &
fastcgi-mono-server4 /applications=/:"$REPOSITORY/src/" /socket=tcp:127.0.0.1:$FASTCGI_PORT > "$RUN/fastcgi.log" 2>&1 &

cat > "$RUN/nginx.conf" <<CONFIGURATION
daemon off;
pid $RUN/nginx.pid;
error_log $RUN/nginx-error.log;
events {
}
http {
    include /etc/nginx/mime.types;
    access_log off;
    client_body_temp_path $RUN/nginx-body;
    fastcgi_temp_path $RUN/nginx-fastcgi;
    server {
        listen 127.0.0.1:$PORT;
        root $REPOSITORY/src;
        location ~ ^/(App_Data|bin|obj)/ {
            return 404;
        }
        location /Content/ {
        }
        location / {
            include /etc/nginx/fastcgi_params;
            fastcgi_param PATH_INFO "";
            fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
            fastcgi_pass 127.0.0.1:$FASTCGI_PORT;
        }
    }
}
CONFIGURATION
nginx -c "$RUN/nginx.conf" &

echo "Self Service is at http://127.0.0.1:$PORT/ (Ctrl+C stops it)"
wait
