/*
 * STAND-IN for the ALSA MIDI sequencer (Debian's libasound.so.2), NOT part of the program.
 * These machines have no /dev/snd; this library takes the place of libasound.so.2 when the
 * program is started with LD_LIBRARY_PATH=stubs/alsa. It has only the snd_seq_* functions that
 * src/AlsaSeqLib.cs imports and is built against libasound2-dev's headers, so
 * snd_seq_event_t and snd_seq_addr_t have ALSA's own layout.
 *
 * Clients presented: 0 "System" (ports 0 "Timer", 1 "Announce"), 14 "Midi Through"
 * (port 0 "Midi Through Port-0"), 24 "Stub Controller" (port 0 "Stub Controller MIDI 1",
 * readable and writable) and one client (128, 129, ...) for each snd_seq_open of the process.
 *
 * Input: lines written to the FIFO named by $DMX2_MIDI_FIFO (created if missing), channels 1-16:
 *   cc <channel> <number> <value>     off <channel> <note>
 *   on <channel> <note> <velocity>    pgm <channel> <program>
 * become events from 24:0, delivered to every port connected from 24:0 (snd_seq_connect_from).
 * Lines read while nothing is connected are dropped.
 * Output: events sent to 24:0 are printed on stdout as "Stub Controller <- <line>" in the same
 * syntax, and appended as "<line>" to the file named by $DMX2_MIDI_OUT if it is set.
 */
#include <alsa/asoundlib.h>
#include <errno.h>
#include <fcntl.h>
#include <pthread.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <unistd.h>

#define CTRL_CLIENT 24
#define MAXPORTS 8
#define MAXSUBS 32
#define QLEN 1024

struct _snd_seq {
	int client, mode;
	char name[64];
	int nports;
	char portname[MAXPORTS][64];
	unsigned int portcaps[MAXPORTS];
	int nsubs;
	snd_seq_addr_t subsrc[MAXSUBS];
	int subport[MAXSUBS];
	snd_seq_event_t queue[QLEN];
	int qhead, qcount;
	snd_seq_event_t current;
	struct _snd_seq *next;
};

struct _snd_seq_client_info { int client; char name[64]; };
struct _snd_seq_port_info { int client, port; char name[64]; unsigned int caps; };

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static struct _snd_seq *handles;
static int next_client = 128;
static int fifo_fd = -1;
static char linebuf[256];
static int linelen;

struct fixed_port { int client, port; const char *cname, *pname; unsigned int caps; };
static const struct fixed_port fixed[] = {
	{ 0, 0, "System", "Timer", SND_SEQ_PORT_CAP_READ | SND_SEQ_PORT_CAP_WRITE | SND_SEQ_PORT_CAP_SUBS_READ | SND_SEQ_PORT_CAP_SUBS_WRITE },
	{ 0, 1, "System", "Announce", SND_SEQ_PORT_CAP_READ | SND_SEQ_PORT_CAP_SUBS_READ },
	{ 14, 0, "Midi Through", "Midi Through Port-0", SND_SEQ_PORT_CAP_READ | SND_SEQ_PORT_CAP_WRITE | SND_SEQ_PORT_CAP_SUBS_READ | SND_SEQ_PORT_CAP_SUBS_WRITE },
	{ CTRL_CLIENT, 0, "Stub Controller", "Stub Controller MIDI 1", SND_SEQ_PORT_CAP_READ | SND_SEQ_PORT_CAP_WRITE | SND_SEQ_PORT_CAP_SUBS_READ | SND_SEQ_PORT_CAP_SUBS_WRITE },
};
#define NFIXED ((int)(sizeof(fixed) / sizeof(fixed[0])))

/* Client ids in ascending order: the fixed ones, then the open handles (created in order). */
static int client_after(int client, const char **name)
{
	struct _snd_seq *h;
	int i;
	for (i = 0; i < NFIXED; i++)
		if (fixed[i].client > client) { *name = fixed[i].cname; return fixed[i].client; }
	for (h = handles; h; h = h->next)
		if (h->client > client) { *name = h->name; return h->client; }
	return -1;
}

static struct _snd_seq *handle_of(int client)
{
	struct _snd_seq *h;
	for (h = handles; h; h = h->next)
		if (h->client == client) return h;
	return NULL;
}

