/*
 * Stand-in for the game's end of the ScriptLink pipe, for running the program without the game:
 *     game <pipe name> <mission file>
 * It serves the Unix socket /tmp/scriptlink_<pipe name> (what libkernel32.so opens for the pipe
 * \\.\pipe\scriptlink_<pipe name>) to one client, prints every code it receives and exits when
 * the client disconnects. It creates the game's report file where RPTParser looks for it:
 * $XDG_DATA_HOME, or $HOME/.local/share, followed by "\ArmA\arma.RPT" (one file name on Linux).
 * Mission file lines:
 *     answer <code> => <result>      the result is sent back for the code
 *     error <code> => <error text>   a script error is written to the report; nothing is sent
 *     send <message>                 sent unprompted, in order, one every 2 s after connecting
 * Code with no line gets the nil result. Messages are sent with their terminating NUL.
 */
#include <ctype.h>
#include <errno.h>
#include <poll.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/socket.h>
#include <sys/stat.h>
#include <sys/un.h>
#include <time.h>
#include <unistd.h>

#define NIL "scalar bool array string 0xe0ffffef"
#define SEND_INTERVAL_MS 2000

struct line {
    char kind;    /* 'a'nswer, 'e'rror or 's'end */
    char *code;   /* the code, or the message to send */
    char *text;   /* the result or the error text */
};

static struct line lines[1000];
static int line_count;
static char report[4096];

static char *trim(char *s)
{
    char *end = s + strlen(s);

    while (isspace((unsigned char)*s))
        s++;
    while (end > s && isspace((unsigned char)end[-1]))
        *--end = 0;
    return s;
}

static void read_mission(const char *file)
{
    char *buffer = NULL;
    size_t size = 0;
    FILE *f = fopen(file, "r");

    if (!f) {
        perror(file);
        exit(1);
    }
    /* Lines of any length, so that a message can be longer than any buffer of the client. */
    while (getline(&buffer, &size, f) > 0 && line_count < 1000) {
        char *s = trim(buffer), *arrow = strstr(s, " => ");
        struct line *l = &lines[line_count];

        if (!strncmp(s, "send ", 5)) {
            l->kind = 's';
            l->code = strdup(trim(s + 5));
        } else if ((!strncmp(s, "answer ", 7) || !strncmp(s, "error ", 6)) && arrow) {
            *arrow = 0;
            l->kind = s[0];
            l->code = strdup(trim(strchr(s, ' ')));
            l->text = strdup(trim(arrow + 4));
        } else {
            continue;
        }
        line_count++;
    }
    free(buffer);
    fclose(f);
}

static void make_folders(char *path)
{
    for (char *p = path + 1; *p; p++) {
        if (*p == '/') {
            *p = 0;
            mkdir(path, 0755);
            *p = '/';
        }
    }
    mkdir(path, 0755);
}

static void create_report(void)
{
    const char *data = getenv("XDG_DATA_HOME");
    char folder[4000];
    FILE *f;

    if (data && *data)
        snprintf(folder, sizeof folder, "%s", data);
    else
        snprintf(folder, sizeof folder, "%s/.local/share", getenv("HOME") ? getenv("HOME") : "");
    make_folders(folder);
    snprintf(report, sizeof report, "%s\\ArmA\\arma.RPT", folder);
    f = fopen(report, "a");
    if (!f) {
        perror(report);
        exit(1);
    }
    fclose(f);
}

static void send_message(int client, const char *message)
{
    send(client, message, strlen(message) + 1, MSG_NOSIGNAL);
}

static void run_code(int client, char *code)
{
    code = trim(code);
    for (int i = 0; i < line_count; i++) {
        if (lines[i].kind == 's' || strcmp(lines[i].code, code))
            continue;
        if (lines[i].kind == 'a') {
            send_message(client, lines[i].text);
        } else {
            FILE *f = fopen(report, "a");
            fprintf(f, "Error in expression <%s|#|> Error position: <|#|%s> %s\n", code, code, lines[i].text);
            fclose(f);
        }
        return;
    }
    send_message(client, NIL);
}

static long long now_ms(void)
{
    struct timespec t;

    clock_gettime(CLOCK_MONOTONIC, &t);
    return t.tv_sec * 1000LL + t.tv_nsec / 1000000;
}

int main(int argc, char **argv)
{
    struct sockaddr_un addr = { .sun_family = AF_UNIX };
    char buffer[65536];
    int server, client, next_send = 0;
    long long due;

    if (argc != 3) {
        fprintf(stderr, "usage: game <pipe name> <mission file>\n");
        return 2;
    }
    read_mission(argv[2]);
    create_report();
    snprintf(addr.sun_path, sizeof addr.sun_path, "/tmp/scriptlink_%s", argv[1]);
    unlink(addr.sun_path);
    server = socket(AF_UNIX, SOCK_SEQPACKET, 0);
    if (bind(server, (struct sockaddr *)&addr, sizeof addr) < 0 || listen(server, 1) < 0) {
        perror(addr.sun_path);
        return 1;
    }
    client = accept(server, NULL, NULL);
    unlink(addr.sun_path);
    due = now_ms() + SEND_INTERVAL_MS;
    for (;;) {
        struct pollfd p = { .fd = client, .events = POLLIN };
        int wait = -1;
        ssize_t n;

        while (next_send < line_count && lines[next_send].kind != 's')
            next_send++;
        if (next_send < line_count)
            wait = due > now_ms() ? (int)(due - now_ms()) : 0;
        if (poll(&p, 1, wait) == 0) {
            send_message(client, lines[next_send++].code);
            due += SEND_INTERVAL_MS;
            continue;
        }
        n = recv(client, buffer, sizeof buffer - 1, 0);
        if (n <= 0)
            break;
        buffer[n] = 0;
        printf("%s\n", buffer);
        fflush(stdout);
        run_code(client, buffer);
    }
    return 0;
}
