#!/bin/sh
# Starts the C3BrowserApp server under Mono from the repository root (listens on :3003,
# Swagger UI at /swagger). First registers the .NET Framework release in Mono's registry,
# which Program.Main checks. Windows paths of the code (C:\...) become folders of that
# name in the working folder. MONO_IOMAP is not set: Mono 6.8 no longer maps paths for file
# and folder creation, and with it set Path.GetFullPath turns the backslashes of a rooted
# path into separators, so the report folder served at /Report would not be found.
# Build first: dotnet build C3BrowserApp/C3BrowserApp.csproj
set -e
cd "$(dirname "$0")/.."
csharp stubs/register-netfx-release.cs
EXE=C3BrowserApp/bin/Debug/net48/C3BrowserApp.exe
# Swagger reads the two XML doc files beside the exe.
for f in C3BrowserApp.xml AppFrmWrk.xml; do
    [ -f "$(dirname "$EXE")/$f" ] || echo "warning: $(dirname "$EXE")/$f is missing" >&2
done
exec mono "$EXE" "$@"
