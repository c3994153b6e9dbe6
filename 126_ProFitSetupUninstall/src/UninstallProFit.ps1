# The uninstaller's script: UninstallMain writes the manifest (UninstallManifest.cs) to
# %TEMP%\UninstallProFitManifest.json, extracts this embedded script and runs it elevated. No file of the
# source held it; it does what the manifest lists, in the steps of the uninstaller's own fallback:
# each package with a cached MSI removed (REMOVE=ALL), the install folder deleted when empty, the
# registry values and keys deleted, the pinned taskbar shortcuts removed.
$manifest = Get-Content -Raw -LiteralPath (Join-Path $env:TEMP 'UninstallProFitManifest.json') | ConvertFrom-Json

foreach ($package in $manifest.msiPackages) {
    if ($package.cachedMsiPath -and (Test-Path -LiteralPath $package.cachedMsiPath)) {
        Start-Process msiexec.exe -ArgumentList '/i', "`"$($package.cachedMsiPath)`"", 'REMOVE=ALL', '/qn' -Wait
    }
}

$folder = $manifest.installDirectory
if ($folder -and (Test-Path -LiteralPath $folder) -and -not (Get-ChildItem -LiteralPath $folder -Force)) {
    Remove-Item -LiteralPath $folder
}

# The manifest names hives as HKEY_LOCAL_MACHINE (or LocalMachine) and views as RegistryView names.
function Open-BaseKey($entry) {
    $hive = [Enum]::Parse([Microsoft.Win32.RegistryHive], ($entry.hive -replace '^HKEY_|_', ''), $true)
    $view = [Enum]::Parse([Microsoft.Win32.RegistryView], $entry.view, $true)
    [Microsoft.Win32.RegistryKey]::OpenBaseKey($hive, $view)
}

foreach ($deletion in $manifest.registryValueDeletions) {
    $baseKey = Open-BaseKey $deletion
    $key = $baseKey.OpenSubKey($deletion.subKey, $true)
    if ($key) {
        foreach ($name in $deletion.valueNames) { $key.DeleteValue($name, $false) }
        $key.Dispose()
    }
    $baseKey.Dispose()
}

foreach ($deletion in $manifest.registryKeyDeletions) {
    $baseKey = Open-BaseKey $deletion
    if ($deletion.deleteTree) { $baseKey.DeleteSubKeyTree($deletion.subKey, $false) }
    else { $baseKey.DeleteSubKey($deletion.subKey, $false) }
    $baseKey.Dispose()
}

foreach ($shortcut in $manifest.pinnedShortcuts) {
    Remove-Item -LiteralPath $shortcut -Force -ErrorAction SilentlyContinue
}
