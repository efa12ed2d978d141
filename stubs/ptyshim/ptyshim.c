/*
 * Stand-in for the modem-control lines (DTR, RTS, CTS, DSR, DCD, RI) of a serial port driver, and
 * for the failing read of a serial device that has been removed.
 *
 * The serial device of this project is played by a pseudo-terminal pair. A pseudo-terminal has
 * no modem lines, so the kernel refuses TIOCMGET/TIOCMSET/TIOCMBIS/TIOCMBIC on it ("Inappropriate
 * ioctl for device"), and Mono's SerialPort.Open, which sets DTR and RTS through them, fails.
 * Loaded with LD_PRELOAD, this library wraps ioctl: when the kernel refuses one of these requests
 * on a pseudo-terminal, the call is answered from a line state kept per descriptor, so lines set
 * with TIOCMSET/TIOCMBIS/TIOCMBIC read back with TIOCMGET. It also wraps read: a pseudo-terminal
 * whose other side has gone (hung up) reads 0 bytes at once, where the read of a removed device
 * fails, so that read fails with EIO instead. Every other call is passed on unchanged.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <poll.h>
#include <stdarg.h>
#include <sys/ioctl.h>
#include <sys/stat.h>
#include <sys/sysmacros.h>
#include <unistd.h>

#define MAX_FDS 65536

static int modem_lines[MAX_FDS];

/* Unix98 pseudo-terminal slaves have the majors 136-143; masters are opened through /dev/ptmx (5,2). */
static int is_pseudo_terminal(int fd)
{
    struct stat st;
    if (fstat(fd, &st) != 0 || !S_ISCHR(st.st_mode))
        return 0;
    unsigned int maj = major(st.st_rdev);
    return (maj >= 136 && maj <= 143) || (maj == 5 && minor(st.st_rdev) == 2);
}

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, ...);
    va_list ap;
    va_start(ap, request);
    void *arg = va_arg(ap, void *);
    va_end(ap);

    if (!real_ioctl)
        real_ioctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");

    int result = real_ioctl(fd, request, arg);
    if (result != -1 || (errno != ENOTTY && errno != EINVAL) || fd < 0 || fd >= MAX_FDS)
        return result;

    int saved_errno = errno;
    if (!is_pseudo_terminal(fd)) {
        errno = saved_errno;
        return result;
    }
    switch (request) {
    case TIOCMGET: *(int *)arg = modem_lines[fd]; return 0;
    case TIOCMSET: modem_lines[fd] = *(int *)arg; return 0;
    case TIOCMBIS: modem_lines[fd] |= *(int *)arg; return 0;
    case TIOCMBIC: modem_lines[fd] &= ~*(int *)arg; return 0;
    }
    errno = saved_errno;
    return result;
}

ssize_t read(int fd, void *buf, size_t count)
{
    static ssize_t (*real_read)(int, void *, size_t);
    if (!real_read)
        real_read = (ssize_t (*)(int, void *, size_t))dlsym(RTLD_NEXT, "read");

    ssize_t result = real_read(fd, buf, count);
    struct pollfd hung_up = { fd, POLLIN, 0 };
    if (result == 0 && count > 0 && is_pseudo_terminal(fd)
        && poll(&hung_up, 1, 0) == 1 && (hung_up.revents & POLLHUP)) {
        errno = EIO;
        return -1;
    }
    return result;
}
