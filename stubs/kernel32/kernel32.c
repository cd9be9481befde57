/*
 * Stand-in for kernel32.dll on Linux: the seven named-pipe calls that ArmaLibToNet's ScriptLink
 * makes, for running the program under Mono. Mono uses it through the dllmap in
 * ArmaLibToNet.dll.config. The pipe "\\<server>\pipe\<name>" is the Unix socket "/tmp/<name>"
 * (SOCK_SEQPACKET keeps message bounds, as a message-mode pipe does); a handle is the socket.
 * Counts are written as 32-bit numbers into the caller's buffers.
 */
#include <errno.h>
#include <poll.h>
#include <stdint.h>
#include <stdio.h>
#include <string.h>
#include <sys/socket.h>
#include <sys/un.h>
#include <unistd.h>

#define ERROR_FILE_NOT_FOUND 2
#define ERROR_BROKEN_PIPE 109
#define ERROR_NO_DATA 232

static __thread uint32_t last_error;

static int result(int ok, uint32_t error)
{
    last_error = ok ? 0 : error;
    return ok;
}

uint32_t GetLastError(void)
{
    return last_error;
}

intptr_t CreateFile(const char *name, uint32_t access, uint32_t share, void *security,
                    uint32_t creation, uint32_t flags, uint32_t template_file)
{
    const char *pipe = strstr(name, "\\pipe\\");
    struct sockaddr_un addr = { .sun_family = AF_UNIX };
    int fd;

    if (!pipe) {
        result(0, ERROR_FILE_NOT_FOUND);
        return -1;
    }
    snprintf(addr.sun_path, sizeof addr.sun_path, "/tmp/%s", pipe + strlen("\\pipe\\"));
    fd = socket(AF_UNIX, SOCK_SEQPACKET, 0);
    if (fd < 0) {
        result(0, errno);
        return -1;
    }
    if (connect(fd, (struct sockaddr *)&addr, sizeof addr) < 0) {
        /* No socket, or one that nobody listens on: the pipe is not there (yet). */
        result(0, errno == ENOENT || errno == ECONNREFUSED ? ERROR_FILE_NOT_FOUND : errno);
        close(fd);
        return -1;
    }
    result(1, 0);
    return fd;
}

int CloseHandle(intptr_t handle)
{
    /* shutdown first, so that a read blocked on another thread returns */
    shutdown(handle, SHUT_RDWR);
    return result(close(handle) == 0, errno);
}

/* Size of the next message, 0 when none is queued (after waiting up to 10 ms, since the message
   loop calls this in a tight loop); fails once the peer has closed. */
int PeekNamedPipe(intptr_t handle, void *buffer, uint32_t size, uint32_t *read,
                  uint32_t *available, uint32_t *left_this_message)
{
    struct pollfd p = { .fd = handle, .events = POLLIN };
    ssize_t n;

    poll(&p, 1, 10);
    n = recv(handle, NULL, 0, MSG_PEEK | MSG_DONTWAIT | MSG_TRUNC);
    if (n == 0 || (n < 0 && errno != EAGAIN && errno != EWOULDBLOCK))
        return result(0, ERROR_BROKEN_PIPE);
    if (n < 0)
        n = 0;
    if (read)
        *read = 0;
    if (available)
        *available = n;
    if (left_this_message)
        *left_this_message = n;
    return result(1, 0);
}

int ReadFile(intptr_t handle, void *buffer, uint32_t size, uint32_t *read, uint32_t overlapped)
{
    ssize_t n = recv(handle, buffer, size, 0);

    *read = n > 0 ? n : 0;
    return result(n > 0, ERROR_BROKEN_PIPE);
}

int WriteFile(intptr_t handle, const void *buffer, uint32_t size, uint32_t *written,
              uint32_t overlapped)
{
    ssize_t n = send(handle, buffer, size, MSG_NOSIGNAL);

    *written = n > 0 ? n : 0;
    return result(n >= 0, ERROR_NO_DATA);
}

/* A socket keeps nothing back: what was sent is already with the peer. */
int FlushFileBuffers(intptr_t handle)
{
    return result(1, 0);
}
