#!/bin/sh
# Stand-in for the game executable, not the real game: it records what the launcher handed over
# (the lines of _args.txt, the ALDADOR_LAUNCH_TOKEN variable and the content of _launch.token) in
# _game_record.txt in its working folder, and exits.
{
    cat _args.txt
    printf '%s\n' "$ALDADOR_LAUNCH_TOKEN" "$(cat _launch.token)"
} > _game_record.txt
