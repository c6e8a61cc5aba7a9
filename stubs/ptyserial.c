/*
 * Stand-in shim, not part of the tool: an LD_PRELOAD library that lets Debian's Mono 6.8 open a
 * pseudo-terminal (the socat pty that stands in for a board's serial port) as a SerialPort.
 * Mono's native set_signal takes the kernel's ENOTTY answer to TIOCMGET on a pty as an error, so
 * SerialPort.Open throws "Inappropriate ioctl for device". This ioctl passes every call on to the
 * real one and, only where TIOCMGET fails with ENOTTY, answers 0 signals and success.
 * Build: gcc -shared -fPIC -o stubs/ptyserial.so stubs/ptyserial.c -ldl
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <stddef.h>
#include <sys/ioctl.h>

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, ...);
    va_list ap;
    void *arg;
    int rc;

    va_start(ap, request);
    arg = va_arg(ap, void *);
    va_end(ap);
    if (real_ioctl == NULL)
    {
        real_ioctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
    }
    rc = real_ioctl(fd, request, arg);
    if ((rc == -1) && (errno == ENOTTY) && (request == TIOCMGET))
    {
        *(int *)arg = 0;
        return 0;
    }
    return rc;
}