static int port_exists(int client, int port)
{
	struct _snd_seq *h;
	int i;
	for (i = 0; i < NFIXED; i++)
		if (fixed[i].client == client && fixed[i].port == port) return 1;
	h = handle_of(client);
	return h && port >= 0 && port < h->nports;
}

/* An event from the controller port goes to every port subscribed to it. */
static void dispatch(snd_seq_event_t *ev)
{
	struct _snd_seq *h;
	int i;
	for (h = handles; h; h = h->next)
		for (i = 0; i < h->nsubs; i++)
			if (h->subsrc[i].client == ev->source.client && h->subsrc[i].port == ev->source.port && h->qcount < QLEN) {
				snd_seq_event_t *q = &h->queue[(h->qhead + h->qcount++) % QLEN];
				*q = *ev;
				q->dest.client = h->client;
				q->dest.port = h->subport[i];
			}
}

static void parse_line(const char *line)
{
	char kind[8];
	int ch, a = 0, b = 0, n;
	snd_seq_event_t ev;
	n = sscanf(line, "%7s %d %d %d", kind, &ch, &a, &b);
	if (n < 3 || ch < 1 || ch > 16) return;
	memset(&ev, 0, sizeof(ev));
	ev.queue = SND_SEQ_QUEUE_DIRECT;
	ev.source.client = CTRL_CLIENT;
	ev.source.port = 0;
	ev.data.note.channel = ch - 1;
	if (!strcmp(kind, "cc") && n == 4) {
		ev.type = SND_SEQ_EVENT_CONTROLLER;
		ev.data.control.param = a;
		ev.data.control.value = b;
	} else if (!strcmp(kind, "on") && n == 4) {
		ev.type = SND_SEQ_EVENT_NOTEON;
		ev.data.note.note = a;
		ev.data.note.velocity = b;
	} else if (!strcmp(kind, "off")) {
		ev.type = SND_SEQ_EVENT_NOTEOFF;
		ev.data.note.note = a;
	} else if (!strcmp(kind, "pgm")) {
		ev.type = SND_SEQ_EVENT_PGMCHANGE;
		ev.data.control.value = a;
	} else
		return;
	dispatch(&ev);
}

/* Reads what the FIFO holds, without waiting. Called with the lock held. */
static void pump(void)
{
	char buf[256];
	ssize_t r;
	int i;
	if (fifo_fd < 0) return;
	while ((r = read(fifo_fd, buf, sizeof(buf))) > 0) {
		for (i = 0; i < r; i++) {
			if (buf[i] == '\n') {
				linebuf[linelen] = 0;
				parse_line(linebuf);
				linelen = 0;
			} else if (linelen < (int)sizeof(linebuf) - 1)
				linebuf[linelen++] = buf[i];
		}
	}
}

int snd_seq_open(snd_seq_t **handle, const char *name, int streams, int mode)
{
	struct _snd_seq *h, **p;
	const char *path = getenv("DMX2_MIDI_FIFO");
	(void)name; (void)streams;
	h = calloc(1, sizeof(*h));
	if (!h) return -ENOMEM;
	pthread_mutex_lock(&lock);
	if (fifo_fd < 0 && path && *path) {
		mkfifo(path, 0666);
		/* O_RDWR keeps a writer open, so the FIFO never reads as closed between writers. */
		fifo_fd = open(path, O_RDWR | O_NONBLOCK);
	}
	h->client = next_client++;
	h->mode = mode;
	snprintf(h->name, sizeof(h->name), "Client-%d", h->client);
	for (p = &handles; *p; p = &(*p)->next);
	*p = h;
	pthread_mutex_unlock(&lock);
	*handle = h;
	return 0;
}

int snd_seq_close(snd_seq_t *seq)
{
	struct _snd_seq **p, *h;
	int i;
	pthread_mutex_lock(&lock);
	for (p = &handles; *p && *p != seq; p = &(*p)->next);
	if (*p) *p = seq->next;
	/* Subscriptions from the closed client's ports go away with it. */
	for (h = handles; h; h = h->next)
		for (i = 0; i < h->nsubs; i++)
			if (h->subsrc[i].client == seq->client) {
				h->subsrc[i] = h->subsrc[--h->nsubs];
				h->subport[i] = h->subport[h->nsubs];
				i--;
			}
	pthread_mutex_unlock(&lock);
	free(seq);
	return 0;
}

