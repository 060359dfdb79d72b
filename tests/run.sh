#!/usr/bin/env bash
# Builds, then runs the tests in a network namespace of their own: loopback up and a veth pair whose
# ends eth0 (made first) and eth1 have fixed addresses, so that the scan's broadcasts never leave this machine. Needs root.
set -euo pipefail
cd "$(dirname "$0")/.."
dotnet build tests/CEMonitorAppSensorScanner.Tests
status=0
unshare -n bash -euo pipefail -c '
  ip link set lo up
  ip link add eth1 type veth peer name eth0
  ip addr add 192.0.2.10/24 dev eth0
  ip addr add 198.51.100.10/24 dev eth1
  ip link set eth0 up
  ip link set eth1 up
  dotnet test --no-build tests/CEMonitorAppSensorScanner.Tests' | tee /tmp/sensor-scanner-tests.log || status=$?
# The summary as one plain line: N passed, N failed.
sed -nE 's/.*Failed: *([0-9]+), Passed: *([0-9]+).*/tests: \2 passed, \1 failed/p' /tmp/sensor-scanner-tests.log
exit $status
