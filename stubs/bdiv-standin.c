/* Stand-in for the digital burette (BrandBDivDevice) on its serial line. It creates a pseudo
 * terminal, links its slave under the name given on the command line (COM3 in the working
 * folder is what Connect("COM3") opens under Mono) and answers the frames of the library:
 * gets with ACK, the reply frame and RDY; sets with ACK and RDY, or NAK for a wrong BCC or an
 * unknown code. A set changes the state that the gets report. Each time a slave opens the pty
 * (a pty has no DTR) it sends RDY. Lines on standard input stand for a person at the device:
 *   v <ml>          sets the dispensed volume
 *   z               a zero double-click (event 51 with the volume)
 *   b               busy (event 50)
 *   m <id> <value>  a menu change (event 52)
 * It prints what it receives and sends.
 * Usage: bdiv-standin <link name> <serial number> */
#define _GNU_SOURCE
#include <fcntl.h>
#include <poll.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/inotify.h>
#include <termios.h>
#include <unistd.h>

#define STX 0x02
#define ETX 0x03
#define ENQ 0x05
#define ACK 0x06
#define NAK 0x15
#define RDY 0x87
#define EVT 0x92
#define RST 0x99

static int pty;
static unsigned char mem[0x10000];      /* memory; the ROM lies from 0x8000 to 0xBFFF */
static unsigned hyst, sys = 0x01, service, factory, user, apo, lifespan;
static unsigned glp_year = 26, glp_month = 12;
static unsigned long volume;            /* thousandths of a ml */
static unsigned tadr, tlen;

static void dump(const char *dir, const unsigned char *b, int n)
{
    printf("%s", dir);
    for (int i = 0; i < n; i++)
        printf(" %02X", b[i]);
    printf("\n");
}

static void send_bytes(const unsigned char *b, int n)
{
    dump("->", b, n);
    if (write(pty, b, n) != n)
        perror("write");
}

static void send_byte(unsigned char b)
{
    send_bytes(&b, 1);
}

/* STX, three code digits, '=', the data as uppercase hex pairs, ETX, BCC */
static void send_frame(unsigned code, const unsigned char *data, int n)
{
    unsigned char f[2 * 0x10000 + 8];
    int len = 0;
    unsigned char bcc = ETX;

    f[len++] = STX;
    len += sprintf((char *)f + len, "%03u=", code);
    for (int i = 0; i < n; i++)
        len += sprintf((char *)f + len, "%02X", data[i]);
    for (int i = 1; i < len; i++)
        bcc ^= f[i];
    f[len++] = ETX;
    f[len++] = bcc;
    send_bytes(f, len);
}

static int put16(unsigned char *d, unsigned v)
{
    d[0] = (v >> 8) & 0xFF;
    d[1] = v & 0xFF;
    return 2;
}

static int put32(unsigned char *d, unsigned long v)
{
    put16(d, (v >> 16) & 0xFFFF);
    return put16(d + 2, v & 0xFFFF) + 2;
}

/* name (9 characters), a byte, the volume, a signed word and a date word ("Off" when zero) */
static int dblclick_record(unsigned char *d)
{
    memset(d, 0, 19);
    for (int i = 0; i < 9 && mem[0x8004 + i] != 0 && mem[0x8004 + i] != 0xFF; i++)
        d[i] = mem[0x8004 + i];
    put32(d + 11, volume);
    return 19;
}

static void answer_get(unsigned code)
{
    unsigned char d[0x10000];
    int n = 0;

    switch (code) {
    case 1:  d[0] = 1; d[1] = 5; d[2] = 2; d[3] = 3; n = 4; break;
    case 7:
    case 8:  n = put32(d, volume); break;
    case 9:  n = put32(d, 0); break;
    case 10: n = put16(d, 0); break;
    case 11: n = tlen; memcpy(d, mem + tadr, n); break;
    case 12: n = 36; memcpy(d, mem + 0x8000, n); break;
    case 13:
        n += put16(d + n, hyst);
        n += put16(d + n, sys);
        n += put16(d + n, service);
        n += put16(d + n, factory);
        n += put16(d + n, user);
        n += put16(d + n, apo);
        d[n++] = glp_year;
        d[n++] = glp_month;
        n += put16(d + n, lifespan);
        break;
    case 15: n = put16(d, tadr); n += put16(d + n, tlen); break;
    case 17: n = dblclick_record(d); break;
    default: send_byte(NAK); return;
    }
    send_byte(ACK);
    send_frame(code, d, n);
    send_byte(RDY);
    if (code == 7)
        volume = 0;
}

static int hexval(char c)
{
    return c <= '9' ? c - '0' : c - 'A' + 10;
}