int snd_seq_set_client_name(snd_seq_t *seq, const char *name)
{
	pthread_mutex_lock(&lock);
	snprintf(seq->name, sizeof(seq->name), "%s", name);
	pthread_mutex_unlock(&lock);
	return 0;
}

int snd_seq_client_id(snd_seq_t *seq)
{
	return seq->client;
}

int snd_seq_create_simple_port(snd_seq_t *seq, const char *name, unsigned int caps, unsigned int type)
{
	int port;
	(void)type;
	pthread_mutex_lock(&lock);
	if (seq->nports == MAXPORTS) { pthread_mutex_unlock(&lock); return -ENOMEM; }
	port = seq->nports++;
	snprintf(seq->portname[port], sizeof(seq->portname[port]), "%s", name);
	seq->portcaps[port] = caps;
	pthread_mutex_unlock(&lock);
	return port;
}

int snd_seq_client_info_malloc(snd_seq_client_info_t **ptr)
{
	*ptr = calloc(1, sizeof(struct _snd_seq_client_info));
	return *ptr ? 0 : -ENOMEM;
}

void snd_seq_client_info_free(snd_seq_client_info_t *ptr) { free(ptr); }
void snd_seq_client_info_set_client(snd_seq_client_info_t *info, int client) { info->client = client; }
int snd_seq_client_info_get_client(const snd_seq_client_info_t *info) { return info->client; }
const char *snd_seq_client_info_get_name(snd_seq_client_info_t *info) { return info->name; }

int snd_seq_query_next_client(snd_seq_t *seq, snd_seq_client_info_t *info)
{
	const char *name = NULL;
	int c;
	(void)seq;
	pthread_mutex_lock(&lock);
	c = client_after(info->client, &name);
	if (c >= 0) {
		info->client = c;
		snprintf(info->name, sizeof(info->name), "%s", name);
	}
	pthread_mutex_unlock(&lock);
	return c >= 0 ? 0 : -ENOENT;
}

int snd_seq_port_info_malloc(snd_seq_port_info_t **ptr)
{
	*ptr = calloc(1, sizeof(struct _snd_seq_port_info));
	return *ptr ? 0 : -ENOMEM;
}

void snd_seq_port_info_free(snd_seq_port_info_t *ptr) { free(ptr); }
void snd_seq_port_info_set_client(snd_seq_port_info_t *info, int client) { info->client = client; }
void snd_seq_port_info_set_port(snd_seq_port_info_t *info, int port) { info->port = port; }
int snd_seq_port_info_get_port(const snd_seq_port_info_t *info) { return info->port; }
const char *snd_seq_port_info_get_name(const snd_seq_port_info_t *info) { return info->name; }
unsigned int snd_seq_port_info_get_capability(const snd_seq_port_info_t *info) { return info->caps; }

int snd_seq_query_next_port(snd_seq_t *seq, snd_seq_port_info_t *info)
{
	struct _snd_seq *h;
	int i, ret = -ENOENT;
	(void)seq;
	pthread_mutex_lock(&lock);
	for (i = 0; i < NFIXED; i++)
		if (fixed[i].client == info->client && fixed[i].port > info->port) {
			info->port = fixed[i].port;
			snprintf(info->name, sizeof(info->name), "%s", fixed[i].pname);
			info->caps = fixed[i].caps;
			ret = 0;
			break;
		}
	h = handle_of(info->client);
	if (ret && h && info->port + 1 < h->nports) {
		info->port++;
		snprintf(info->name, sizeof(info->name), "%s", h->portname[info->port]);
		info->caps = h->portcaps[info->port];
		ret = 0;
	}
	pthread_mutex_unlock(&lock);
	return ret;
}

/* "client:port" (or "client.port"), the client by number or by the start of its name. */
int snd_seq_parse_address(snd_seq_t *seq, snd_seq_addr_t *addr, const char *arg)
{
	const char *sep = strpbrk(arg, ":.");
	char *end;
	long c;
	int port = 0, len;
	(void)seq;
	if (sep) port = atoi(sep + 1);
	len = sep ? (int)(sep - arg) : (int)strlen(arg);
	c = strtol(arg, &end, 10);
	if (end == arg || end != arg + len) {
		const char *name = NULL;
		pthread_mutex_lock(&lock);
		for (c = client_after(-1, &name); c >= 0; c = client_after(c, &name))
			if (!strncmp(name, arg, len)) break;
		pthread_mutex_unlock(&lock);
		if (c < 0) return -ENOENT;
	}
	addr->client = c;
	addr->port = port;
	return 0;
}

