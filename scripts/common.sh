# Shared by test.sh and start.sh: the Debian packages the site needs, and a PostgreSQL cluster
# run as the postgres user, listening on 127.0.0.1 only.

REPOSITORY=$(cd "$(dirname "${BASH_SOURCE[0]}")/.." && pwd)
POSTGRES_BIN=/usr/lib/postgresql/15/bin
PACKAGES="mono-complete mono-fastcgi-server4 nginx-light libmono-system-web-mvc3.0-cil libmono-system-web-razor2.0-cil libmono-system-web-webpages2.0-cil postgresql-15"

as_root() {
    if [ "$(id -u)" = 0 ]; then "$@"; else sudo "$@"; fi
}

as_postgres() {
    if [ "$(id -u)" = 0 ]; then su postgres -s /bin/sh -c "$1"; else sudo -u postgres sh -c "$1"; fi
}

install_packages() {
    local missing=""
    for package in $PACKAGES; do
        dpkg -s "$package" >/dev/null 2>&1 || missing="$missing $package"
    done
    if [ -n "$missing" ]; then
        as_root apt-get update
        as_root env DEBIAN_FRONTEND=noninteractive apt-get install -y $missing
    fi
}

# start_cluster folder port: makes the cluster the first time, then starts it.
start_cluster() {
    if [ ! -f "$1/PG_VERSION" ]; then
        as_root mkdir -p "$1"
        as_root chown postgres "$1"
        as_postgres "$POSTGRES_BIN/initdb -D '$1' -A trust -U postgres" >/dev/null
    fi
    as_postgres "$POSTGRES_BIN/pg_ctl -D '$1' -o '-p $2 -k /tmp -c listen_addresses=127.0.0.1' -l '$1/server.log' -w start" >/dev/null
}

stop_cluster() {
    as_postgres "$POSTGRES_BIN/pg_ctl -D '$1' -m fast -w stop" >/dev/null
}

# create_database port name: makes the database from the schema unless it exists.
create_database() {
    if ! psql -h 127.0.0.1 -p "$1" -U postgres -tAc "SELECT 1 FROM pg_database WHERE datname = '$2'" | grep -q 1; then
        psql -h 127.0.0.1 -p "$1" -U postgres -qc "CREATE DATABASE $2"
        psql -h 127.0.0.1 -p "$1" -U postgres -d "$2" -q -v ON_ERROR_STOP=1 -f "$REPOSITORY/src/App_Data/Schema.sql"
    fi
}
