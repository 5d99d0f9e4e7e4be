#!/bin/sh
# Stand-in for the product's Bin\Service\nicInfo.bat and the Windows `ipconfig /all` that it runs:
# prints each network interface of this machine but loopback in ipconfig's layout, read anew each run.
label() {
    printf '   %s : %s\n' "$1" "$2"
}
mask() { # the dotted subnet mask of a prefix length
    n=$1 out=
    for _ in 1 2 3 4; do
        if [ "$n" -ge 8 ]; then octet=255 n=$((n - 8)); else octet=$((256 - (1 << (8 - n)))) n=0; fi
        out=$out${out:+.}$octet
    done
    echo "$out"
}
nameservers=$(awk '$1 == "nameserver" { print $2 }' /etc/resolv.conf 2>/dev/null)

echo "Windows IP Configuration"
for dev in /sys/class/net/*; do
    name=${dev##*/}
    [ "$(cat "$dev/type")" = 772 ] && continue # ARPHRD_LOOPBACK
    description=$name
    [ -e "$dev/device/driver" ] && description=$(basename "$(readlink "$dev/device/driver")")
    printf '\nEthernet adapter %s:\n\n' "$name"
    label "Description . . . . . . . . . . ." "$description"
    label "Physical Address. . . . . . . . ." "$(tr 'a-f:' 'A-F-' < "$dev/address")"
    ip -4 -o addr show dev "$name" | while read -r _ _ _ cidr _; do
        label "IPv4 Address. . . . . . . . . . ." "${cidr%/*}(Preferred)"
        label "Subnet Mask . . . . . . . . . . ." "$(mask "${cidr#*/}")"
    done
    label "Default Gateway . . . . . . . . ." "$(ip -4 route show default dev "$name" | awk '{ print $3; exit }')"
    label "DNS Servers . . . . . . . . . . ." "$(echo "$nameservers" | sed -n 1p)"
    second=$(echo "$nameservers" | sed -n 2p)
    [ -n "$second" ] && printf '                                       %s\n' "$second"
done
exit 0
