/*
 * Stand-in for a serial line's modem signals. A pty (the board stand-in's port, served by socat)
 * has none and refuses the modem-line requests TIOCMGET, TIOCMSET, TIOCMBIS and TIOCMBIC with
 * ENOTTY, so a serial port library cannot open it (Mono sets single lines, .NET's System.IO.Ports
 * reads them all and sets them all). Loaded with LD_PRELOAD, this answers just those four with
 * success (and no lines set) when the tty refuses them; every other request reaches the C library
 * unchanged.
 * Built by the README's test command: gcc -shared -fPIC -o stubs/modemlines.so stubs/modemlines.c -ldl
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>

int ioctl(int fd, unsigned long request, ...)
{
	static int (*real_ioctl)(int, unsigned long, void *);
	va_list args;
	void *arg;
	int result;

	va_start(args, request);
	arg = va_arg(args, void *);
	va_end(args);
	if (!real_ioctl)
		real_ioctl = (int (*)(int, unsigned long, void *))dlsym(RTLD_NEXT, "ioctl");
	result = real_ioctl(fd, request, arg);
	if (result == -1 && errno == ENOTTY
	    && (request == TIOCMGET || request == TIOCMSET || request == TIOCMBIS || request == TIOCMBIC)) {
		if (request == TIOCMGET)
			*(int *)arg = 0;
		return 0;
	}
	return result;
}
