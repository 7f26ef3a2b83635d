#!/usr/bin/env bash
# End-to-end tests: runs bin/Release/net48/marker.exe under Mono on Xvfb as a user would, clicking
# with xdotool and reading the screen and points<n>.txt. Needs `dotnet build -c Release` first.
exe=$(cd "$(dirname "$0")/.." && pwd)/bin/Release/net48/marker.exe
pass=0 fail=0 T="Нарисовать область" G='srgb(127,127,127)' R='srgb(255,0,0)'
export DISPLAY=:77
Xvfb $DISPLAY -screen 0 1024x768x24 >/dev/null 2>&1 & xpid=$!
sleep 1; openbox >/dev/null 2>&1 & wpid=$!
base=$(mktemp -d)
trap 'kill $xpid $wpid 2>/dev/null; rm -rf "$base"' EXIT
check() { if [ "$2" = "$3" ]; then pass=$((pass+1)); else fail=$((fail+1)); echo "FAIL: $1: got '$2', want '$3'"; fi; }
# start N [IMAGE COLOUR]...: makes the images in a new folder and runs experiment N there.
start() {
  cd "$(mktemp -d -p "$base")"; n=$1; shift
  while [ $# -gt 0 ]; do convert -size 300x200 "xc:$2" "BMP3:$1"; shift 2; done
  (echo $n | timeout 120 mono "$exe" >out.txt 2>&1) & P=$!
  W=; for i in $(seq 60); do W=$(wmctrl -l 2>/dev/null | awk -v t="$T" '$0 ~ t {print $1}'); [ -n "$W" ] && break; sleep 0.5; done
  eval "$(xwininfo -id "$W" | awk '/Absolute upper-left X/{print "AX="$4} /Absolute upper-left Y/{print "AY="$4}')"
  shown
}
# shown: waits until the image's last pixel is painted.
shown() { for i in $(seq 40); do [ "$(pix 299 199)" = $G ] && break; sleep 0.5; done; }
pix() { import -window root shot.png; convert shot.png -format "%[pixel:p{$((AX+$1)),$((AY+$2))}]" info:; }
# click X Y [BUTTON]: waits afterwards, as two clicks on one spot within half a second are a double click.
click() { xdotool mousemove --window "$W" $1 $2 click ${3:-1}; sleep 0.7; }
finish() { wmctrl -c "$T"; wait $P; F=$(cat points$1.txt); }

echo "jobs: start, place, remove, save"
start 1 image1.bmp '#00ff00'
check "window shows image1 in grayscale" "$(pix 150 100)" $G
click 100 100
check "placed marker's outline" "$(pix 95 95) $(pix 106 106)" "$R $R"
xdotool windowminimize --sync "$W"; sleep 0.5; wmctrl -i -a "$W"; sleep 0.5; shown; sleep 0.5
check "outline redrawn when the window is restored" "$(pix 95 95) $(pix 106 106)" "$R $R"
click 200 150; click 102 101
check "removed marker's outline repainted" "$(pix 95 95) $(pix 106 106)" "$G $G"
finish 1; check "points1.txt after two placed and one removed" "$F" $'0001\n0200 0150'

echo "rules: experiment 6-10, slot order"
start 7 image2.bmp '#00ff00' image7.bmp white
check "experiment 7 shows image2.bmp" "$(pix 150 100)" $G
finish 7; check "experiment 7 saves points7.txt" "$F" 0000
start 3 image3.bmp '#00ff00'
click 50 50; click 100 50; click 52 50; click 150 50
finish 3; check "freed slot taken by the next marker" "$F" $'0002\n0150 0050\n0100 0050'

echo "rules: clicks that add nothing"
start 4 image4.bmp '#00ff00'
for p in "3 100" "100 3" "150 100 3" "296 100" "296 100" "150 197" "150 197" "500 400" "500 400"; do click $p; done
check "program keeps running after clicks at the edges" "$(kill -0 $P 2>/dev/null && echo running)" running
click 293 188
finish 4; check "only the marker clear of every edge is saved" "$F" $'0001\n0293 0188'
start 5 image5.bmp '#00ff00'
for y in 10 22 34 46 58; do for x in $(seq 10 12 240); do xdotool mousemove --window "$W" $x $y click 1; done; done
sleep 0.7; click 150 150
finish 5; check "a 101st marker adds nothing" "$(sed -n '1p;$p' <<<"$F")" $'0100\n0238 0058'

echo "$pass passed, $fail failed"
[ $fail -eq 0 ]