int snd_seq_connect_from(snd_seq_t *seq, int myport, int src_client, int src_port)
{
	int i, ret = 0;
	pthread_mutex_lock(&lock);
	if (!port_exists(src_client, src_port) || myport < 0 || myport >= seq->nports)
		ret = -ENOENT;
	for (i = 0; !ret && i < seq->nsubs; i++)
		if (seq->subsrc[i].client == src_client && seq->subsrc[i].port == src_port && seq->subport[i] == myport)
			ret = -EBUSY;
	if (!ret && seq->nsubs == MAXSUBS)
		ret = -ENOMEM;
	if (!ret) {
		seq->subsrc[seq->nsubs].client = src_client;
		seq->subsrc[seq->nsubs].port = src_port;
		seq->subport[seq->nsubs++] = myport;
	}
	pthread_mutex_unlock(&lock);
	return ret;
}

int snd_seq_disconnect_from(snd_seq_t *seq, int myport, int src_client, int src_port)
{
	int i, ret = -ENOENT;
	pthread_mutex_lock(&lock);
	for (i = 0; i < seq->nsubs; i++)
		if (seq->subsrc[i].client == src_client && seq->subsrc[i].port == src_port && seq->subport[i] == myport) {
			seq->subsrc[i] = seq->subsrc[--seq->nsubs];
			seq->subport[i] = seq->subport[seq->nsubs];
			ret = 0;
			break;
		}
	pthread_mutex_unlock(&lock);
	return ret;
}

int snd_seq_event_input_pending(snd_seq_t *seq, int fetch_sequencer)
{
	int n;
	pthread_mutex_lock(&lock);
	if (fetch_sequencer) pump();
	n = seq->qcount;
	pthread_mutex_unlock(&lock);
	return n;
}

int snd_seq_event_input(snd_seq_t *seq, snd_seq_event_t **ev)
{
	int n;
	for (;;) {
		pthread_mutex_lock(&lock);
		pump();
		if (seq->qcount > 0) {
			seq->current = seq->queue[seq->qhead];
			seq->qhead = (seq->qhead + 1) % QLEN;
			n = --seq->qcount;
			pthread_mutex_unlock(&lock);
			*ev = &seq->current;
			return n;
		}
		pthread_mutex_unlock(&lock);
		if (seq->mode & SND_SEQ_NONBLOCK) return -EAGAIN;
		usleep(10000);
	}
}

int snd_seq_event_output_direct(snd_seq_t *seq, snd_seq_event_t *ev)
{
	char line[64];
	const char *out;
	FILE *f;
	int known;
	(void)seq;
	if (ev->dest.client != CTRL_CLIENT || ev->dest.port != 0) {
		pthread_mutex_lock(&lock);
		known = port_exists(ev->dest.client, ev->dest.port);
		pthread_mutex_unlock(&lock);
		return known ? (int)sizeof(*ev) : -ENOENT;
	}
	switch (ev->type) {
	case SND_SEQ_EVENT_CONTROLLER:
		snprintf(line, sizeof(line), "cc %d %u %d", ev->data.control.channel + 1, ev->data.control.param, ev->data.control.value);
		break;
	case SND_SEQ_EVENT_NOTEON:
		snprintf(line, sizeof(line), "on %d %d %d", ev->data.note.channel + 1, ev->data.note.note, ev->data.note.velocity);
		break;
	case SND_SEQ_EVENT_NOTEOFF:
		snprintf(line, sizeof(line), "off %d %d", ev->data.note.channel + 1, ev->data.note.note);
		break;
	case SND_SEQ_EVENT_PGMCHANGE:
		snprintf(line, sizeof(line), "pgm %d %d", ev->data.control.channel + 1, ev->data.control.value);
		break;
	default:
		snprintf(line, sizeof(line), "event type %d", ev->type);
	}
	printf("Stub Controller <- %s\n", line);
	fflush(stdout);
	out = getenv("DMX2_MIDI_OUT");
	if (out && *out && (f = fopen(out, "a"))) {
		fprintf(f, "%s\n", line);
		fclose(f);
	}
	return sizeof(*ev);
}
