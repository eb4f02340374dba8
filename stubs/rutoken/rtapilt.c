/*
 * rtapilt.c - STAND-IN for the Rutoken device and its driver library rtAPIlt.dll.
 *
 * This is not the vendor driver and talks to no hardware.  It exports the functions that
 * EvmeDex/src/PInvoke/RutokenApi/Api.cs and Handles.cs declare, under the same entry
 * point names, and keeps readers and tokens as folders:
 *
 *   $RUTOKEN_STUB_DIR (default ~/.rutoken-stub)
 *     readers/<reader name>/            a reader
 *       token/                          present = a token is inserted
 *         .label .id .pin .tries        label, id, user PIN (default 12345678), tries left
 *         F004.0000/                    root directory of vendor F004, product 0000 (hex)
 *           0042                        file 0x0042 (= 66), its size is the file size
 *           0042.private                marks file 0042 private (login needed to open/read)
 *           0100/                       subdirectory 0x0100
 *
 * Reading public objects needs no login; creating, writing and deleting need rtlLoginToken.
 * A wrong PIN answers E_RTL_WRONG_PIN and uses up one of 10 tries; with none left the token
 * answers E_RTL_DO_BLOCKED.  A right PIN restores the tries (removes .tries).
 */
#define _POSIX_C_SOURCE 200809L
#include <dirent.h>
#include <errno.h>
#include <fcntl.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <unistd.h>

#define EXPORT __attribute__((visibility("default")))

#define S_OK 0
#define E_RTL_WRONG_PIN ((int)0x81116300u)
#define E_RTL_WRONG_LENGTH ((int)0x81116700u)
#define E_RTL_NOTLOGGEDIN ((int)0x81116982u)
#define E_RTL_DO_BLOCKED ((int)0x81116983u)
#define E_RTL_BAD_CONDITIONS ((int)0x81116985u)
#define E_RTL_FILE_NOT_FOUND ((int)0x81116A82u)
#define E_RTL_FILE_ALREADY_EXISTS ((int)0x81116A89u)
#define E_RTL_WRONG_OFFSET ((int)0x81116B00u)
#define E_RTL_WRONG_OUTPUT_BUFFER_LENGTH ((int)0x81116C00u)
#define E_RTL_PROTOCOL_ERROR ((int)0x81116F83u)
#define E_POINTER ((int)0x80004003u)
#define E_INVALIDARG ((int)0x80070057u)
#define E_INSUFFICIENT_BUFFER ((int)0x8007007Au)
#define ERROR_NO_MORE_ITEMS ((int)0x80070103u)
#define SCARD_W_REMOVED_CARD ((int)0x80100069u)

#define DEFAULT_PIN "12345678" /* Config.DefaultRutokenUserPinCode */
#define MAX_TRIES 10
#define MAX_PATH 260

/* Layouts as Api.cs marshals them: ByValTStr of 260 UTF-16 chars + one-byte CK_BBOOL; packed 8 bytes. */
typedef struct { uint16_t szReaderName[MAX_PATH]; uint8_t bTokenPresent; } RTL_READER_INFO;
#pragma pack(push, 1)
typedef struct { uint16_t wName; uint32_t isPrivate; uint16_t wSize; } RTL_ENTRY_INFO; /* RTL_DIR_INFO, RTL_FILE_INFO */
#pragma pack(pop)

typedef struct { int refs, logged_in; char *path, *reader; } token_t;  /* bound token */
typedef struct { token_t *tok; char *path; uint16_t name; } node_t;     /* directory or file */
typedef struct { char *path, **names; int count, pos; } enum_t;          /* readers, dirs, files */

static char *join(const char *a, const char *b)
{
    char *p = malloc(strlen(a) + strlen(b) + 2);
    sprintf(p, "%s/%s", a, b);
    return p;
}

static char *entry_path(const char *dir, uint16_t name)
{
    char n[8];
    snprintf(n, sizeof n, "%04X", name);
    return join(dir, n);
}

static char *readers_dir(void)
{
    const char *d = getenv("RUTOKEN_STUB_DIR"), *home = getenv("HOME");
    char *base = d && *d ? strdup(d) : join(home ? home : ".", ".rutoken-stub");
    char *r = join(base, "readers");
    free(base);
    return r;
}

static int is_kind(const char *p, mode_t kind)
{
    struct stat st;
    return stat(p, &st) == 0 && (st.st_mode & S_IFMT) == kind;
}
#define is_dir(p) is_kind(p, S_IFDIR)
#define is_reg(p) is_kind(p, S_IFREG)

