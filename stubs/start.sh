#!/bin/bash
# Stand-in for the SharePoint farm's web host, not SharePoint: lays out Central Administration
# from the build (gac/) and the product's files, activates the farm feature as a solution
# deployment does, and serves it with Mono's fastcgi-mono-server4 behind nginx, beside a plain
# stand-in for the web applications' sites on the ports of farm.xml.
# Settings: WARMUP_RUN (run folder), SP_HIVE (farm), CA_PORT (Central Administration's port).
set -e
root=$(cd "$(dirname "$0")/.." && pwd)
run=${WARMUP_RUN:-$root/run}
mkdir -p "$run"
run=$(cd "$run" && pwd)
export SP_HIVE=${SP_HIVE:-$run/hive}
port=${CA_PORT:-8080}
site=$run/site
admin=$root/src/ALREVIO.Warmup/ADMIN/ALREVIO.Warmup
resx=$root/src/ALREVIO.Warmup/Resources/ALREVIO.Warmup.resx

mkdir -p "$site/bin" "$site/_admin/ALREVIO.Warmup" "$site/_layouts" "$site/App_GlobalResources" "$SP_HIVE/Resources"
cp "$root"/gac/*.dll "$root"/gac/*.exe "$site/bin/"
cp "$root/stubs/web/admin.master" "$site/_admin/"
cp "$root/stubs/web/init.js" "$site/_layouts/"
cp "$admin"/*.aspx "$admin/RHWarmup.js" "$site/_admin/ALREVIO.Warmup/"
cp "$admin/node_modules/jquery/jquery.js" "$site/_admin/ALREVIO.Warmup/jquery-1.9.1.js"
cp "$resx" "$site/App_GlobalResources/"
cp "$resx" "$SP_HIVE/Resources/"
[ -f "$SP_HIVE/farm.xml" ] || cp "$root/stubs/farm.xml" "$SP_HIVE/"
mono "$root/gac/stsadm.exe" activatefeature "ALREVIO.Warmup.Features.AddCustomAction.AddCustomActionEventReceiver, ALREVIO.Warmup"

sites=""
for p in $(grep -o '<AlternateUrl>http://127.0.0.1:[0-9]*' "$SP_HIVE/farm.xml" | cut -d: -f3 | sort -u); do
  sites="$sites listen 127.0.0.1:$p;"
done
cat > "$run/nginx.conf" <<CONF
daemon off;
user root;
pid $run/nginx.pid;
error_log $run/nginx.log;
events {}
http {
  access_log off;
  server {
    listen 127.0.0.1:$port;
    root $site;
    location / {
      include /etc/nginx/fastcgi.conf;
      fastcgi_param PATH_INFO "";
      fastcgi_pass unix:$run/fastcgi.sock;
    }
  }
  server {$sites
    location / { return 200 "warm\n"; }
  }
}
CONF

rm -f "$run/fastcgi.sock"
fastcgi-mono-server4 /applications=/:"$site" /socket=unix:"$run/fastcgi.sock" > "$run/fastcgi.log" 2>&1 &
nginx -c "$run/nginx.conf" &
trap 'kill $(jobs -p) 2>/dev/null' EXIT
echo "Central Administration: http://127.0.0.1:$port/_admin/ALREVIO.Warmup/ConfigureWarmupJob.aspx"
wait
