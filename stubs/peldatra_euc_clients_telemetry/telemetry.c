/*
 * Stand-in for the native telemetry library `peldatra_euc_clients_telemetry` that the Amazon.CalmeNix bindings
 * (Amazon.CalmeNix/src/Generated/_UniFFILib.cs) load. Written from the bindings' calls: the
 * RustBuffer and call-status layout, strings as raw UTF-8 in a buffer, records and enums lowered
 * big-endian into a buffer (enums as ordinal + 1), objects as counted handles where every method
 * call consumes one reference. Loggers append "time level message" lines to
 * <logDirectory>/<fileNamePrefix><yyyyMMdd>.log and drop lines below their level; metrics
 * recorders buffer what they emit and append it to <metricsDirectory>/<fileNamePrefix>metrics.log
 * on flush. File size and retention limits, the flush interval and async futures are not modelled.
 * Built with gcc (MinGW's on Windows) beside the program and the tests by NativeTelemetry.targets.
 */
#define _GNU_SOURCE
#include <errno.h>
#include <pthread.h>
#include <stdarg.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <time.h>

#ifdef _WIN32
/* MinGW: the C runtime's forms of the POSIX calls used below. */
#include <direct.h>
#define API __declspec(dllexport)
#define mkdir(path, mode) _mkdir(path)
#define gmtime_r(time, tm) gmtime_s(tm, time)
#define PTHREAD_RECURSIVE_MUTEX_INITIALIZER_NP PTHREAD_RECURSIVE_MUTEX_INITIALIZER
#else
#define API __attribute__((visibility("default")))
#endif
#define PREFIX(name) uniffi_peldatra_euc_clients_telemetry_##name
#define FFI(name) ffi_peldatra_euc_clients_telemetry_##name

typedef struct { uint64_t capacity; uint64_t len; uint8_t *data; } RustBuffer;
typedef struct { int8_t code; RustBuffer error_buf; } RustCallStatus;
typedef struct { int32_t len; const uint8_t *data; } ForeignBytes;

static pthread_mutex_t lock = PTHREAD_RECURSIVE_MUTEX_INITIALIZER_NP;
#define LOCKED(body) do { pthread_mutex_lock(&lock); body; pthread_mutex_unlock(&lock); } while (0)

/* ---- buffers ---- */

static RustBuffer buf_alloc(uint64_t size) {
    RustBuffer b = { size, size, calloc(size ? size : 1, 1) };
    return b;
}

static void buf_free(RustBuffer b) { free(b.data); }

static RustBuffer buf_from(const void *data, uint64_t len) {
    RustBuffer b = buf_alloc(len);
    memcpy(b.data, data, len);
    return b;
}

/* Reports a failure the way a panic is reported: code 2 and the message in error_buf. */
static void fail(RustCallStatus *st, const char *fmt, ...) {
    char msg[512];
    va_list ap;
    va_start(ap, fmt);
    vsnprintf(msg, sizeof msg, fmt, ap);
    va_end(ap);
    st->code = 2;
    st->error_buf = buf_from(msg, strlen(msg));
}

typedef struct { const uint8_t *p; uint64_t len, pos; int bad; } Reader;

static Reader reader(RustBuffer b) { Reader r = { b.data, b.len, 0, 0 }; return r; }

static uint64_t rd_uint(Reader *r, int width) {
    uint64_t v = 0;
    if (r->pos + width > r->len) { r->bad = 1; return 0; }
    for (int i = 0; i < width; i++) v = (v << 8) | r->p[r->pos++];
    return v;
}

static char *rd_string(Reader *r) {
    int32_t n = (int32_t)rd_uint(r, 4);
    if (r->bad || n < 0 || r->pos + (uint64_t)n > r->len) { r->bad = 1; return strdup(""); }
    char *s = malloc((size_t)n + 1);
    memcpy(s, r->p + r->pos, (size_t)n);
    s[n] = 0;
    r->pos += (uint64_t)n;
    return s;
}

