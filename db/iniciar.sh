#!/usr/bin/env bash
# Installs the Firebird 3.0 server from Debian's packages when missing, starts it when it is not
# running, and creates the BradeMex database anew from db/brademex.sql, owned by the database user
# BRADEMEX (password brademex), at the path that the default of BRADEMEX_BD names.
set -euo pipefail
cd "$(dirname "$0")"
BD=/var/lib/firebird/3.0/data/brademex.fdb

if [ ! -x /usr/sbin/fbguard ]; then
  apt-get update -q
  DEBIAN_FRONTEND=noninteractive apt-get install -y -q firebird3.0-server
fi
if ! pgrep -x firebird >/dev/null; then
  mkdir -p /run/firebird3.0
  chown firebird:firebird /run/firebird3.0
  runuser -u firebird -- /usr/sbin/fbguard -daemon -forever
  for i in $(seq 30); do (echo >/dev/tcp/127.0.0.1/3050) 2>/dev/null && break; sleep 1; done
fi

# The user BRADEMEX, allowed to create its database; the SYSDBA password is the one Debian set.
. /etc/firebird/3.0/SYSDBA.password
rm -f /var/lib/firebird/3.0/data/brademex_alta.fdb
isql-fb -q -b <<EOF
CREATE DATABASE 'localhost:/var/lib/firebird/3.0/data/brademex_alta.fdb' USER '$ISC_USER' PASSWORD '$ISC_PASSWORD';
CREATE OR ALTER USER BRADEMEX PASSWORD 'brademex';
GRANT CREATE DATABASE TO USER BRADEMEX;
COMMIT;
DROP DATABASE;
EOF

if [ -f "$BD" ]; then
  echo "DROP DATABASE;" | isql-fb -q -b -user BRADEMEX -password brademex "localhost:$BD"
fi
{
  echo "CREATE DATABASE 'localhost:$BD' USER 'BRADEMEX' PASSWORD 'brademex' DEFAULT CHARACTER SET UTF8;"
  cat brademex.sql
} | isql-fb -q -b
echo "BradeMex database ready at localhost:$BD"
