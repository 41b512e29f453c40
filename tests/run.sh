#!/usr/bin/env bash
# Compila NordeRen, el sustituto del banco y las pruebas, y corre las pruebas con xunit bajo mono.
set -euo pipefail
cd "$(dirname "$0")/.."
dotnet build tests/NordeRen.Tests/NordeRen.Tests.csproj -c Release -nologo -v q
salida=tests/NordeRen.Tests/bin/Release/net48
runner=$(ls "${NUGET_PACKAGES:-$HOME/.nuget/packages}"/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe)
cd "$salida"
set +e
MONO_IOMAP=all mono "$runner" NordeRen.Tests.dll -noshadow -parallel none | tee resultado.txt
codigo=${PIPESTATUS[0]}
set -e
resumen=$(grep -oE 'Total: [0-9]+, Errors: [0-9]+, Failed: [0-9]+, Skipped: [0-9]+' resultado.txt | tail -1)
read -r total errores fallidas omitidas <<<"$(echo "$resumen" | grep -oE '[0-9]+' | tr '\n' ' ')"
echo "tests: $((total - errores - fallidas - omitidas)) passed, $((errores + fallidas)) failed, $omitidas skipped"
exit "$codigo"