/* A string argument: the whole buffer is its UTF-8 bytes. Takes ownership of the buffer. */
static char *take_string(RustBuffer b) {
    char *s = malloc(b.len + 1);
    memcpy(s, b.data, b.len);
    s[b.len] = 0;
    buf_free(b);
    return s;
}

/* An enum argument: one 4-byte value, ordinal + 1. Takes ownership of the buffer. */
static int take_enum(RustBuffer b) {
    Reader r = reader(b);
    int v = (int)rd_uint(&r, 4);
    buf_free(b);
    return r.bad ? 0 : v;
}

static RustBuffer enum_buffer(int v) {
    RustBuffer b = buf_alloc(4);
    for (int i = 0; i < 4; i++) b.data[i] = (uint8_t)(v >> (24 - 8 * i));
    return b;
}

static RustBuffer optional_handle(void *p) {
    RustBuffer b = buf_alloc(p ? 9 : 1);
    b.data[0] = p ? 1 : 0;
    for (int i = 0; p && i < 8; i++) b.data[1 + i] = (uint8_t)((uint64_t)(uintptr_t)p >> (56 - 8 * i));
    return b;
}

API RustBuffer FFI(rustbuffer_alloc)(uint64_t size, RustCallStatus *st) { (void)st; return buf_alloc(size); }

API RustBuffer FFI(rustbuffer_from_bytes)(ForeignBytes bytes, RustCallStatus *st) {
    (void)st;
    return buf_from(bytes.data, bytes.len > 0 ? (uint64_t)bytes.len : 0);
}

API void FFI(rustbuffer_free)(RustBuffer b, RustCallStatus *st) { (void)st; buf_free(b); }

API RustBuffer FFI(rustbuffer_reserve)(RustBuffer b, uint64_t additional, RustCallStatus *st) {
    (void)st;
    if (b.capacity - b.len < additional) {
        b.capacity = b.len + additional;
        b.data = realloc(b.data, b.capacity ? b.capacity : 1);
    }
    return b;
}

API uint32_t FFI(uniffi_contract_version)(void) { return 26; }

/* ---- counted objects ---- */

typedef struct Obj { int refs; void (*destroy)(struct Obj *); } Obj;

static void *retain(void *p) { LOCKED(((Obj *)p)->refs++); return p; }

static void release(void *p) {
    Obj *o = p;
    pthread_mutex_lock(&lock);
    if (--o->refs == 0) o->destroy(o);
    pthread_mutex_unlock(&lock);
}

/* An id-keyed list of objects, each entry holding one reference. */
typedef struct Entry { char *id; Obj *obj; struct Entry *next; } Entry;

static Obj *registry_find(Entry *head, const char *id) {
    for (; head; head = head->next) if (strcmp(head->id, id) == 0) return head->obj;
    return NULL;
}

static void registry_add(Entry **head, const char *id, Obj *obj) {
    Entry *e = malloc(sizeof *e);
    e->id = strdup(id);
    e->obj = obj;
    e->next = *head;
    *head = e;
}

/* Unlinks entries (all when id is NULL) and returns them so the caller can close them. */
static Entry *registry_take(Entry **head, const char *id) {
    Entry *taken = NULL, **pp = head;
    while (*pp) {
        Entry *e = *pp;
        if (!id || strcmp(e->id, id) == 0) { *pp = e->next; e->next = taken; taken = e; }
        else pp = &e->next;
    }
    return taken;
}

static int make_dirs(const char *path) {
    char tmp[4096];
    snprintf(tmp, sizeof tmp, "%s", path);
    for (char *p = tmp + 1; *p; p++) {
        if (*p != '/' && *p != '\\') continue;
        char sep = *p;
        *p = 0;
        /* Parents may fail (a drive such as "C:" can't be made); the last mkdir and stat decide. */
        mkdir(tmp, 0755);
        *p = sep;
    }
    if (mkdir(tmp, 0755) != 0 && errno != EEXIST) return -1;
    struct stat sb;
    return stat(tmp, &sb) == 0 && S_ISDIR(sb.st_mode) ? 0 : -1;
}