static int exists(const char *p)
{
    struct stat st;
    return stat(p, &st) == 0;
}

/* Reads a small text file, dropping trailing line breaks and blanks; -1 if there is none. */
static int read_text(const char *dir, const char *file, char *buf, size_t n)
{
    char *p = join(dir, file);
    FILE *f = fopen(p, "r");
    free(p);
    if (!f)
        return -1;
    size_t len = fread(buf, 1, n - 1, f);
    fclose(f);
    while (len && strchr("\r\n \t", buf[len - 1]))
        len--;
    buf[len] = 0;
    return (int)len;
}

static void write_text(const char *dir, const char *file, const char *text)
{
    char *p = join(dir, file);
    FILE *f = fopen(p, "w");
    if (f) {
        fputs(text, f);
        fclose(f);
    }
    free(p);
}

static void u16to8(const uint16_t *s, char *d, size_t n)
{
    static const unsigned char lead[] = { 0, 0, 0xC0, 0xE0, 0xF0 };
    size_t o = 0;
    for (; *s; s++) {
        uint32_t c = *s;
        if (c >= 0xD800 && c < 0xDC00 && s[1] >= 0xDC00 && s[1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (*++s - 0xDC00);
        int k = c < 0x80 ? 1 : c < 0x800 ? 2 : c < 0x10000 ? 3 : 4;
        if (o + k >= n)
            break;
        d[o++] = (char)(k == 1 ? c : lead[k] | (c >> (6 * (k - 1))));
        for (int i = k - 2; i >= 0; i--)
            d[o++] = (char)(0x80 | ((c >> (6 * i)) & 0x3F));
    }
    d[o] = 0;
}

static void u8to16(const char *s8, uint16_t *d, size_t n)
{
    const unsigned char *s = (const unsigned char *)s8;
    size_t o = 0;
    while (*s) {
        uint32_t c = *s++;
        int k = c >= 0xF0 ? 3 : c >= 0xE0 ? 2 : c >= 0xC0 ? 1 : 0;
        if (k)
            c &= 0x3F >> k;
        while (k-- > 0 && (*s & 0xC0) == 0x80)
            c = c << 6 | (*s++ & 0x3F);
        if (o + (c >= 0x10000) + 1 >= n)
            break;
        if (c >= 0x10000) {
            d[o++] = (uint16_t)(0xD800 + ((c - 0x10000) >> 10));
            c = 0xDC00 + (c & 0x3FF);
        }
        d[o++] = (uint16_t)c;
    }
    d[o] = 0;
}

/* An object name on the token is exactly four upper-case hex digits. */
static int hexname(const char *s, uint16_t *v)
{
    if (strlen(s) != 4 || strspn(s, "0123456789ABCDEF") != 4)
        return 0;
    *v = (uint16_t)strtoul(s, NULL, 16);
    return 1;
}

static int by_name(const void *a, const void *b)
{
    return strcmp(*(char *const *)a, *(char *const *)b);
}

/* Snapshot of a folder: kind 0 = readers (visible folders), 1 = token directories, 2 = token files. */
static enum_t *enum_new(const char *path, int kind)
{
    enum_t *e = calloc(1, sizeof *e);
    DIR *d = opendir(path);
    struct dirent *de;
    uint16_t v;
    e->path = strdup(path);
    while (d && (de = readdir(d))) {
        char *p = join(path, de->d_name);
        int ok = kind == 0 ? de->d_name[0] != '.' && is_dir(p)
                           : hexname(de->d_name, &v) && (kind == 1 ? is_dir(p) : is_reg(p));
        free(p);
        if (!ok)
            continue;
        e->names = realloc(e->names, (e->count + 1) * sizeof *e->names);
        e->names[e->count++] = strdup(de->d_name);
    }
    if (d)
        closedir(d);
    if (e->count)
        qsort(e->names, e->count, sizeof *e->names, by_name);
    return e;
}

static int enum_free(enum_t *e)
{
    for (int i = 0; e && i < e->count; i++)
        free(e->names[i]);
    if (e) {
        free(e->names);
        free(e->path);
        free(e);
    }
    return S_OK;
}

static void tok_unref(token_t *t)
{
    if (__atomic_sub_fetch(&t->refs, 1, __ATOMIC_ACQ_REL) == 0) {
        free(t->path);
        free(t->reader);
        free(t);
    }
}

static node_t *node_new(token_t *t, char *path, uint16_t name)
{
    node_t *n = malloc(sizeof *n);
    __atomic_add_fetch(&t->refs, 1, __ATOMIC_ACQ_REL);
    n->tok = t;
    n->path = path;
    n->name = name;
    return n;
}

static int node_free(node_t *n)
{
    if (n) {
        tok_unref(n->tok);
        free(n->path);
        free(n);
    }
    return S_OK;
}

static int io_error(void)
{
    return errno == ENOENT ? E_RTL_FILE_NOT_FOUND : E_RTL_PROTOCOL_ERROR;
}

/* A private file FFFF has a marker FFFF.private beside it. */
static char *marker(const char *path)
{
    char *m = malloc(strlen(path) + 9);
    sprintf(m, "%s.private", path);
    return m;
}

static int is_private(const node_t *f)
{
    char *m = marker(f->path);
    int r = exists(m);
    free(m);
    return r;
}

#define CHECK_TOKEN(t) if (!is_dir((t)->path)) return SCARD_W_REMOVED_CARD
#define CHECK_LOGIN(t) if (!(t)->logged_in) return E_RTL_NOTLOGGEDIN

/* ---- readers ---- */

EXPORT int rtlOpenReadersEnum(enum_t **ph)
{
    char *r = readers_dir();
    *ph = enum_new(r, 0);
    free(r);
    return S_OK;
}

EXPORT int rtlGetNextReader_W(enum_t *e, RTL_READER_INFO *info)
{
    if (e->pos >= e->count)
        return ERROR_NO_MORE_ITEMS;
    const char *name = e->names[e->pos++];
    char *reader = join(e->path, name), *token = join(reader, "token");
    memset(info, 0, sizeof *info);
    u8to16(name, info->szReaderName, MAX_PATH);
    info->bTokenPresent = is_dir(token);
    free(reader);
    free(token);
    return S_OK;
}

EXPORT int rtlCloseReadersEnum(enum_t *e) { return enum_free(e); }

/* ---- token ---- */

EXPORT int rtlBindToken_W(token_t **ph, const uint16_t *reader)
{
    char name[4 * MAX_PATH];
    *ph = NULL;
    if (!reader || !*reader)
        return E_INVALIDARG;
    u16to8(reader, name, sizeof name);
    char *readers = readers_dir(), *rd = join(readers, name), *path = join(rd, "token");
    int hr = !is_dir(rd) ? E_INVALIDARG : !is_dir(path) ? SCARD_W_REMOVED_CARD : S_OK;
    free(readers);
    free(rd);
    if (hr != S_OK) {
        free(path);
        return hr;
    }
    token_t *t = calloc(1, sizeof *t);
    t->refs = 1;
    t->path = path;
    t->reader = strdup(name);
    *ph = t;
    return S_OK;
}

EXPORT int rtlUnbindToken(token_t *t)
{
    if (t)
        tok_unref(t);
    return S_OK;
}

EXPORT int rtlLoginToken_W(token_t *t, const uint16_t *pin16)
{
    char pin[256], want[256], tries_text[16];
    CHECK_TOKEN(t);
    if (!pin16)
        return E_INVALIDARG;
    u16to8(pin16, pin, sizeof pin);
    if (read_text(t->path, ".pin", want, sizeof want) < 0)
        strcpy(want, DEFAULT_PIN);
    int tries = read_text(t->path, ".tries", tries_text, sizeof tries_text) < 0 ? MAX_TRIES : atoi(tries_text);
    if (tries <= 0)
        return E_RTL_DO_BLOCKED;
    if (strcmp(pin, want) != 0) {
        snprintf(tries_text, sizeof tries_text, "%d\n", tries - 1);
        write_text(t->path, ".tries", tries_text);
        t->logged_in = 0;
        return E_RTL_WRONG_PIN;
    }
    char *p = join(t->path, ".tries");
    unlink(p);
    free(p);
    t->logged_in = 1;
    return S_OK;
}

EXPORT int rtlLogoutToken(token_t *t)
{
    t->logged_in = 0;
    return S_OK;
}

/* Label and id: a NULL buffer asks for the size (with the NUL); a short buffer gets E_INSUFFICIENT_BUFFER. */
static int get_text(token_t *t, const char *file, const char *fallback, char *buf, int *plen)
{
    char v[256];
    CHECK_TOKEN(t);
    if (!plen)
        return E_POINTER;
    if (read_text(t->path, file, v, sizeof v) < 0)
        snprintf(v, sizeof v, "%s", fallback);
    int need = (int)strlen(v) + 1, have = *plen;
    *plen = need;
    if (!buf)
        return S_OK;
    if (have < need)
        return E_INSUFFICIENT_BUFFER;
    memcpy(buf, v, need);
    return S_OK;
}

EXPORT int rtlGetTokenLabel_A(token_t *t, char *label, int *plen)
{
    return get_text(t, ".label", "", label, plen);
}

EXPORT int rtlGetTokenID_A(token_t *t, char *id, int *plen)
{
    /* Without an .id file the serial is a hash of the reader name, stable between runs. */
    char serial[16];
    uint32_t h = 2166136261u;
    for (const char *s = t->reader; *s; s++)
        h = (h ^ (unsigned char)*s) * 16777619u;
    snprintf(serial, sizeof serial, "%08X", h);
    return get_text(t, ".id", serial, id, plen);
}

/* ---- directories ---- */

/* Opens the root directory of a vendor/product, creating it when the user is logged in. */
EXPORT int rtlOpenRootDir(node_t **ph, token_t *t, uint16_t vendor, uint16_t product)
{
    char name[16];
    *ph = NULL;
    CHECK_TOKEN(t);
    snprintf(name, sizeof name, "%04X.%04X", vendor, product);
    char *path = join(t->path, name);
    int hr = is_dir(path) ? S_OK : !t->logged_in ? E_RTL_NOTLOGGEDIN : mkdir(path, 0777) ? io_error() : S_OK;
    if (hr != S_OK) {
        free(path);
        return hr;
    }
    *ph = node_new(t, path, product);
    return S_OK;
}

EXPORT int rtlCreateDir(node_t **ph, node_t *parent, uint16_t name, int isPrivateNotUsed)
{
    (void)isPrivateNotUsed;
    *ph = NULL;
    CHECK_TOKEN(parent->tok);
    CHECK_LOGIN(parent->tok);
    char *path = entry_path(parent->path, name);
    int hr = exists(path) ? E_RTL_FILE_ALREADY_EXISTS : mkdir(path, 0777) ? io_error() : S_OK;
    if (hr != S_OK) {
        free(path);
        return hr;
    }
    *ph = node_new(parent->tok, path, name);
    return S_OK;
}

EXPORT int rtlOpenDir(node_t **ph, uint16_t name, node_t *parent)
{
    *ph = NULL;
    CHECK_TOKEN(parent->tok);
    char *path = entry_path(parent->path, name);
    if (!is_dir(path)) {
        free(path);
        return E_RTL_FILE_NOT_FOUND;
    }
    *ph = node_new(parent->tok, path, name);
    return S_OK;
}

EXPORT int rtlGetDirInfo(node_t *d, RTL_ENTRY_INFO *info)
{
    CHECK_TOKEN(d->tok);
    if (!is_dir(d->path))
        return E_RTL_FILE_NOT_FOUND;
    memset(info, 0, sizeof *info);
    info->wName = d->name;
    return S_OK;
}

/* Like the device, only an empty directory can be deleted. */
EXPORT int rtlDeleteDir(node_t *d)
{
    CHECK_TOKEN(d->tok);
    CHECK_LOGIN(d->tok);
    if (rmdir(d->path) == 0)
        return S_OK;
    return errno == ENOTEMPTY || errno == EEXIST ? E_RTL_BAD_CONDITIONS : io_error();
}

EXPORT int rtlCloseDir(node_t *d) { return node_free(d); }

static int open_enum(enum_t **ph, node_t *dir, int kind)
{
    *ph = NULL;
    CHECK_TOKEN(dir->tok);
    if (!is_dir(dir->path))
        return E_RTL_FILE_NOT_FOUND;
    *ph = enum_new(dir->path, kind);
    return S_OK;
}

EXPORT int rtlOpenDirEnum(enum_t **ph, node_t *parent) { return open_enum(ph, parent, 1); }

EXPORT int rtlGetNextDir(enum_t *e, RTL_ENTRY_INFO *info)
{
    if (e->pos >= e->count)
        return ERROR_NO_MORE_ITEMS;
    memset(info, 0, sizeof *info);
    hexname(e->names[e->pos++], &info->wName);
    return S_OK;
}

EXPORT int rtlCloseDirEnum(enum_t *e) { return enum_free(e); }

/* ---- files ---- */

static int file_info(const node_t *f, RTL_ENTRY_INFO *info)
{
    struct stat st;
    if (stat(f->path, &st) != 0 || !S_ISREG(st.st_mode))
        return E_RTL_FILE_NOT_FOUND;
    info->wName = f->name;
    info->isPrivate = (uint32_t)is_private(f);
    info->wSize = (uint16_t)st.st_size;
    return S_OK;
}

EXPORT int rtlOpenFilesEnum(enum_t **ph, node_t *dir) { return open_enum(ph, dir, 2); }

EXPORT int rtlGetNextFile(enum_t *e, RTL_ENTRY_INFO *info)
{
    memset(info, 0, sizeof *info);
    while (e->pos < e->count) {
        node_t f = { NULL, join(e->path, e->names[e->pos]), 0 };
        hexname(e->names[e->pos++], &f.name);
        int hr = file_info(&f, info);
        free(f.path);
        if (hr == S_OK)
            return S_OK;
    }
    return ERROR_NO_MORE_ITEMS;
}

EXPORT int rtlCloseFilesEnum(enum_t *e) { return enum_free(e); }

EXPORT int rtlOpenFile(node_t **ph, node_t *dir, uint16_t name)
{
    *ph = NULL;
    CHECK_TOKEN(dir->tok);
    node_t *f = node_new(dir->tok, entry_path(dir->path, name), name);
    int hr = !is_reg(f->path) ? E_RTL_FILE_NOT_FOUND : is_private(f) && !f->tok->logged_in ? E_RTL_NOTLOGGEDIN : S_OK;
    if (hr != S_OK) {
        node_free(f);
        return hr;
    }
    *ph = f;
    return S_OK;
}

EXPORT int rtlCreateFile(node_t **ph, node_t *dir, uint16_t name, uint16_t size, int isPrivate)
{
    *ph = NULL;
    CHECK_TOKEN(dir->tok);
    CHECK_LOGIN(dir->tok);
    char *path = entry_path(dir->path, name);
    if (exists(path)) {
        free(path);
        return E_RTL_FILE_ALREADY_EXISTS;
    }
    int fd = open(path, O_WRONLY | O_CREAT | O_EXCL, 0666);
    if (fd < 0 || ftruncate(fd, size) != 0) {
        int hr = io_error();
        if (fd >= 0)
            close(fd);
        free(path);
        return hr;
    }
    close(fd);
    if (isPrivate) {
        char *m = marker(path);
        close(open(m, O_WRONLY | O_CREAT, 0666));
        free(m);
    }
    *ph = node_new(dir->tok, path, name);
    return S_OK;
}

EXPORT int rtlGetFileInfo(node_t *f, RTL_ENTRY_INFO *info)
{
    CHECK_TOKEN(f->tok);
    memset(info, 0, sizeof *info);
    return file_info(f, info);
}

/* Checks offset and length against the file size; wLen 0xFFFF on reading means "to the end". */
static int file_range(node_t *f, uint16_t off, uint16_t *len, int reading)
{
    RTL_ENTRY_INFO info;
    CHECK_TOKEN(f->tok);
    if (reading ? is_private(f) && !f->tok->logged_in : !f->tok->logged_in)
        return E_RTL_NOTLOGGEDIN;
    int hr = file_info(f, &info);
    if (hr != S_OK)
        return hr;
    if (off > info.wSize)
        return E_RTL_WRONG_OFFSET;
    if (reading && *len == 0xFFFF)
        *len = (uint16_t)(info.wSize - off);
    return off + *len > info.wSize ? E_RTL_WRONG_LENGTH : S_OK;
}

EXPORT int rtlReadFile(node_t *f, uint16_t off, uint16_t len, unsigned char *data, int dataLen)
{
    int hr = file_range(f, off, &len, 1);
    if (hr != S_OK)
        return hr;
    if (dataLen < len)
        return E_RTL_WRONG_OUTPUT_BUFFER_LENGTH;
    if (len && !data)
        return E_POINTER;
    int fd = open(f->path, O_RDONLY);
    hr = fd < 0 ? io_error() : pread(fd, data, len, off) != len ? E_RTL_PROTOCOL_ERROR : S_OK;
    if (fd >= 0)
        close(fd);
    return hr;
}

EXPORT int rtlWriteFile(node_t *f, uint16_t off, const unsigned char *data, uint16_t len)
{
    int hr = file_range(f, off, &len, 0);
    if (hr != S_OK)
        return hr;
    if (len && !data)
        return E_POINTER;
    int fd = open(f->path, O_WRONLY);
    hr = fd < 0 ? io_error() : pwrite(fd, data, len, off) != len ? E_RTL_PROTOCOL_ERROR : S_OK;
    if (fd >= 0)
        close(fd);
    return hr;
}

EXPORT int rtlDeleteFile(node_t *f)
{
    CHECK_TOKEN(f->tok);
    CHECK_LOGIN(f->tok);
    if (unlink(f->path) != 0)
        return io_error();
    char *m = marker(f->path);
    unlink(m);
    free(m);
    return S_OK;
}

EXPORT int rtlCloseFile(node_t *f) { return node_free(f); }
