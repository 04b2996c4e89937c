#!/usr/bin/env bash
# Installs what is missing, builds, and runs the tests against a throwaway PostgreSQL cluster.
set -euo pipefail
source "$(dirname "$0")/common.sh"

TEST_PORT=5434
install_packages
cluster=$(mktemp -d /tmp/selfservice-test-XXXXXX)
chmod 755 "$cluster"
trap 'stop_cluster "$cluster/data"; rm -rf "$cluster"' EXIT
start_cluster "$cluster/data" $TEST_PORT
create_database $TEST_PORT selfservice_test
dotnet test "$REPOSITORY/tests" "$@"