static void now_text(char *out, size_t n, const char *fmt) {
    struct timespec ts;
    struct tm tm;
    clock_gettime(CLOCK_REALTIME, &ts);
    gmtime_r(&ts.tv_sec, &tm);
    char base[64];
    strftime(base, sizeof base, fmt, &tm);
    if (strchr(fmt, 'S')) snprintf(out, n, "%s.%03ldZ", base, ts.tv_nsec / 1000000);
    else snprintf(out, n, "%s", base);
}

/* ---- logger ---- */

static const char *LEVEL_NAMES[] = { "?", "Verbose", "Debug", "Info", "Warning", "Error", "Fatal" };

typedef struct {
    Obj obj;
    char *id, *dir, *prefix;
    int level; /* wire value, 1 = Verbose .. 6 = Fatal */
    int console;
} Logger;

static void logger_destroy(Obj *o) {
    Logger *l = (Logger *)o;
    free(l->id); free(l->dir); free(l->prefix); free(l);
}

static void logger_write(Logger *l, int level, RustBuffer message) {
    char *text = take_string(message);
    pthread_mutex_lock(&lock);
    if (level >= l->level) {
        char day[16], stamp[48], path[4096];
        now_text(day, sizeof day, "%Y%m%d");
        now_text(stamp, sizeof stamp, "%Y-%m-%dT%H:%M:%S");
        snprintf(path, sizeof path, "%s/%s%s.log", l->dir, l->prefix, day);
        FILE *f = fopen(path, "a");
        if (f) { fprintf(f, "%s %s %s\n", stamp, LEVEL_NAMES[level], text); fclose(f); }
        if (l->console) fprintf(stderr, "%s %s %s\n", stamp, LEVEL_NAMES[level], text);
    }
    pthread_mutex_unlock(&lock);
    free(text);
    release(l);
}

#define LOG_METHOD(name, level) \
    API void PREFIX(fn_method_logger_##name)(Logger *l, RustBuffer message, RustCallStatus *st) { \
        (void)st; logger_write(l, level, message); }
LOG_METHOD(verbose, 1)
LOG_METHOD(debug, 2)
LOG_METHOD(info, 3)
LOG_METHOD(warning, 4)
LOG_METHOD(error, 5)
LOG_METHOD(fatal, 6)

API void *PREFIX(fn_clone_logger)(Logger *l, RustCallStatus *st) { (void)st; return retain(l); }
API void PREFIX(fn_free_logger)(Logger *l, RustCallStatus *st) { (void)st; release(l); }

API void PREFIX(fn_method_logger_change_level)(Logger *l, RustBuffer level, RustCallStatus *st) {
    int v = take_enum(level);
    if (v < 1 || v > 6) fail(st, "invalid log level %d", v);
    else LOCKED(l->level = v);
    release(l);
}

API RustBuffer PREFIX(fn_method_logger_current_level)(Logger *l, RustCallStatus *st) {
    (void)st;
    RustBuffer b = enum_buffer(l->level);
    release(l);
    return b;
}

/* Lines are written through at once, so there is nothing held back to flush. */
API void PREFIX(fn_method_logger_flush)(Logger *l, RustCallStatus *st) { (void)st; release(l); }

API RustBuffer PREFIX(fn_method_logger_logger_id)(Logger *l, RustCallStatus *st) {
    (void)st;
    RustBuffer b = buf_from(l->id, strlen(l->id));
    release(l);
    return b;
}

/* ---- logger factory (one per process) ---- */

typedef struct { Obj obj; Entry *loggers; } LoggerFactory;

static void never_destroy(Obj *o) { o->refs = 1; }
static LoggerFactory logger_factory = { { 1, never_destroy }, NULL };

API void *PREFIX(fn_func_logger_factory_instance)(RustCallStatus *st) { (void)st; return retain(&logger_factory); }
API void *PREFIX(fn_clone_loggerfactory)(LoggerFactory *f, RustCallStatus *st) { (void)st; return retain(f); }
API void PREFIX(fn_free_loggerfactory)(LoggerFactory *f, RustCallStatus *st) { (void)st; release(f); }

