/* Stand-in help for the board's stand-in, not part of XCMangler: an LD_PRELOAD library for Mono's
 * SerialPort on a pseudo-terminal. Mono sets and reads the modem lines (DTR, RTS) with ioctls
 * that a pty refuses; where such a call fails on a terminal, it succeeds here with no line set.
 * A pty has no parity bit either: where setting the attributes fails for it, they are set
 * without it, so that a port can be opened again. Every other call is passed on unchanged.
 *
 *     gcc -shared -fPIC -o serialshim.so serialshim.c -ldl
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <stdarg.h>
#include <errno.h>
#include <sys/ioctl.h>
#include <termios.h>
#include <unistd.h>

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, ...);
    va_list args;
    void *arg;
    int rc;

    va_start(args, request);
    arg = va_arg(args, void *);
    va_end(args);
    if (!real_ioctl)
        real_ioctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
    rc = real_ioctl(fd, request, arg);
    if (rc == -1 && isatty(fd))
    {
        if (request == TIOCMGET)
        {
            *(int *)arg = 0;
            return 0;
        }
        if (request == TIOCMBIS || request == TIOCMBIC || request == TIOCMSET)
            return 0;
    }
    return rc;
}

int tcsetattr(int fd, int actions, const struct termios *termios_p)
{
    static int (*real_tcsetattr)(int, int, const struct termios *);
    struct termios plain;

    if (!real_tcsetattr)
        real_tcsetattr = (int (*)(int, int, const struct termios *))dlsym(RTLD_NEXT, "tcsetattr");
    if (real_tcsetattr(fd, actions, termios_p) == 0)
        return 0;
    if (errno != EINVAL || !(termios_p->c_cflag & PARENB) || !isatty(fd))
        return -1;
    plain = *termios_p;
    plain.c_cflag &= ~PARENB;
    return real_tcsetattr(fd, actions, &plain);
}
