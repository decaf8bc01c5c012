/*
 * Stand-in for a DMX box's serial line, not part of the program.
 *
 * LD_PRELOAD shim: a pseudo-terminal has no modem lines, so the kernel answers the
 * modem-control ioctls (TIOCMGET, TIOCMSET, TIOCMBIS, TIOCMBIC) with ENOTTY, and Mono's
 * SerialPort.Open throws when it sets DTR/RTS. When the real call fails with ENOTTY, this
 * shim answers those four requests with success, keeping the line bits in a variable.
 * Build: gcc -shared -fPIC -o libmodemshim.so modemshim.c -ldl
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>

static int lignes = TIOCM_DTR | TIOCM_RTS | TIOCM_CTS | TIOCM_DSR | TIOCM_CD;

int ioctl(int fd, unsigned long request, ...)
{
	static int (*real_ioctl)(int, unsigned long, ...);
	va_list ap;
	void *arg;
	int r;

	va_start(ap, request);
	arg = va_arg(ap, void *);
	va_end(ap);
	if (!real_ioctl)
		real_ioctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
	r = real_ioctl(fd, request, arg);
	if (r != -1 || errno != ENOTTY)
		return r;
	switch (request) {
	case TIOCMGET:
		*(int *)arg = lignes;
		break;
	case TIOCMSET:
		lignes = *(int *)arg;
		break;
	case TIOCMBIS:
		lignes |= *(int *)arg;
		break;
	case TIOCMBIC:
		lignes &= ~*(int *)arg;
		break;
	default:
		return r;
	}
	errno = 0;
	return 0;
}