API void *PREFIX(fn_method_loggerfactory_get_or_create)(LoggerFactory *f, RustBuffer id_buf, RustBuffer context, RustCallStatus *st) {
    char *id = take_string(id_buf);
    Logger *result = NULL;
    pthread_mutex_lock(&lock);
    Logger *l = (Logger *)registry_find(f->loggers, id);
    if (l) {
        result = retain(l);
    } else {
        /* LoggerContext: logDirectory, fileNamePrefix, minimumLevel, fileSizeLimitBytes,
           enrichmentProperties, retainedFileCountLimit, enableConsoleOutput */
        Reader r = reader(context);
        char *dir = rd_string(&r), *prefix = rd_string(&r);
        int level = (int)rd_uint(&r, 4);
        rd_uint(&r, 8);
        int32_t count = (int32_t)rd_uint(&r, 4);
        for (int32_t i = 0; i < count && !r.bad; i++) { free(rd_string(&r)); free(rd_string(&r)); }
        rd_uint(&r, 4);
        int console = (int)rd_uint(&r, 1);
        if (r.bad || level < 1 || level > 6) {
            fail(st, "malformed logger context for '%s'", id);
        } else if (make_dirs(dir) != 0) {
            fail(st, "cannot create log directory '%s': %s", dir, strerror(errno));
        } else {
            l = calloc(1, sizeof *l);
            l->obj.refs = 1;
            l->obj.destroy = logger_destroy;
            l->id = strdup(id);
            l->dir = dir; l->prefix = prefix; dir = prefix = NULL;
            l->level = level;
            l->console = console;
            registry_add(&f->loggers, id, &l->obj);
            result = retain(l);
        }
        free(dir); free(prefix);
    }
    pthread_mutex_unlock(&lock);
    buf_free(context);
    free(id);
    release(f);
    return result;
}

/* The object registered under the id, as an optional handle holding a new reference. */
static RustBuffer registry_get(Entry **head, RustBuffer id_buf) {
    char *id = take_string(id_buf);
    RustBuffer b;
    LOCKED(Obj *o = registry_find(*head, id); b = optional_handle(o ? retain(o) : NULL));
    free(id);
    return b;
}

static void drop_entries(Entry *e, void (*close)(Obj *)) {
    while (e) {
        Entry *next = e->next;
        if (close) close(e->obj);
        release(e->obj);
        free(e->id);
        free(e);
        e = next;
    }
}

/* Drops the entry registered under the id, closing its object first when close is given. */
static void registry_dispose(Entry **head, RustBuffer id_buf, void (*close)(Obj *)) {
    char *id = take_string(id_buf);
    LOCKED(drop_entries(registry_take(head, id), close));
    free(id);
}

API RustBuffer PREFIX(fn_method_loggerfactory_get)(LoggerFactory *f, RustBuffer id_buf, RustCallStatus *st) {
    (void)st;
    RustBuffer b = registry_get(&f->loggers, id_buf);
    release(f);
    return b;
}

API void PREFIX(fn_method_loggerfactory_dispose)(LoggerFactory *f, RustBuffer id_buf, RustCallStatus *st) {
    (void)st;
    registry_dispose(&f->loggers, id_buf, NULL);
    release(f);
}

API void PREFIX(fn_method_loggerfactory_dispose_all)(LoggerFactory *f, RustCallStatus *st) {
    (void)st;
    LOCKED(drop_entries(registry_take(&f->loggers, NULL), NULL));
    release(f);
}

/* ---- metrics recorder ---- */

static const char *OUTCOME_NAMES[] = { "-", "Success", "Error", "Fault" };
static const char *UNIT_NAMES[] = { "?", "Count", "Milliseconds", "Bytes", "Percent" };

typedef struct {
    Obj obj;
    char *id, *dir, *prefix, *service, *connection;
    int64_t max_buffered;
    char **lines;
    int64_t count;
} Recorder;

