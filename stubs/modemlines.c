/*
 * Stand-in for the modem lines (DTR, RTS, CTS, ...) of a serial port, for running the program
 * against the hopper stand-in (hopper.py) on a pseudo-terminal, which has no such lines. Mono's
 * SerialPort.Open reads and sets them and fails on a pty with "Inappropriate ioctl for device".
 * Loaded with LD_PRELOAD, this ioctl answers TIOCMGET, TIOCMSET, TIOCMBIS and TIOCMBIC with success
 * and no lines set where the real call fails with ENOTTY or EINVAL, and passes everything else on.
 * A real serial port needs none of it.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>

int ioctl(int fd, unsigned long request, ...)
{
	static int (*real_ioctl)(int, unsigned long, ...);
	va_list args;
	void *arg;
	int result;

	va_start(args, request);
	arg = va_arg(args, void *);
	va_end(args);
	if (!real_ioctl)
		real_ioctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
	result = real_ioctl(fd, request, arg);
	if (result == -1 && (errno == ENOTTY || errno == EINVAL)
	    && (request == TIOCMGET || request == TIOCMSET || request == TIOCMBIS || request == TIOCMBIC)) {
		if (request == TIOCMGET)
			*(int *)arg = 0;
		return 0;
	}
	return result;
}
