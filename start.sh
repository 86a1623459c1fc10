#!/bin/sh
# Serves src/ (the application folder) on 127.0.0.1:${PORT:-8080} until stopped:
# nginx in front of mono-fastcgi-server4, standing in for IIS. Build first with `dotnet build src`.
port=${PORT:-8080}
app=$(cd "$(dirname "$0")/src" && pwd)
tmp=$(mktemp -d)
MONO_IOMAP=all fastcgi-mono-server4 /applications=/:"$app" /socket=tcp:127.0.0.1:$((port + 1)) &
fcgi=$!
trap 'kill $fcgi $nginx; rm -rf "$tmp"' EXIT
trap 'exit 0' INT TERM
cat > "$tmp/nginx.conf" <<CONF
daemon off; user root; pid $tmp/nginx.pid;
error_log stderr;
events {}
http {
  access_log off; client_max_body_size 4m; client_body_temp_path $tmp;
  server {
    root $app; listen 127.0.0.1:$port;
    location / { include /etc/nginx/fastcgi.conf; fastcgi_pass 127.0.0.1:$((port + 1)); }
  }
}
CONF
nginx -c "$tmp/nginx.conf" &
nginx=$!
wait
