#!/usr/bin/env bash
# 建立报表打印机的替身：CUPS 队列 <队列名>（默认 FendanorReport），每个任务由后端 stubs/cups/fendanor 写到 <文件夹>
# （默认 $FENDANOR_SPOOL）。需要 root：安装后端，cupsd 没在运行时启动它，再（重新）建立队列。
# 用法：stubs/cups/setup.sh [队列名] [文件夹]
set -euo pipefail
QUEUE=${1:-FendanorReport}
DIR=$(realpath -m "${2:-${FENDANOR_SPOOL:?give a folder or set FENDANOR_SPOOL}}")
mkdir -p "$DIR"
install -m 700 "$(dirname "$0")/fendanor" /usr/lib/cups/backend/fendanor
running() { LC_ALL=C lpstat -r 2>/dev/null | grep -q 'scheduler is running'; }
if ! running; then
    cupsd
    for i in $(seq 1 40); do running && break; sleep 0.25; done
fi
lpadmin -p "$QUEUE" -E -v "fendanor:$DIR" -m raw