static void recorder_flush(Obj *o) {
    Recorder *r = (Recorder *)o;
    if (r->count == 0) return;
    char path[4096];
    snprintf(path, sizeof path, "%s/%smetrics.log", r->dir, r->prefix);
    FILE *f = fopen(path, "a");
    for (int64_t i = 0; i < r->count; i++) {
        if (f) fputs(r->lines[i], f);
        free(r->lines[i]);
    }
    if (f) fclose(f);
    r->count = 0;
}

static void recorder_destroy(Obj *o) {
    Recorder *r = (Recorder *)o;
    recorder_flush(o);
    free(r->lines); free(r->id); free(r->dir); free(r->prefix); free(r->service); free(r->connection); free(r);
}

/* Appends a "k=v,k=v" rendering of an encoded map to out. */
static void render_dimensions(Reader *rd, char *out, size_t n) {
    int32_t count = (int32_t)rd_uint(rd, 4);
    for (int32_t i = 0; i < count && !rd->bad; i++) {
        char *k = rd_string(rd), *v = rd_string(rd);
        size_t used = strlen(out);
        snprintf(out + used, n - used, "%s%s=%s", used ? "," : "", k, v);
        free(k); free(v);
    }
}

/* Records one metric line. dimensions is an optional map; it is consumed, as is name. */
static void recorder_emit(Recorder *r, const char *type, const char *name, const char *value,
                          const char *detail, RustBuffer *dimensions, const char *extra, RustCallStatus *st) {
    char dims[2048] = "";
    if (extra) snprintf(dims, sizeof dims, "%s", extra);
    if (dimensions) {
        Reader rd = reader(*dimensions);
        if (rd_uint(&rd, 1)) render_dimensions(&rd, dims, sizeof dims);
        buf_free(*dimensions);
        if (rd.bad) { fail(st, "malformed dimensions for metric '%s'", name); return; }
    }
    char stamp[48];
    now_text(stamp, sizeof stamp, "%Y-%m-%dT%H:%M:%S");
    pthread_mutex_lock(&lock);
    size_t n = strlen(stamp) + strlen(r->service) + strlen(type) + strlen(name) + strlen(value) + strlen(detail)
             + strlen(dims) + (r->connection ? strlen(r->connection) : 0) + 16;
    char *line = malloc(n);
    snprintf(line, n, "%s %s %s %s %s %s %s%s%s\n", stamp, r->service, type, name, value, detail, dims,
             r->connection && dims[0] ? "," : "", r->connection ? r->connection : "");
    r->lines = realloc(r->lines, sizeof(char *) * (size_t)(r->count + 1));
    r->lines[r->count++] = line;
    if (r->max_buffered > 0 && r->count >= r->max_buffered) recorder_flush(&r->obj);
    pthread_mutex_unlock(&lock);
}

/* An optional outcome: tag byte, then the enum value. Consumes the buffer. */
static int take_optional_outcome(RustBuffer b) {
    Reader rd = reader(b);
    int v = rd_uint(&rd, 1) ? (int)rd_uint(&rd, 4) : 0;
    buf_free(b);
    return (rd.bad || v < 0 || v > 3) ? 0 : v;
}

API void *PREFIX(fn_clone_metricsrecorder)(Recorder *r, RustCallStatus *st) { (void)st; return retain(r); }
API void PREFIX(fn_free_metricsrecorder)(Recorder *r, RustCallStatus *st) { (void)st; release(r); }

API void PREFIX(fn_method_metricsrecorder_emit_counter)(Recorder *r, RustBuffer name_buf, int64_t value, RustBuffer dimensions, RustCallStatus *st) {
    char *name = take_string(name_buf), text[32];
    snprintf(text, sizeof text, "%lld", (long long)value);
    recorder_emit(r, "Counter", name, text, "Count", &dimensions, NULL, st);
    free(name);
    release(r);
}

API void PREFIX(fn_method_metricsrecorder_emit_event)(Recorder *r, RustBuffer name_buf, RustBuffer outcome, RustBuffer dimensions, RustCallStatus *st) {
    char *name = take_string(name_buf);
    recorder_emit(r, "Event", name, "1", OUTCOME_NAMES[take_optional_outcome(outcome)], &dimensions, NULL, st);
    free(name);
    release(r);
}

