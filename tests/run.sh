#!/usr/bin/env bash
# The README's test command: installs the local servers the tests need when missing, starts them on
# 127.0.0.1 (FTP on port 21 and, for the client's own port, 2121; sshd for SFTP on port 2222; SMTP on
# port 2525, keeping the mail in a maildir), runs dotnet test, and stops what it started.
set -euo pipefail
cd "$(dirname "$0")/.."

if ! dpkg -s python3-pyftpdlib python3-aiosmtpd openssh-server >/dev/null 2>&1; then
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y python3-pyftpdlib python3-aiosmtpd openssh-server
fi

servers=$(mktemp -d)
export FTP_HOST=127.0.0.1 FTP_OTHER_PORT=2121 FTP_USER=ftpuser FTP_PASS=ftppass FTP_DIR="$servers/ftp" FTP_OTHER_DIR="$servers/ftp-other"
export SMTP_HOST=127.0.0.1 SMTP_PORT=2525 SMTP_MAILDIR="$servers/mail"
export SFTP_HOST=127.0.0.1 SFTP_PORT=2222 SFTP_USER=sftptest SFTP_PASS=sftppass
mkdir -p "$FTP_DIR" "$FTP_OTHER_DIR"

id "$SFTP_USER" >/dev/null 2>&1 || useradd -m "$SFTP_USER"
echo "$SFTP_USER:$SFTP_PASS" | chpasswd
export SFTP_DIR=$(getent passwd "$SFTP_USER" | cut -d: -f6)
ssh-keygen -A >/dev/null
mkdir -p /run/sshd
cat > "$servers/sshd_config" <<CONFIG
Port $SFTP_PORT
ListenAddress 127.0.0.1
PasswordAuthentication yes
KbdInteractiveAuthentication yes
UsePAM no
PidFile $servers/sshd.pid
Subsystem sftp internal-sftp
CONFIG

/usr/bin/python3 -m pyftpdlib -i 127.0.0.1 -p 21 -w -d "$FTP_DIR" -u "$FTP_USER" -P "$FTP_PASS" >"$servers/ftp.log" 2>&1 &
server_pids=$!
/usr/bin/python3 -m pyftpdlib -i 127.0.0.1 -p "$FTP_OTHER_PORT" -w -d "$FTP_OTHER_DIR" -u "$FTP_USER" -P "$FTP_PASS" >>"$servers/ftp.log" 2>&1 &
server_pids="$server_pids $!"
/usr/bin/python3 -m aiosmtpd -n -l "$SMTP_HOST:$SMTP_PORT" -c aiosmtpd.handlers.Mailbox "$SMTP_MAILDIR" >"$servers/smtp.log" 2>&1 &
server_pids="$server_pids $!"
/usr/sbin/sshd -f "$servers/sshd_config"
trap 'kill $server_pids 2>/dev/null || true; kill $(cat "$servers/sshd.pid" 2>/dev/null) 2>/dev/null || true; rm -rf "$servers"' EXIT
sleep 1

dotnet test tests/Library.Tests.csproj "$@"
