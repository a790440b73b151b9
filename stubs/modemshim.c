/* Stand-in for the modem lines of a serial port on a pseudo terminal: a pty has no DTR, RTS,
 * CTS or DSR, and its TIOCMGET/TIOCMSET ioctls answer ENOTTY, so Mono's SerialPort cannot open
 * it or raise DTR. Preloaded with LD_PRELOAD, this library answers those two ioctls for a pty,
 * holding the line bits per file descriptor; every other ioctl goes to the C library. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>
#include <sys/stat.h>
#include <sys/sysmacros.h>

static int lines[4096];

static int is_pty(int fd)
{
    struct stat st;
    /* Unix98 pty slaves have the major numbers 136 to 143 */
    return fstat(fd, &st) == 0 && S_ISCHR(st.st_mode) && major(st.st_rdev) >= 136 && major(st.st_rdev) <= 143;
}

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, void *);
    va_list ap;
    void *arg;
    int rc;

    va_start(ap, request);
    arg = va_arg(ap, void *);
    va_end(ap);
    if (!real_ioctl)
        real_ioctl = (int (*)(int, unsigned long, void *))dlsym(RTLD_NEXT, "ioctl");
    rc = real_ioctl(fd, request, arg);
    if (rc < 0 && errno == ENOTTY && fd >= 0 && fd < 4096 && is_pty(fd)) {
        if (request == TIOCMGET) {
            *(int *)arg = lines[fd];
            return 0;
        }
        if (request == TIOCMSET) {
            lines[fd] = *(int *)arg;
            return 0;
        }
    }
    return rc;
}
