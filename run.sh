#!/usr/bin/env bash
# Starts the service at http://127.0.0.1:8080/Service1.asmx with all it needs, until Ctrl-C: PostgreSQL (port 5433,
# its database made from db/ when new), the SQL Server stand-in of stubs/SqlServer (port 1433) and Mono's ASP.NET
# (fastcgi-mono-server4 behind nginx). "./run.sh test" does the same on an empty database, runs the tests and stops.
set -e
cd "$(dirname "$0")"
RUN=/var/lib/renrora
PGBIN=$(ls -d /usr/lib/postgresql/*/bin | sort -V | tail -1)
PSQL="psql -q -h 127.0.0.1 -p 5433 -U postgres -v ON_ERROR_STOP=1"
export MONO_IOMAP=all RENRORA_PG="Host=127.0.0.1;Port=5433;Username=postgres;Database=renrora"
trap 'kill $(jobs -p) 2>/dev/null; runuser -u postgres -- $PGBIN/pg_ctl -D $RUN/pg -m fast stop >/dev/null' EXIT
mkdir -p $RUN/pos $RUN/mesaj $RUN/pg
chown postgres $RUN/pg
[ -f $RUN/pg/PG_VERSION ] || runuser -u postgres -- $PGBIN/initdb -D $RUN/pg -A trust -E UTF8 >/dev/null
runuser -u postgres -- $PGBIN/pg_ctl -D $RUN/pg -l $RUN/pg/server.log -o "-p 5433 -h 127.0.0.1 -k /tmp" -w start >/dev/null
[ "$1" = test ] && $PSQL -c "DROP DATABASE IF EXISTS renrora"
if [ -z "$($PSQL -Atc "SELECT 1 FROM pg_database WHERE datname = 'renrora'")" ]; then
    $PSQL -c "CREATE DATABASE renrora"
    $PSQL -d renrora -f db/renrora.sql
fi
dotnet build src/RenroRa.csproj -v q -nologo
dotnet build stubs/SqlServer -v q -nologo
dotnet stubs/SqlServer/bin/Debug/net10.0/SqlServer.dll &
cat > $RUN/nginx.conf <<EON
daemon off;
pid $RUN/nginx.pid;
error_log $RUN/nginx.log;
events {}
http {
    access_log off;
    client_body_temp_path $RUN;
    server {
        listen 127.0.0.1:8080;
        root $PWD/src;
        location / {
            include /etc/nginx/fastcgi_params;
            fastcgi_param PATH_INFO "";
            fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
            fastcgi_pass 127.0.0.1:9001;
        }
    }
}
EON
fastcgi-mono-server4 /applications=/:$PWD/src/ /socket=tcp:127.0.0.1:9001 > $RUN/mono.log 2>&1 &
nginx -c $RUN/nginx.conf &
for i in $(seq 120); do curl -sf -o /dev/null http://127.0.0.1:8080/Service1.asmx && break; sleep 1; done
echo "Service at http://127.0.0.1:8080/Service1.asmx"
if [ "$1" = test ]; then
    $PSQL -d renrora -f tests/seed.sql
    dotnet test tests
else
    wait
fi