API void PREFIX(fn_method_metricsrecorder_emit_gauge)(Recorder *r, RustBuffer name_buf, double value, RustBuffer unit, RustBuffer dimensions, RustCallStatus *st) {
    char *name = take_string(name_buf), text[64];
    int u = take_enum(unit);
    snprintf(text, sizeof text, "%g", value);
    recorder_emit(r, "Gauge", name, text, UNIT_NAMES[u >= 1 && u <= 4 ? u : 0], &dimensions, NULL, st);
    free(name);
    release(r);
}

API void PREFIX(fn_method_metricsrecorder_emit_timer)(Recorder *r, RustBuffer name_buf, double duration_ms, RustBuffer outcome, RustBuffer dimensions, RustCallStatus *st) {
    char *name = take_string(name_buf), text[64];
    snprintf(text, sizeof text, "%.3fms", duration_ms);
    recorder_emit(r, "Timer", name, text, OUTCOME_NAMES[take_optional_outcome(outcome)], &dimensions, NULL, st);
    free(name);
    release(r);
}

API void PREFIX(fn_method_metricsrecorder_flush)(Recorder *r, RustCallStatus *st) {
    (void)st;
    LOCKED(recorder_flush(&r->obj));
    release(r);
}

API RustBuffer PREFIX(fn_method_metricsrecorder_recorder_id)(Recorder *r, RustCallStatus *st) {
    (void)st;
    RustBuffer b = buf_from(r->id, strlen(r->id));
    release(r);
    return b;
}

API void PREFIX(fn_method_metricsrecorder_set_connection)(Recorder *r, RustBuffer connection, RustCallStatus *st) {
    /* ConnectionInfo: resourceId, sessionId, protocol, transportType, ipVersion */
    Reader rd = reader(connection);
    char *f[5];
    for (int i = 0; i < 5; i++) f[i] = rd_string(&rd);
    if (rd.bad) {
        fail(st, "malformed connection info");
    } else {
        size_t n = strlen(f[0]) + strlen(f[1]) + strlen(f[2]) + strlen(f[3]) + strlen(f[4]) + 80;
        char *text = malloc(n);
        snprintf(text, n, "resourceId=%s,sessionId=%s,protocol=%s,transportType=%s,ipVersion=%s", f[0], f[1], f[2], f[3], f[4]);
        LOCKED(free(r->connection); r->connection = text);
    }
    for (int i = 0; i < 5; i++) free(f[i]);
    buf_free(connection);
    release(r);
}

API void PREFIX(fn_method_metricsrecorder_clear_connection)(Recorder *r, RustCallStatus *st) {
    (void)st;
    LOCKED(free(r->connection); r->connection = NULL);
    release(r);
}

/* ---- timer handle ---- */

typedef struct {
    Obj obj;
    Recorder *recorder;
    char *name;
    char dims[1024];
    int outcome, stopped, paused;
    double elapsed_ms, started_ms;
} Timer;

static double monotonic_ms(void) {
    struct timespec ts;
    clock_gettime(CLOCK_MONOTONIC, &ts);
    return ts.tv_sec * 1000.0 + ts.tv_nsec / 1e6;
}

static void timer_destroy(Obj *o) {
    Timer *t = (Timer *)o;
    release(t->recorder);
    free(t->name);
    free(t);
}

API void *PREFIX(fn_method_metricsrecorder_start_timer)(Recorder *r, RustBuffer name_buf, RustCallStatus *st) {
    (void)st;
    Timer *t = calloc(1, sizeof *t);
    t->obj.refs = 1;
    t->obj.destroy = timer_destroy;
    t->recorder = r; /* keeps the reference this call was given */
    t->name = take_string(name_buf);
    t->started_ms = monotonic_ms();
    return t;
}

API void *PREFIX(fn_clone_timerhandle)(Timer *t, RustCallStatus *st) { (void)st; return retain(t); }
API void PREFIX(fn_free_timerhandle)(Timer *t, RustCallStatus *st) { (void)st; release(t); }

