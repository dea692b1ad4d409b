/* Stand-in help for the board's stand-in, not part of XCMangler: an LD_PRELOAD library for Mono's
 * SerialPort on a pseudo-terminal. Mono sets and reads the modem lines (DTR, RTS) with ioctls
 * that a pty refuses; where such a call fails on a terminal, it succeeds here with no line set.
 * Every other call is passed on unchanged.
 *
 *     gcc -shared -fPIC -o serialshim.so serialshim.c -ldl
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <stdarg.h>
#include <sys/ioctl.h>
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
