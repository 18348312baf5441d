/*
 * Stand-in for a serial port's modem lines on a pseudo-terminal (an LD_PRELOAD library).
 *
 * The BLE module is a device that is not here: stubs/ble_module.py plays it on a pty. A pty has no
 * DTR and RTS, so Mono's SerialPort fails on it (TIOCMGET/TIOCMSET answer ENOTTY), and it drops the
 * parity bit, which glibc's tcsetattr then reports as EINVAL. Loaded into the program, this library
 * answers the modem-line ioctls on a pty slave from a state of its own, passes each change on as one
 * byte (its TIOCM_DTR and TIOCM_RTS bits) into the FIFO /tmp/pty_lines.<pts number> that the module
 * stand-in reads, and lets tcsetattr on a pty ask for no more than a pty keeps. Nothing else changes.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <fcntl.h>
#include <stdarg.h>
#include <stdio.h>
#include <sys/ioctl.h>
#include <sys/stat.h>
#include <sys/sysmacros.h>
#include <termios.h>
#include <unistd.h>

/* TIOCM_* bits of the line; one module on one line per process. */
static int lines;

/* The pty slave's number, or -1 for any other file. */
static int pts_number(int fd)
{
  struct stat st;
  if (fstat(fd, &st) != 0 || !S_ISCHR(st.st_mode) || major(st.st_rdev) < 136 || major(st.st_rdev) > 143)
    return -1;
  return (major(st.st_rdev) - 136) * 256 + minor(st.st_rdev);
}

static void pass_on(int pts)
{
  char name[64];
  unsigned char state = lines & (TIOCM_DTR | TIOCM_RTS);
  snprintf(name, sizeof name, "/tmp/pty_lines.%d", pts);
  int fifo = open(name, O_WRONLY | O_NONBLOCK);
  if (fifo >= 0)
  {
    if (write(fifo, &state, 1) != 1)
      perror("pty_lines");
    close(fifo);
  }
}

int ioctl(int fd, unsigned long request, ...)
{
  static int (*real_ioctl)(int, unsigned long, ...);
  va_list ap;
  va_start(ap, request);
  void *arg = va_arg(ap, void *);
  va_end(ap);
  if (!real_ioctl)
    real_ioctl = dlsym(RTLD_NEXT, "ioctl");

  int is_modem_request = request == TIOCMGET || request == TIOCMSET || request == TIOCMBIS || request == TIOCMBIC;
  int pts = is_modem_request ? pts_number(fd) : -1;
  if (pts < 0)
    return real_ioctl(fd, request, arg);

  int *bits = arg;
  switch (request)
  {
    case TIOCMGET: *bits = lines; return 0;
    case TIOCMSET: lines = *bits; break;
    case TIOCMBIS: lines |= *bits; break;
    case TIOCMBIC: lines &= ~*bits; break;
  }
  pass_on(pts);
  return 0;
}

int tcsetattr(int fd, int optional_actions, const struct termios *termios_p)
{
  static int (*real_tcsetattr)(int, int, const struct termios *);
  if (!real_tcsetattr)
    real_tcsetattr = dlsym(RTLD_NEXT, "tcsetattr");
  if (pts_number(fd) < 0)
    return real_tcsetattr(fd, optional_actions, termios_p);

  /* A pty carries 8 bits and no parity; the stop bits it keeps as they are. */
  struct termios pty_termios = *termios_p;
  pty_termios.c_cflag = (pty_termios.c_cflag & ~(CSIZE | PARENB | PARODD)) | CS8;
  return real_tcsetattr(fd, optional_actions, &pty_termios);
}