API void PREFIX(fn_method_timerhandle_add_dimension)(Timer *t, RustBuffer key, RustBuffer value, RustCallStatus *st) {
    (void)st;
    char *k = take_string(key), *v = take_string(value);
    pthread_mutex_lock(&lock);
    size_t used = strlen(t->dims);
    snprintf(t->dims + used, sizeof t->dims - used, "%s%s=%s", used ? "," : "", k, v);
    pthread_mutex_unlock(&lock);
    free(k); free(v);
    release(t);
}

API void PREFIX(fn_method_timerhandle_pause)(Timer *t, RustCallStatus *st) {
    (void)st;
    LOCKED(if (!t->paused && !t->stopped) { t->elapsed_ms += monotonic_ms() - t->started_ms; t->paused = 1; });
    release(t);
}

API void PREFIX(fn_method_timerhandle_resume)(Timer *t, RustCallStatus *st) {
    (void)st;
    LOCKED(if (t->paused && !t->stopped) { t->started_ms = monotonic_ms(); t->paused = 0; });
    release(t);
}

API void PREFIX(fn_method_timerhandle_set_outcome)(Timer *t, RustBuffer outcome, RustCallStatus *st) {
    int v = take_enum(outcome);
    if (v < 1 || v > 3) fail(st, "invalid metric outcome %d", v);
    else LOCKED(t->outcome = v);
    release(t);
}

/* Emits the timer once; later calls do nothing. */
API void PREFIX(fn_method_timerhandle_stop_and_emit)(Timer *t, RustCallStatus *st) {
    pthread_mutex_lock(&lock);
    if (!t->stopped) {
        t->stopped = 1;
        if (!t->paused) t->elapsed_ms += monotonic_ms() - t->started_ms;
        char text[64];
        snprintf(text, sizeof text, "%.3fms", t->elapsed_ms);
        recorder_emit(t->recorder, "Timer", t->name, text, OUTCOME_NAMES[t->outcome], NULL, t->dims[0] ? t->dims : NULL, st);
    }
    pthread_mutex_unlock(&lock);
    release(t);
}

/* ---- metrics manager (one per process) ---- */

typedef struct { Obj obj; Entry *recorders; } MetricsManager;
static MetricsManager metrics_manager = { { 1, never_destroy }, NULL };

API void *PREFIX(fn_func_metrics_manager_instance)(RustCallStatus *st) { (void)st; return retain(&metrics_manager); }
API void *PREFIX(fn_clone_metricsmanager)(MetricsManager *m, RustCallStatus *st) { (void)st; return retain(m); }
API void PREFIX(fn_free_metricsmanager)(MetricsManager *m, RustCallStatus *st) { (void)st; release(m); }

API void *PREFIX(fn_method_metricsmanager_get_or_create)(MetricsManager *m, RustBuffer id_buf, RustBuffer context, RustCallStatus *st) {
    char *id = take_string(id_buf);
    Recorder *result = NULL;
    pthread_mutex_lock(&lock);
    Recorder *r = (Recorder *)registry_find(m->recorders, id);
    if (r) {
        result = retain(r);
    } else {
        /* MetricsRecorderContext: metricsDirectory, serviceType, fileNamePrefix, flushIntervalSeconds,
           maxBufferedMetrics, deviceId, deviceUserId, appLaunchId, appSessionLaunchId?, clientInfo */
        Reader rd = reader(context);
        char *dir = rd_string(&rd), *service = rd_string(&rd), *prefix = rd_string(&rd);
        rd_uint(&rd, 8);
        int64_t max_buffered = (int64_t)rd_uint(&rd, 8);
        for (int i = 0; i < 3; i++) free(rd_string(&rd));
        if (rd_uint(&rd, 1)) free(rd_string(&rd));
        for (int i = 0; i < 4; i++) free(rd_string(&rd));
        if (rd.bad) {
            fail(st, "malformed metrics recorder context for '%s'", id);
        } else if (make_dirs(dir) != 0) {
            fail(st, "cannot create metrics directory '%s': %s", dir, strerror(errno));
        } else {
            r = calloc(1, sizeof *r);
            r->obj.refs = 1;
            r->obj.destroy = recorder_destroy;
            r->id = strdup(id);
            r->dir = dir; r->prefix = prefix; r->service = service; dir = prefix = service = NULL;
            r->max_buffered = max_buffered;
            registry_add(&m->recorders, id, &r->obj);
            result = retain(r);
        }
        free(dir); free(prefix); free(service);
    }
    pthread_mutex_unlock(&lock);
    buf_free(context);
    free(id);
    release(m);
    return result;
}

