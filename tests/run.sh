#!/bin/bash
# Builds LaunchAfterParentCloses and runs each job of it under Mono, as a user starts it.
# Each test gives the log (<TMPDIR>/LaunchAfterParentCloses.log) a folder of its own.
cd "$(dirname "$0")/.." || exit 1
dotnet build src -nologo -v q || exit 1
EXE=$PWD/src/bin/Debug/net48/LaunchAfterParentCloses.exe
WORK=$(mktemp -d)
passed=0 failed=0

check() { # name, then the command that must succeed
    local name=$1; shift
    if "$@"; then passed=$((passed + 1)); echo "PASS $name"
    else failed=$((failed + 1)); echo "FAIL $name"; fi
}

poll() { # the command to retry, every 0.1 s for up to 5 s
    for _ in $(seq 50); do "$@" && return; sleep 0.1; done; return 1
}

gone() { ! kill -0 "$1" 2>/dev/null; }

launch() { # log folder, arguments
    local dir=$1; shift
    mkdir -p "$dir" && TMPDIR=$dir mono "$EXE" "$@"
}

no_argument_shows_message_box() {
    local ok=1
    Xvfb -displayfd 3 -nolisten tcp 3>"$WORK/display" 2>/dev/null & local xvfb=$!
    poll test -s "$WORK/display"
    export DISPLAY=:$(cat "$WORK/display")
    launch "$WORK/a" & local app=$!
    local win=$(timeout 30 xdotool search --sync --onlyvisible --name '^Params Passed$' | head -1)
    [ -n "$win" ] && xdotool windowfocus --sync "$win" key Return && poll gone $app && ok=0
    kill $app $xvfb 2>/dev/null; wait $app $xvfb 2>/dev/null
    return $ok
}

installer_is_started_silently() {
    local setup=$WORK/b/setup.sh
    mkdir -p "$WORK/b" && printf '#!/bin/sh\nprintf "%%s\\n" "$@" > "%s"\n' "$WORK/b/args" > "$setup"
    chmod +x "$setup" && launch "$WORK/b" "$setup" || return 1
    poll test -s "$WORK/b/args"
    # Under Mono the parent lookup itself fails: that error is the one line logged.
    [ "$(cat "$WORK/b/args")" = $'/s\n/vLAUNCH_AFTER=1' ] &&
        [ "$(wc -l < "$WORK/b/LaunchAfterParentCloses.log")" = 1 ]
}

missing_file_is_logged_and_runs_append() {
    local missing=$WORK/c/no-such-setup.sh
    launch "$WORK/c" "$missing" && launch "$WORK/c" "$missing" || return 1
    [ "$(grep -A1 -x '.* File not found :' "$WORK/c/LaunchAfterParentCloses.log" |
        grep -cxF "$missing")" = 2 ]
}

start_failure_is_logged() {
    local text=$WORK/d/notes.txt
    mkdir -p "$WORK/d" && echo text > "$text" && launch "$WORK/d" "$text" || return 1
    grep -qF "$text" "$WORK/d/LaunchAfterParentCloses.log" &&
        ! grep -q 'File not found' "$WORK/d/LaunchAfterParentCloses.log"
}

check "no argument: message box 'Params Passed', closed by Return" no_argument_shows_message_box
check "installer started with /s /vLAUNCH_AFTER=1" installer_is_started_silently
check "missing file logged, a second run appends" missing_file_is_logged_and_runs_append
check "start failure logged, exit 0" start_failure_is_logged
rm -rf "$WORK"
echo "$passed passed, $failed failed"
[ $failed = 0 ]