/* f holds EOT, STX, code digits, arguments, ETX, BCC */
static void answer_set(const unsigned char *f, int len)
{
    unsigned char bcc = ETX;
    char args[4096];
    unsigned code = (f[2] - '0') * 100 + (f[3] - '0') * 10 + (f[4] - '0');
    long v;

    for (int i = 2; i < len - 2; i++)
        bcc ^= f[i];
    if (bcc != f[len - 1] || code < 101 || code > 121) {
        send_byte(NAK);
        return;
    }
    snprintf(args, sizeof args, "%.*s", len - 7, (const char *)f + 5);
    v = atol(args + (args[0] == '='));
    switch (code) {
    case 104: volume = 0; break;
    case 105:
    case 106:
        for (int i = 0; args[1 + 2 * i] && args[2 + 2 * i]; i++)
            mem[(tadr + i) & 0xFFFF] = hexval(args[1 + 2 * i]) * 16 + hexval(args[2 + 2 * i]);
        break;
    case 107: apo = v; break;
    case 109: sys = (sys & ~0x47) | v; break;
    case 113: memset(mem + (v & 0xC000), 0xFF, 0x4000); break;
    case 114: service = (v - 25000) & 0xFFFF; break;
    case 115: user = (v - 25000) & 0xFFFF; break;
    case 117: sys = v ? sys | 0x10 : sys & ~0x10; break;
    case 119: sscanf(args, "=%u,%u", &tadr, &tlen); tadr &= 0xFFFF; tlen &= 0xFFFF; break;
    case 121: hyst = v; break;
    }
    send_byte(ACK);
    send_byte(RDY);
}

static void event(unsigned code, const unsigned char *d, int n)
{
    send_byte(EVT);
    send_frame(code, d, n);
    send_byte(RDY);
}

static void person(const char *line)
{
    unsigned char d[19];
    unsigned id, value;

    if (line[0] == 'v') {
        volume = (unsigned long)(atof(line + 1) * 1000 + 0.5);
        printf("volume %lu.%03lu ml\n", volume / 1000, volume % 1000);
    } else if (line[0] == 'z') {
        event(51, d, dblclick_record(d));
    } else if (line[0] == 'b') {
        event(50, d, 0);
    } else if (line[0] == 'm' && sscanf(line + 1, "%u %u", &id, &value) == 2) {
        d[0] = id;
        put16(d + 1, value);
        event(52, d, 3);
    } else {
        printf("v <ml> | z | b | m <id> <value>\n");
    }
}

/* frames start with RST; the byte after ETX is the BCC, whatever its value */
static void receive(unsigned char b)
{
    static unsigned char f[4096];
    static int len = -1;

    if (len >= 2 && f[1] == STX && f[len - 1] == ETX) {
        f[len++] = b;
        dump("<-", f, len);
        answer_set(f, len);
        len = -1;
        return;
    }
    if (b == RST) {
        len = 0;
        return;
    }
    if (len < 0 || len >= (int)sizeof f - 1)
        return;
    f[len++] = b;
    if (len == 5 && f[1] != STX && b == ENQ) {
        dump("<-", f, len);
        answer_get((f[1] - '0') * 100 + (f[2] - '0') * 10 + (f[3] - '0'));
        len = -1;
    }
}

int main(int argc, char **argv)
{
    struct termios raw;
    char line[256];
    int opened = 0, watch;

    if (argc < 3) {
        fprintf(stderr, "usage: %s <link name> <serial number>\n", argv[0]);
        return 2;
    }
    setvbuf(stdout, NULL, _IOLBF, 0);
    setvbuf(stdin, NULL, _IONBF, 0);
    memset(mem + 0x8000, 0xFF, 0x4000);
    memcpy(mem + 0x8004, argv[2], strnlen(argv[2], 9) + 1);

    pty = posix_openpt(O_RDWR | O_NOCTTY);
    if (pty < 0 || grantpt(pty) || unlockpt(pty)) {
        perror("posix_openpt");
        return 1;
    }
    tcgetattr(pty, &raw);
    cfmakeraw(&raw);
    tcsetattr(pty, TCSANOW, &raw);
    /* a pty has no DTR: each open of the slave stands for DTR raised */
    watch = inotify_init();
    inotify_add_watch(watch, ptsname(pty), IN_OPEN | IN_CLOSE);
    unlink(argv[1]);
    if (symlink(ptsname(pty), argv[1])) {
        perror("symlink");
        return 1;
    }
    printf("%s -> %s, serial number %s\n", argv[1], ptsname(pty), argv[2]);

    for (;;) {
        /* while no slave is open the master reports POLLHUP at once, so it is left out then */
        struct pollfd p[3] = { { 0, POLLIN, 0 }, { watch, POLLIN, 0 }, { pty, POLLIN, 0 } };
        unsigned char buf[4096];
        int n;

        poll(p, opened > 0 ? 3 : 2, -1);
        if (p[0].revents) {
            if (!fgets(line, sizeof line, stdin))
                break;
            person(line);
        }
        if (p[1].revents) {
            n = read(watch, buf, sizeof buf);
            for (int i = 0; i < n; i += sizeof(struct inotify_event) + ((struct inotify_event *)(buf + i))->len) {
                if (((struct inotify_event *)(buf + i))->mask & IN_OPEN) {
                    opened++;
                    printf("port opened\n");
                    send_byte(RDY);
                } else {
                    opened--;
                    printf("port closed\n");
                }
            }
        }
        if (opened > 0 && (p[2].revents & POLLIN)) {
            n = read(pty, buf, sizeof buf);
            for (int i = 0; i < n; i++)
                receive(buf[i]);
        }
    }
    unlink(argv[1]);
    return 0;
}
