/*
 * Stand-in shim (not part of the product): an LD_PRELOAD library for Mono on Linux.
 * Mono's SerialPort sets and reads the modem lines (TIOCMGET/TIOCMSET) when it opens a port;
 * a pseudo terminal (the socat pty pair the stand-in printer listens on) has no modem lines and
 * answers ENOTTY, so Open fails with "Inappropriate ioctl for device". This shim passes every
 * ioctl through and answers only those modem-line requests that fail with ENOTTY, as if the
 * lines DTR/RTS/CTS/DSR were up.
 * Build: gcc -shared -fPIC -o libptyshim.so ptyshim.c -ldl
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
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
    if (!real_ioctl)
        real_ioctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
    rc = real_ioctl(fd, request, arg);
    if (rc == -1 && errno == ENOTTY) {
        if (request == TIOCMGET) {
            *(int *)arg = TIOCM_DTR | TIOCM_RTS | TIOCM_CTS | TIOCM_DSR | TIOCM_CD;
            return 0;
        }
        if (request == TIOCMSET || request == TIOCMBIS || request == TIOCMBIC)
            return 0;
    }
    return rc;
}
