#!/bin/sh
# Local stand-in for the setup archive, which on Windows is a self-extracting archive. Called by
# the installer steps as  LocalArchive.sh -d"<folder>" -s  it unpacks the setup files into <folder>:
# the product MSI and the .NET and VC runtime setups (here scripts that only say they ran).
for arg; do case "$arg" in -d*) dir=$(printf '%s' "${arg#-d}" | tr '\\' '/');; esac; done
[ -n "$dir" ] && mkdir -p "$dir" || exit 1
printf 'product MSI placeholder\n' > "$dir/Setup_Tormera.msi"
for setup in dotNet_setup.exe vcredist.exe; do
    printf '#!/bin/sh\necho "%s $*"\n' "$setup" > "$dir/$setup"
    chmod +x "$dir/$setup"
done
