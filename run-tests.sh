#!/usr/bin/env bash
# Builds everything and runs every test, with what the tests talk to started on 127.0.0.1 for the
# run and stopped after it: mosquitto on 1883, rabbitmq-server on 5671 and the cloud stand-in
# stubs/CloudStub on 8080.
set -u
cd "$(dirname "$0")"

dotnet build KNXnetIPLittleHelper.sln || exit 1

conf=$(mktemp)
printf 'listener 1883 127.0.0.1\nallow_anonymous true\n' > "$conf"
mosquitto -c "$conf" & mosquitto_pid=$!
wait_port() { for i in $(seq 1 60); do (echo > "/dev/tcp/127.0.0.1/$1") 2>/dev/null && return; sleep 0.5; done; }
wait_port 1883
mono stubs/CloudStub/bin/Debug/net48/CloudStub.exe http://127.0.0.1:8080/ > /dev/null & stub_pid=$!
wait_port 8080

export RABBITMQ_NODE_PORT=5671 RABBITMQ_NODE_IP_ADDRESS=127.0.0.1
started_rabbit=0
if ! rabbitmqctl -q status >/dev/null 2>&1; then
    rabbitmq-server -detached && started_rabbit=1
    for i in $(seq 1 60); do rabbitmqctl -q status >/dev/null 2>&1 && break; sleep 1; done
fi

xvfb-run -a dotnet test KNXnetIPLittleHelper.sln --no-build
status=$?

kill "$stub_pid" "$mosquitto_pid"
[ "$started_rabbit" = 1 ] && rabbitmqctl -q stop
rm -f "$conf"
exit $status
