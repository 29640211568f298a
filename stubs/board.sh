#!/usr/bin/env bash
# Stand-in for the sensor board (a device, not rebuilt here). It reads one command line at a time
# and answers each on its own CRLF line: a command of three or more characters gets "[abc] OK"
# after its first three, a shorter line gets "!" and the line. "slo 00" ends the session.
# Each line it reads is also written to stderr, so a caller can see what the board was sent.
# Served with socat, e.g. over TCP:  socat TCP-LISTEN:5000,bind=127.0.0.1,reuseaddr,fork EXEC:stubs/board.sh
# or on a pty for the serial link:   socat PTY,link=/tmp/msb,raw,echo=0 EXEC:stubs/board.sh
while IFS= read -r line; do
	line=${line%$'\r'}
	printf '%s\n' "$line" >&2
	[ "$line" = "slo 00" ] && exit 0
	if [ ${#line} -lt 3 ]; then
		printf '!%s\r\n' "$line"
	else
		printf '[%s] OK\r\n' "${line:0:3}"
	fi
done
