/* Stand-in for a USB-serial adapter's modem lines (DTR, RTS, CTS, DSR, CD).
   Loaded with LD_PRELOAD by stubs/usb-ports: a pseudo-terminal has no modem lines and answers
   TIOCMGET/TIOCMSET/TIOCMBIS/TIOCMBIC with ENOTTY; there they succeed and keep DTR/RTS per fd,
   the inputs reading as not asserted. Every other ioctl goes to libc unchanged. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>
#include <unistd.h>

static int lines[1024];

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real)(int, unsigned long, ...);
    va_list ap;
    va_start(ap, request);
    int *arg = va_arg(ap, int *);
    va_end(ap);
    if (!real)
        real = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");

    int result = real(fd, request, arg);
    int error = errno;
    if (result != -1 || error != ENOTTY || !arg || fd < 0 || !isatty(fd))
    {
        errno = error;
        return result;
    }

    int *own = &lines[fd % 1024];
    switch (request)
    {
    case TIOCMGET: *arg = *own; break;
    case TIOCMSET: *own = *arg & (TIOCM_DTR | TIOCM_RTS); break;
    case TIOCMBIS: *own |= *arg & (TIOCM_DTR | TIOCM_RTS); break;
    case TIOCMBIC: *own &= ~*arg; break;
    default: errno = error; return result;
    }
    return 0;
}