API RustBuffer PREFIX(fn_method_metricsmanager_get)(MetricsManager *m, RustBuffer id_buf, RustCallStatus *st) {
    (void)st;
    RustBuffer b = registry_get(&m->recorders, id_buf);
    release(m);
    return b;
}

API void PREFIX(fn_method_metricsmanager_dispose)(MetricsManager *m, RustBuffer id_buf, RustCallStatus *st) {
    (void)st;
    registry_dispose(&m->recorders, id_buf, recorder_flush);
    release(m);
}

API void PREFIX(fn_method_metricsmanager_dispose_all)(MetricsManager *m, RustCallStatus *st) {
    (void)st;
    LOCKED(drop_entries(registry_take(&m->recorders, NULL), recorder_flush));
    release(m);
}

API void PREFIX(fn_method_metricsmanager_flush_all)(MetricsManager *m, RustCallStatus *st) {
    (void)st;
    LOCKED(for (Entry *e = m->recorders; e; e = e->next) recorder_flush(e->obj));
    release(m);
}

/* ---- contract checksums the bindings verify on load ---- */

#define CHECKSUM(name, value) API uint16_t PREFIX(checksum_##name)(void) { return value; }
CHECKSUM(func_logger_factory_instance, 45719)
CHECKSUM(func_metrics_manager_instance, 26661)
CHECKSUM(method_logger_change_level, 64111)
CHECKSUM(method_logger_current_level, 11085)
CHECKSUM(method_logger_debug, 40718)
CHECKSUM(method_logger_error, 59517)
CHECKSUM(method_logger_fatal, 43929)
CHECKSUM(method_logger_flush, 64521)
CHECKSUM(method_logger_info, 21308)
CHECKSUM(method_logger_logger_id, 56629)
CHECKSUM(method_logger_verbose, 50070)
CHECKSUM(method_logger_warning, 38695)
CHECKSUM(method_loggerfactory_dispose, 23577)
CHECKSUM(method_loggerfactory_dispose_all, 15391)
CHECKSUM(method_loggerfactory_get, 65226)
CHECKSUM(method_loggerfactory_get_or_create, 4715)
CHECKSUM(method_metricsmanager_dispose, 13069)
CHECKSUM(method_metricsmanager_dispose_all, 18189)
CHECKSUM(method_metricsmanager_flush_all, 43145)
CHECKSUM(method_metricsmanager_get, 38351)
CHECKSUM(method_metricsmanager_get_or_create, 46452)
CHECKSUM(method_metricsrecorder_clear_connection, 15728)
CHECKSUM(method_metricsrecorder_emit_counter, 11204)
CHECKSUM(method_metricsrecorder_emit_event, 28656)
CHECKSUM(method_metricsrecorder_emit_gauge, 28693)
CHECKSUM(method_metricsrecorder_emit_timer, 20550)
CHECKSUM(method_metricsrecorder_flush, 14877)
CHECKSUM(method_metricsrecorder_recorder_id, 37429)
CHECKSUM(method_metricsrecorder_set_connection, 14588)
CHECKSUM(method_metricsrecorder_start_timer, 33344)
CHECKSUM(method_timerhandle_add_dimension, 23289)
CHECKSUM(method_timerhandle_pause, 65328)
CHECKSUM(method_timerhandle_resume, 6339)
CHECKSUM(method_timerhandle_set_outcome, 40454)
CHECKSUM(method_timerhandle_stop_and_emit, 23845)
