#!/bin/bash
# Test data: stands in for ffmpeg. The first argument picks the behaviour; only shell builtins
# run after the start, so a kill leaves no child holding the output pipes.
case "$1" in
  lines)    for ((i = 1; i <= $2; i++)); do echo "out $i"; echo "err $i" >&2; done ;;
  stderr)   for ((i = 1; i <= $2; i++)); do echo "err $i" >&2; done ;;
  exit)     echo "failing with $2" >&2; exit "$2" ;;
  wait-q)   while read -r line; do [ "$line" = q ] && { echo "got q" >&2; exit 0; }; done ;;
  ignore-q) while :; do read -r -t 1 line; done ;;
  sleep)    exec sleep "$2" ;;
esac
