#!/usr/bin/env bash
# Starts VALLANIA (built by dotnet build) at http://127.0.0.1:$PORT/ (default 8080):
# Debian's fastcgi-mono-server4 behind nginx, both on loopback only.
site=$(cd "$(dirname "$0")/src/VALLANIA" && pwd)
run=$(mktemp -d)
[ -f "$site/App_Data/Database.sqlite" ] || sqlite3 "$site/App_Data/Database.sqlite" < "$site/App_Data/schema.sql"
cat > "$run/nginx.conf" <<CONF
daemon off;
user root;
pid $run/nginx.pid;
error_log $run/error.log;
events {}
http {
    access_log off;
    client_body_temp_path $run;
    server {
        listen 127.0.0.1:${PORT:-8080};
        root $site;
        location = / { rewrite ^ /Home/Index last; }
        location / {
            include /etc/nginx/fastcgi_params;
            fastcgi_param PATH_INFO "";
            fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
            fastcgi_buffering off;
            fastcgi_read_timeout 1h;
            fastcgi_pass unix:$run/fastcgi.sock;
        }
    }
}
CONF
trap 'kill $(jobs -p) 2>/dev/null; rm -rf "$run"' EXIT
# Every open chat connection holds a thread of the pool: have enough from the start.
export MONO_THREADS_PER_CPU=50
cd "$site/bin"
fastcgi-mono-server4 /applications=/:"$site" /socket=unix:"$run/fastcgi.sock" &
nginx -c "$run/nginx.conf" &
wait
