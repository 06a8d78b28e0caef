#!/usr/bin/env bash
# Stand-in for the Remote Desktop server and for its redirection of the client's drives, so that
# both programs run here under Mono unchanged. Under Mono the Windows paths of the code are plain
# names resolved in the working folder, backslashes and all.
# Usage: stubs/rdserver.sh <folder> <client user name>
# Lays out <folder>/wsession (the server's C:\wsession, with both programs) and <folder>/client
# (the client's own folders, reached from wsession through the \\tsclient names).
set -e
root=$(cd "$(dirname "$0")/.." && pwd)
mkdir -p "$1/client/WebFile" "$1/client/Desktop" "$1/client/Documents" "$1/wsession"
cd "$1/wsession"
cp -r "$root"/SendToClient/bin/Debug/net48/. "$root"/SendToClientManager/bin/Debug/net48/. .
chmod +x SendToClient.exe SendToClientManager.exe
# SendToClient hands the manager the working directory C:\wsession, which Mono makes C:/wsession.
ln -sfn .. 'C:'
# The session's logon writes the client's user name; the session id is 0 under Mono.
mkdir -p 'C:\wsession\sendtoclient/0'
echo "$2" > 'C:\wsession\sendtoclient/0/clientsideUsername.txt'
# The names SendToClientManager.GetLocalPath gives Mono's folder paths for this client.
local_path() {
    IFS=/ read -ra parts <<< "$1"
    parts[${#parts[@]}-2]=$2
    (IFS='\'; echo "\\\\tsclient\\${parts[*]//:/}")
}
ln -sfn ../client/WebFile '\\tsclient\WebFile'
ln -sfn ../client/Desktop "$(local_path "$HOME/Desktop" "$2")"
ln -sfn ../client/Documents "$(local_path "$HOME" "$2")"
