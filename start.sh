#!/usr/bin/env bash
# Starts Back end with its stand-ins, on this machine only:
#   the SQL Server stand-in, loaded with db/schema.sql, on 127.0.0.1:14330;
#   the SMS gateway stand-in on 127.0.0.1:18025, which the service reaches as its http_proxy and
#   which records every message in run/sms.jsonl;
#   the IIS stand-in hosting src/RestServiceImpl.svc at http://127.0.0.1:8080/RestServiceImpl.svc/
# The site folder run/site (the .svc, Web.config and bin/) is the service's working folder: the
# Windows paths in the code are relative to it. Logs go to run/*.log.
#   ./start.sh        build if needed (NO_BUILD=1 skips it), then start all three
#   ./start.sh stop   stop them
set -euo pipefail
cd "$(dirname "$0")"
ROOT=$PWD RUN=$PWD/run SITE=$PWD/run/site

stop() {
  for pid in "$RUN"/*.pid; do
    if [ -e "$pid" ]; then kill "$(cat "$pid")" 2>/dev/null || true; rm -f "$pid"; fi
  done
}
wait_port() {
  for _ in $(seq 600); do (exec 3<>"/dev/tcp/127.0.0.1/$1") 2>/dev/null && return; sleep 0.1; done
  echo "nothing listens on port $1: see $RUN/$2.log" >&2; stop; exit 1
}

mkdir -p "$RUN"
stop
if [ "${1:-}" = stop ]; then exit 0; fi
if [ -z "${NO_BUILD:-}" ]; then dotnet build Backend.sln --nologo -v q; fi

rm -rf "$SITE" "$RUN/sms.jsonl"
mkdir -p "$SITE/bin"
cp src/RestServiceImpl.svc src/Web.config "$SITE/"
cp src/bin/Debug/net48/*.dll "$SITE/bin/"
(cd "$SITE" && mkdir -p StudentPhoto StudentDocuments TeacherAttendancePhoto HomeWorkPhoto DiaryPhoto 'C:/FinalFile/WellaToService/UploadFile' \
  'C:\Solnora Com\eduindialogin\UploadVideoByApp' 'C:\Solnora Com\EduIndiaService\img' \
  'C:\WebSites\SchoolHubPortal\Homework' 'C:\WebSites\SchoolHubPortal\HomeworkCheckStudents' \
  'C:\WebSites\SchoolHubApi\img')
cp src/img/NoDoc.png src/img/LiveClass.png "$SITE/C:\WebSites\SchoolHubApi\img/"
cp src/img/Photo.jpg "$SITE/C:\Solnora Com\EduIndiaService\img/"

dotnet stubs/SqlServer/bin/Debug/net10.0/SqlServer.dll --port 14330 --schema db/schema.sql \
  >"$RUN/sqlserver.log" 2>&1 & echo $! >"$RUN/sqlserver.pid"
dotnet stubs/SmsGateway/bin/Debug/net10.0/SmsGateway.dll --port 18025 --log "$RUN/sms.jsonl" \
  >"$RUN/sms.log" 2>&1 & echo $! >"$RUN/sms.pid"
wait_port 14330 sqlserver
wait_port 18025 sms
(cd "$SITE" && http_proxy=http://127.0.0.1:18025 exec mono "$ROOT/stubs/Host/bin/Debug/net48/Host.exe" \
  --site "$SITE" --port 8080) >"$RUN/host.log" 2>&1 & echo $! >"$RUN/host.pid"
wait_port 8080 host
echo "Back end: http://127.0.0.1:8080/RestServiceImpl.svc/"
