#!/usr/bin/env bash
# Oracle サーバーの代替: MariaDB (Debian の mariadb-server) をこのマシン 127.0.0.1 で起動し、
# 接続先のデータベースとユーザーを作成して schema.sql (辞書ビュー・フレームワーク表・パッケージ) を読み込む。
# 接続設定 (confDBServer / Data Source) は "127.0.0.1" (= 127.0.0.1:3306/<ユーザーID>)。
#   MC7_DB_USER / MC7_DB_PWD : ユーザーID とパスワード (既定 MC7 / MC7)。データベース名はユーザーIDと同じ。
#   MC7_DB_PORT : ポート (既定 3306)、MC7_DB_DATADIR : データディレクトリ (既定 /tmp/mc7-mariadb)
set -euo pipefail
export PATH="$PATH:/usr/sbin"
here="$(cd "$(dirname "$0")" && pwd)"
user="${MC7_DB_USER:-MC7}" pwd="${MC7_DB_PWD:-MC7}" port="${MC7_DB_PORT:-3306}"
datadir="${MC7_DB_DATADIR:-/tmp/mc7-mariadb}" sock="${MC7_DB_DATADIR:-/tmp/mc7-mariadb}/mysqld.sock"
opts=(--no-defaults --datadir="$datadir" --lower-case-table-names=1)
root=(mariadb --no-defaults -uroot --socket="$sock")

if [ ! -d "$datadir/mysql" ]; then
  mkdir -p "$datadir"
  mariadb-install-db "${opts[@]}" --user="$(id -un)" --auth-root-authentication-method=socket --skip-test-db >/dev/null
fi
if ! "${root[@]}" -e 'SELECT 1' >/dev/null 2>&1; then
  mariadbd "${opts[@]}" --user="$(id -un)" --socket="$sock" --port="$port" --bind-address=127.0.0.1 \
    --character-set-server=utf8mb4 --collation-server=utf8mb4_bin --log-error="$datadir/error.log" \
    --pid-file="$datadir/mariadbd.pid" >/dev/null 2>&1 &
  for _ in $(seq 60); do "${root[@]}" -e 'SELECT 1' >/dev/null 2>&1 && break; sleep 1; done
fi
"${root[@]}" <<SQL
CREATE DATABASE IF NOT EXISTS \`$user\`;
CREATE USER IF NOT EXISTS '$user'@'127.0.0.1' IDENTIFIED BY '$pwd';
CREATE USER IF NOT EXISTS '$user'@'localhost' IDENTIFIED BY '$pwd';
GRANT ALL ON \`$user\`.* TO '$user'@'127.0.0.1', '$user'@'localhost';
SQL
"${root[@]}" "$user" < "$here/schema.sql"
echo "MariaDB: 127.0.0.1:$port/$user (user $user)"
