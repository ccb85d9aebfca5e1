#!/usr/bin/env bash
# Builds everything and runs every test, with the brokers the tests talk to started on 127.0.0.1
# for the run and stopped after it: mosquitto on 1883, rabbitmq-server on 5671.
set -u
cd "$(dirname "$0")"

dotnet build KNXnetIPLittleHelper.sln || exit 1

conf=$(mktemp)
printf 'listener 1883 127.0.0.1\nallow_anonymous true\n' > "$conf"
mosquitto -c "$conf" & mosquitto_pid=$!

export RABBITMQ_NODE_PORT=5671 RABBITMQ_NODE_IP_ADDRESS=127.0.0.1
started_rabbit=0
if ! rabbitmqctl -q status >/dev/null 2>&1; then
    rabbitmq-server -detached && started_rabbit=1
    for i in $(seq 1 60); do rabbitmqctl -q status >/dev/null 2>&1 && break; sleep 1; done
fi

xvfb-run -a dotnet test KNXnetIPLittleHelper.sln --no-build
status=$?

kill "$mosquitto_pid"
[ "$started_rabbit" = 1 ] && rabbitmqctl -q stop
rm -f "$conf"
exit $status
