#!/bin/bash
# starts ShadowStart as a user would, one test a job; run under xvfb-run
cd "$(dirname "$0")/.." && dotnet build src/ShadowStart -nologo -v q || exit 1
SS=$PWD/src/ShadowStart/bin/Debug/net48/ShadowStart.exe
T=$(mktemp -d) && cd $T || exit 1
# sample application: writes where its own Lib.dll was loaded from
echo 'public class Lib { public static string Where() { return typeof(Lib).Assembly.Location; } }' > Lib.cs
echo 'class App { static void Main() { System.IO.File.WriteAllText("out", Lib.Where()); } }' > App.cs
mcs -t:library Lib.cs && mcs -r:Lib.dll App.cs || exit 1
pass=0; fail=0
check() { if [ $? = 0 ]; then pass=$((pass+1)); echo "ok: $1"; else fail=$((fail+1)); echo "FAILED: $1"; fi; }
# waits for the sample application's output
ran() { for i in $(seq 75); do [ -s out ] && return; sleep 0.2; done; return 1; }
# starts ShadowStart with the given arguments, waits for a window named $1; e=0 when the error box shows
box() { name=$1; shift; mono $SS "$@" & p=$!; timeout 20 xdotool search --sync --onlyvisible --name "$name" >/dev/null; r=$?
	xdotool search --onlyvisible --name "Shadow Start" >/dev/null; e=$?; kill $p; wait $p; return $r; }

box OK && [ $e = 1 ]; check "usage box"
box OK $T/Nope.exe && [ $e = 1 ] && ! pgrep -f ShadowStartTemp; check "not-found message"
box "Shadow Start" -nodelay -waitexit; check "error box"
rm -f out; timeout 20 mono $SS -nocopy -nodelay -noshadow $T/App.exe && ran && [ "$(cat out)" = $T/Lib.dll ]; check "-noshadow start"
rm -f out; sleep 3 & s=$!
timeout 20 mono $SS -nocopy -nodelay -waitexit $s $T/App.exe && ! kill -0 $s 2>/dev/null && ran; check "-waitexit"
rm -f out; timeout 20 mono $SS $T/App.exe && ran && [ "$(cat out)" != $T/Lib.dll ]; check "shadow-copy start"
rm -rf $T
echo "$pass passed, $fail failed"
[ $fail = 0 ]
