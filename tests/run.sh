#!/bin/bash
# Builds the service, serves it with ./start.sh on a spare port and calls each web method through HTTP
# on a scratch folder under src/. Prints "N passed, N failed" last; exits non-zero when any failed.
cd "$(dirname "$0")/.." || exit 1
dotnet build src > /dev/null || { echo "0 passed, 1 failed"; exit 1; }
port=$((20000 + RANDOM % 10000))
PORT=$port ./start.sh > /dev/null 2>&1 &
server=$!
dir=test-$$
scratch=$PWD/src/$dir
mkdir -p "$scratch/list/s1" "$scratch/list/s2"
touch "$scratch/list/a" "$scratch/list/s1/b" "$scratch/list/s2/c"
printf abc > "$scratch/in.bin"
trap 'kill $server; wait; rm -rf "$scratch"' EXIT
url=http://127.0.0.1:$port/UploadService.asmx
for i in $(seq 60); do curl -sf -o /dev/null "$url" && break; sleep 1; done

passed=0 failed=0
check() {
    if [ "$2" = "$3" ]; then passed=$((passed + 1)); else failed=$((failed + 1)); echo "FAIL $1: got '$2', want '$3'"; fi
}
call() { curl -s -o /dev/null -w '%{http_code}' "$url/$1" "${@:2}"; }
gone() { [ -e "$1" ] || printf gone; }

check imgupload "$(call imgupload -F "filename=$dir/up.bin" -F "file=@$scratch/in.bin"; cat "$scratch/up.bin")" 200abc
check "imgupload of a server page refused" "$(call imgupload -F "filename=$dir/up.aspx" -F "file=@$scratch/in.bin"; gone "$scratch/up.aspx")" 500gone
check imgwrite "$(call imgwrite -d "fname=$dir/img.bin&datauri=aGVsbG8="; cat "$scratch/img.bin")" 200hello
check "txtwrite, then txtwrite appends" "$(for i in 1 2; do call txtwrite -d "fname=$dir/a.txt&cname=UTF-8&datatxt=hi"; done; cat "$scratch/a.txt")" 200200hihi
check "txtwrite UNICODE without BOM" "$(call txtwrite -d "fname=$dir/u.txt&cname=UNICODE&datatxt=hi"; od -An -tx1 "$scratch/u.txt" | tr -d ' \n')" 20068006900
check download "$(call download -d "fname=$dir/dl.txt&uri=http://127.0.0.1:$port/$dir/a.txt"; cat "$scratch/dl.txt")" 200hihi
check "download of a file uri refused" "$(call download -d "fname=$dir/f.txt&uri=file://$scratch/in.bin"; gone "$scratch/f.txt")" 500gone
check filecopy "$(call filecopy -d "fname=$dir/copy.txt&src=~/$dir/a.txt"; cat "$scratch/copy.txt")" 200hihi
check filemove "$(call filemove -d "fname=$dir/moved.txt&src=$dir/copy.txt"; gone "$scratch/copy.txt"; cat "$scratch/moved.txt")" 200gonehihi
check filedelete "$(call filedelete -d "fname=$dir/moved.txt"; gone "$scratch/moved.txt")" 200gone
check "getfilenames, recursively" "$(curl -s -d "src=$dir/list" "$url/getfilenames" | sed -n 's/.*<string[^>]*>\(.*\)<\/string>.*/\1/p' | tr , '\n' | sort | tr '\n' ' ')" \
    "$scratch/list/a $scratch/list/s1/b $scratch/list/s2/c "
check "JSON call through ScriptService" "$(curl -s -H 'Content-Type: application/json' -d "{\"src\":\"$dir/list/s1\"}" "$url/getfilenames")" \
    "{\"d\":\"$scratch/list/s1/b\"}"
check "path outside src/ refused" "$(call txtwrite -d "fname=../$dir-x.txt&cname=UTF-8&datatxt=x"; gone "$PWD/$dir-x.txt")" 500gone
check "bad base64 refused" "$(call imgwrite -d "fname=$dir/bad.bin&datauri=*bad*"; gone "$scratch/bad.bin")" 500gone

echo "$passed passed, $failed failed"
[ "$failed" = 0 ]
