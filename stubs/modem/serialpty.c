/*
 * Part of the modem stand-in (stubs/modem), not of the program. Mono's SerialPort.Open sets DTR
 * and RTS, and on a pseudo-terminal TIOCMGET and TIOCMSET fail with ENOTTY. Loaded with
 * LD_PRELOAD, this answers those two ioctls on a terminal as a serial line would (no modem
 * lines set) and passes every other call through.
 *
 *     gcc -shared -fPIC -o stubs/modem/serialpty.so stubs/modem/serialpty.c -ldl
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>
#include <unistd.h>

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, ...);
    va_list arguments;
    va_start(arguments, request);
    void *argument = va_arg(arguments, void *);
    va_end(arguments);
    if (!real_ioctl)
        real_ioctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
    int result = real_ioctl(fd, request, argument);
    if (result == -1 && errno == ENOTTY && (request == TIOCMGET || request == TIOCMSET) && isatty(fd))
    {
        if (request == TIOCMGET)
            *(int *)argument = 0;
        return 0;
    }
    return result;
}
