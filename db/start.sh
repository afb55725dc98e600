#!/usr/bin/env bash
# 启动本地 MariaDB（127.0.0.1:3308，root 密码同 AlraVan.DoBackup 的备份命令），没有数据库 queyou 时建库并加载
# schema.sql、routines.sql、seed.sql、areas.sql。"./db/start.sh reset" 删掉 queyou 重建（测试用）。
set -euo pipefail
cd "$(dirname "$0")"
PORT=${FENDANOR_DB_PORT:-3308}
PASS=YOUR_DB_PASSWORD
DATA=$PWD/data
RUN=$PWD/run
client() { mariadb --protocol=tcp -h127.0.0.1 -P"$PORT" -uroot -p"$PASS" "$@"; }

if ! client -e 'select 1' >/dev/null 2>&1; then
    mkdir -p "$RUN"
    if [ ! -d "$DATA/mysql" ]; then
        mariadb-install-db --datadir="$DATA" --user="$(id -un)" --auth-root-authentication-method=normal --skip-test-db >"$RUN/install.log" 2>&1
    fi
    setsid mariadbd --no-defaults --datadir="$DATA" --user="$(id -un)" --port="$PORT" --bind-address=127.0.0.1 \
        --socket="$RUN/mysqld.sock" --pid-file="$RUN/mysqld.pid" --log-error="$RUN/mariadb.log" \
        --lower-case-table-names=1 --sql-mode=NO_ENGINE_SUBSTITUTION --character-set-server=utf8 </dev/null >/dev/null 2>&1 &
    for i in $(seq 1 60); do
        [ -S "$RUN/mysqld.sock" ] && mariadb --socket="$RUN/mysqld.sock" -uroot -e 'select 1' >/dev/null 2>&1 && break
        client -e 'select 1' >/dev/null 2>&1 && break
        sleep 0.5
    done
    if ! client -e 'select 1' >/dev/null 2>&1; then
        mariadb --socket="$RUN/mysqld.sock" -uroot -e "
            CREATE USER IF NOT EXISTS 'root'@'127.0.0.1' IDENTIFIED BY '$PASS';
            GRANT ALL PRIVILEGES ON *.* TO 'root'@'127.0.0.1' WITH GRANT OPTION;
            ALTER USER 'root'@'localhost' IDENTIFIED BY '$PASS';"
    fi
fi

if [ "${1:-}" = reset ]; then
    client -e 'DROP DATABASE IF EXISTS queyou'
fi
if [ -z "$(client -N -e "SHOW DATABASES LIKE 'queyou'")" ]; then
    client -e 'CREATE DATABASE queyou DEFAULT CHARACTER SET utf8'
    cat schema.sql routines.sql seed.sql areas.sql | client queyou
fi
