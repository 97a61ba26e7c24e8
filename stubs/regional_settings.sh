#!/usr/bin/env bash
# Stand-in for Windows' regional settings: writes the user's locale name (LocaleName under
# HKEY_CURRENT_USER\Control Panel\International) into mono's file-backed registry, where
# OCVXmlRequest.GetLanguage reads it as it would on Windows. Usage: regional_settings.sh [NAME]
# (default en-US). Other values of that key are kept.
set -euo pipefail
name="${1:-en-US}"
key="$HOME/.mono/registry/CurrentUser/control panel/international"
mkdir -p "$key"
values="$key/values.xml"
others=""
if [ -f "$values" ]; then
  # Keep every other value (mono writes each as <value name="..."\ntype="...">...</value>).
  others=$(tr '\n' '\r' < "$values" | sed -e 's#<value name="LocaleName"[^<]*</value>##' \
    -e 's#^.*<values>##' -e 's#</values>.*$##' | tr '\r' '\n' | sed '/^[[:space:]]*$/d')
fi
{
  echo "<values>"
  [ -n "$others" ] && echo "$others"
  printf '<value name="LocaleName"\ntype="string">%s</value>\n' "$name"
  echo "</values>"
} > "$values"
