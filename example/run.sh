#!/usr/bin/env bash
# Builds FRCom, starts the SQL Server stand-in on the example's data (Shop.sql) and runs the example:
#   bash example/run.sh [output.pdf]      (the PDF goes to /tmp/frcom-example/Invoice.pdf when not given)
set -euo pipefail
cd "$(dirname "$0")/.."
out=${1:-/tmp/frcom-example/Invoice.pdf}
data=$(mktemp -d)
sqlite3 "$data/Shop.db" < example/Shop.sql
dotnet build FRCom.sln -nologo -v quiet
mono stubs/Servers/bin/Debug/net48/Servers.exe sql 14330 "$data" &
server=$!
trap 'kill $server; rm -rf "$data"' EXIT
sleep 1
mkdir -p "$(dirname "$out")"
mono example/bin/Debug/net48/Example.exe "$out" 14330
