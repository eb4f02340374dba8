/*
 * capi.h - STAND-IN for the Windows CryptoAPI (advapi32.dll, crypt32.dll) and its GOST
 * cryptographic provider (CryptoPro CSP): shared conventions of libcapi.so.
 *
 * libcapi.so is not Microsoft's or CryptoPro's code.  It exports, under the same entry point
 * names, the functions that EvmeDex/src/PInvoke/CryptoApi/Api.cs and its handle classes
 * declare; Mono reaches it through the dllmap in EvmeDex/EvmeDex.dll.config.  The GOST
 * work (GOST R 34.10-2001 keys and signatures, GOST R 34.11-94 hashes) is done by libgcrypt.
 *
 *   csp.c    the provider side: contexts, key containers, keys, hashes, signatures,
 *            public key info, CryptSignCertificate/CryptVerifyCertificateSignature,
 *            CryptProtectData/CryptUnprotectData
 *   store.c  certificate stores, certificate contexts, OID info
 *
 * Everything persists under capi_dir(): $CAPI_STUB_DIR, default ~/.capi-stub.
 *
 * Errors: Mono's Marshal.GetLastWin32Error() reads errno after a SetLastError=true call, so a
 * failing function sets errno to the Win32 error code (capi_fail) and returns FALSE/NULL.
 */
#ifndef CAPI_H
#define CAPI_H

#ifndef _GNU_SOURCE
#define _GNU_SOURCE
#endif
#include <errno.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <unistd.h>

#define CAPI_EXPORT __attribute__((visibility("default")))

/* ---- Windows types ---- */
typedef int BOOL;
typedef uint32_t DWORD;
typedef uint8_t BYTE;
typedef uint32_t ALG_ID;
typedef uintptr_t HCRYPTPROV, HCRYPTKEY, HCRYPTHASH;
typedef uint16_t WCHAR;             /* LPWSTR strings from Mono are UTF-16 */
#ifndef TRUE
#define TRUE 1
#define FALSE 0
#endif

typedef struct { DWORD cbData; BYTE *pbData; } CRYPT_DATA_BLOB, CRYPT_INTEGER_BLOB, CRYPT_OBJID_BLOB,
                                               CERT_NAME_BLOB, CRYPT_DER_BLOB;
typedef struct { DWORD cbData; BYTE *pbData; DWORD cUnusedBits; } CRYPT_BIT_BLOB;
typedef struct { char *pszObjId; CRYPT_OBJID_BLOB Parameters; } CRYPT_ALGORITHM_IDENTIFIER;
typedef struct { CRYPT_ALGORITHM_IDENTIFIER Algorithm; CRYPT_BIT_BLOB PublicKey; } CERT_PUBLIC_KEY_INFO;

/* ---- Win32 / CryptoAPI error codes ---- */
#define ERROR_INVALID_HANDLE        6u
#define ERROR_NOT_ENOUGH_MEMORY     8u
#define ERROR_INVALID_DATA          13u
#define ERROR_FILE_NOT_FOUND        2u
#define ERROR_NO_MORE_FILES         18u
#define ERROR_INVALID_PARAMETER     87u
#define ERROR_CALL_NOT_IMPLEMENTED  120u
#define ERROR_MORE_DATA             234u
#define ERROR_NO_MORE_ITEMS         259u
#define NTE_BAD_DATA                0x80090005u
#define NTE_BAD_KEY                 0x80090003u
#define NTE_BAD_HASH                0x80090002u
#define NTE_BAD_SIGNATURE           0x80090006u
#define NTE_BAD_ALGID               0x80090008u
#define NTE_BAD_FLAGS               0x80090009u
#define NTE_BAD_TYPE                0x8009000Au
#define NTE_BAD_KEY_STATE           0x8009000Bu
#define NTE_NO_KEY                  0x8009000Du
#define NTE_NO_MEMORY               0x8009000Eu
#define NTE_EXISTS                  0x8009000Fu
#define NTE_PERM                    0x80090010u
#define NTE_NOT_FOUND               0x80090011u
#define NTE_BAD_UID                 0x80090001u
#define NTE_BAD_PROV_TYPE           0x80090014u
#define NTE_BAD_KEYSET              0x80090016u
#define NTE_PROV_TYPE_NOT_DEF       0x80090017u
#define NTE_KEYSET_NOT_DEF          0x80090019u
#define NTE_BAD_KEYSET_PARAM        0x8009001Fu
#define NTE_FAIL                    0x80090020u
#define CRYPT_E_NOT_FOUND           0x80092004u
#define CRYPT_E_EXISTS              0x80092005u
#define CRYPT_E_ASN1_BADTAG         0x8009310Bu
#define SCARD_W_WRONG_CHV           0x8010006Bu
#define SCARD_E_NO_SUCH_CERTIFICATE 0x8010002Cu

/* ---- shared helpers ---- */

/* Sets errno to a Win32 error code (what Marshal.GetLastWin32Error returns) and answers FALSE. */
static inline BOOL capi_fail(DWORD code) { errno = (int) code; return FALSE; }

/* The stand-in's folder: $CAPI_STUB_DIR, default ~/.capi-stub (not created here). */
static inline const char *capi_dir(void)
{
    static char buf[4096];
    const char *d = getenv("CAPI_STUB_DIR");
    if (d && *d) return d;
    const char *home = getenv("HOME");
    snprintf(buf, sizeof buf, "%s/.capi-stub", home && *home ? home : "/tmp");
    return buf;
}

/* mkdir -p; returns 0 on success. */
static inline int capi_mkdirs(const char *path)
{
    char tmp[4096];
    snprintf(tmp, sizeof tmp, "%s", path);
    for (char *p = tmp + 1; *p; p++)
        if (*p == '/') { *p = 0; mkdir(tmp, 0700); *p = '/'; }
    return mkdir(tmp, 0700) == 0 || errno == EEXIST ? 0 : -1;
}

/* Reads a whole file into a malloc'ed buffer (NUL-terminated beyond *len); NULL if missing. */
static inline BYTE *capi_read_file(const char *path, size_t *len)
{
    FILE *f = fopen(path, "rb");
    if (!f) return NULL;
    fseek(f, 0, SEEK_END);
    long n = ftell(f);
    fseek(f, 0, SEEK_SET);
    BYTE *buf = malloc(n > 0 ? (size_t) n + 1 : 1);
    if (buf && n > 0 && fread(buf, 1, (size_t) n, f) != (size_t) n) { free(buf); buf = NULL; }
    fclose(f);
    if (!buf) return NULL;
    buf[n > 0 ? n : 0] = 0;
    if (len) *len = n > 0 ? (size_t) n : 0;
    return buf;
}

/* Writes a whole file (through a temporary and rename); returns 0 on success. */
static inline int capi_write_file(const char *path, const void *data, size_t len)
{
    char tmp[4200];
    snprintf(tmp, sizeof tmp, "%s.tmp%d", path, (int) getpid());
    FILE *f = fopen(tmp, "wb");
    if (!f) return -1;
    int ok = (len == 0 || fwrite(data, 1, len, f) == len);
    ok = (fclose(f) == 0) && ok;
    if (!ok || rename(tmp, path) != 0) { unlink(tmp); return -1; }
    return 0;
}

/* Lower-case hex of len bytes into out (2*len+1 chars). */
static inline void capi_hex(const BYTE *p, size_t len, char *out)
{
    static const char d[] = "0123456789abcdef";
    for (size_t i = 0; i < len; i++) { out[2 * i] = d[p[i] >> 4]; out[2 * i + 1] = d[p[i] & 15]; }
    out[2 * len] = 0;
}

/* Escapes a name for use as one path component: bytes below 0x80 other than [A-Za-z0-9._-] become
 * %XX (bytes of 0x80 and above, UTF-8, stay as they are). */
static inline void capi_escape(const char *name, char *out, size_t cap)
{
    static const char d[] = "0123456789ABCDEF";
    size_t o = 0;
    for (const unsigned char *p = (const unsigned char *) name; *p && o + 4 < cap; p++) {
        if ((*p >= 'A' && *p <= 'Z') || (*p >= 'a' && *p <= 'z') || (*p >= '0' && *p <= '9') ||
            *p == '.' || *p == '_' || *p == '-' || *p >= 0x80) out[o++] = (char) *p;
        else { out[o++] = '%'; out[o++] = d[*p >> 4]; out[o++] = d[*p & 15]; }
    }
    out[o] = 0;
    if (o == 1 && out[0] == '.') snprintf(out, cap, "%%2E");
    if (o == 2 && out[0] == '.' && out[1] == '.') snprintf(out, cap, "%%2E%%2E");
}

/* Reverse of capi_escape. */
static inline void capi_unescape(const char *s, char *out, size_t cap)
{
    size_t o = 0;
    for (; *s && o + 1 < cap; s++) {
        if (s[0] == '%' && s[1] && s[2]) {
            char h[3] = { s[1], s[2], 0 };
            out[o++] = (char) strtol(h, NULL, 16);
            s += 2;
        } else out[o++] = *s;
    }
    out[o] = 0;
}

/* UTF-16 (LPWSTR from Mono) to UTF-8; out must hold cap bytes. */
static inline void capi_utf16_to_utf8(const WCHAR *w, char *out, size_t cap)
{
    size_t o = 0;
    for (; w && *w && o + 4 < cap; w++) {
        uint32_t c = *w;
        if (c >= 0xD800 && c < 0xDC00 && w[1] >= 0xDC00 && w[1] < 0xE000) { c = 0x10000 + ((c - 0xD800) << 10) + (w[1] - 0xDC00); w++; }
        if (c < 0x80) out[o++] = (char) c;
        else if (c < 0x800) { out[o++] = (char) (0xC0 | c >> 6); out[o++] = (char) (0x80 | (c & 63)); }
        else if (c < 0x10000) { out[o++] = (char) (0xE0 | c >> 12); out[o++] = (char) (0x80 | (c >> 6 & 63)); out[o++] = (char) (0x80 | (c & 63)); }
        else { out[o++] = (char) (0xF0 | c >> 18); out[o++] = (char) (0x80 | (c >> 12 & 63)); out[o++] = (char) (0x80 | (c >> 6 & 63)); out[o++] = (char) (0x80 | (c & 63)); }
    }
    out[o] = 0;
}

/* ---- tiny DER reader ---- */

/* Reads one TLV at p (within end): sets *tag, *val, *vlen, returns the pointer past it or NULL. */
static inline const BYTE *der_next(const BYTE *p, const BYTE *end, int *tag, const BYTE **val, size_t *vlen)
{
    if (!p || end - p < 2) return NULL;
    *tag = p[0];
    size_t n = p[1], i = 2;
    if (n & 0x80) {
        int k = n & 0x7F;
        if (k == 0 || k > 4 || end - p < 2 + k) return NULL;
        n = 0;
        for (int j = 0; j < k; j++) n = (n << 8) | p[2 + j];
        i += (size_t) k;
    }
    if ((size_t) (end - p) < i + n) return NULL;
    *val = p + i;
    *vlen = n;
    return p + i + n;
}

/* Writes a DER length at out (if out != NULL); returns its size. */
static inline size_t der_len(BYTE *out, size_t n)
{
    if (n < 0x80) { if (out) out[0] = (BYTE) n; return 1; }
    size_t k = n < 0x100 ? 1 : n < 0x10000 ? 2 : n < 0x1000000 ? 3 : 4;
    if (out) { out[0] = (BYTE) (0x80 | k); for (size_t j = 0; j < k; j++) out[1 + j] = (BYTE) (n >> (8 * (k - 1 - j))); }
    return 1 + k;
}

/* Writes tag, length and value at out (if out != NULL); returns the TLV size. */
static inline size_t der_put(BYTE *out, int tag, const void *val, size_t n)
{
    size_t h = 1 + der_len(NULL, n);
    if (out) { out[0] = (BYTE) tag; der_len(out + 1, n); if (val && n) memmove(out + h, val, n); }
    return h + n;
}

/* Dotted OID text from the content bytes of an OBJECT IDENTIFIER. */
static inline void der_oid_to_text(const BYTE *v, size_t n, char *out, size_t cap)
{
    size_t o = 0; unsigned long acc = 0; int first = 1;
    out[0] = 0;
    for (size_t i = 0; i < n; i++) {
        acc = (acc << 7) | (v[i] & 0x7F);
        if (v[i] & 0x80) continue;
        if (first) { o += (size_t) snprintf(out + o, cap - o, "%lu.%lu", acc < 80 ? acc / 40 : 2, acc < 80 ? acc % 40 : acc - 80); first = 0; }
        else o += (size_t) snprintf(out + o, cap - o, ".%lu", acc);
        if (o >= cap) break;
        acc = 0;
    }
}

/* Content bytes of an OBJECT IDENTIFIER from dotted text into out (cap >= 64); returns length. */
static inline size_t der_oid_from_text(const char *s, BYTE *out)
{
    unsigned long a[64]; size_t k = 0, o = 0;
    while (*s && k < 64) { a[k++] = strtoul(s, (char **) &s, 10); if (*s == '.') s++; else break; }
    if (k < 2) return 0;
    a[1] += a[0] * 40;
    for (size_t i = 1; i < k; i++) {
        BYTE t[10]; int m = 0; unsigned long v = a[i];
        do { t[m++] = (BYTE) (v & 0x7F); v >>= 7; } while (v);
        while (m) { BYTE b = t[--m]; out[o++] = (BYTE) (m ? b | 0x80 : b); }
    }
    return o;
}

/* ---- key containers (shared by csp.c and store.c) ----
 * A container is a folder <capi_dir()>/containers/<user|machine>/<provider type>/<reader>/<name>/
 * (reader and name escaped by capi_escape; a name whose escaped form is too long for a path
 * component, over 255 bytes, becomes "#" and the FNV-1a hash of the name; the folder's file "name"
 * holds the name).  The provider takes a container name in any of
 * the CryptoPro forms and keeps the reader and the short name:
 *   \\.\READER\name   (FQCN)      READER\\name   (unique)      name   (short, reader REGISTRY)
 */
#define CAPI_DEFAULT_READER "REGISTRY"

/* Splits a container name into reader and short name (caps: 256 and 1024). */
static inline void capi_split_container(const char *s, char *reader, char *name)
{
    const char *last = strrchr(s, '\\');
    if (!last) { snprintf(reader, 256, "%s", CAPI_DEFAULT_READER); snprintf(name, 1024, "%s", s); return; }
    if (!strncmp(s, "\\\\.\\", 4)) s += 4;
    size_t n = strcspn(s, "\\");
    snprintf(reader, 256, "%.*s", (int) n, s);
    snprintf(name, 1024, "%s", last + 1);
}

/* Folder holding the containers of one keyset (machine != 0: CRYPT_MACHINE_KEYSET) and type. */
static inline void capi_containers_base(int machine, DWORD prov_type, char *out, size_t cap)
{
    snprintf(out, cap, "%s/containers/%s/%u", capi_dir(), machine ? "machine" : "user", (unsigned) prov_type);
}

/* Folder of a container named in any form (see above). */
static inline void capi_container_dir(int machine, DWORD prov_type, const char *container, char *out, size_t cap)
{
    char base[4096], reader[256], name[1024], er[800], en[3100];
    capi_split_container(container, reader, name);
    capi_containers_base(machine, prov_type, base, sizeof base);
    capi_escape(reader, er, sizeof er);
    capi_escape(name, en, sizeof en);
    if (strlen(en) > 255) {
        uint64_t h = 14695981039346656037ull;
        for (const unsigned char *c = (const unsigned char *) name; *c; c++) h = (h ^ *c) * 1099511628211ull;
        snprintf(en, sizeof en, "#%016llx", (unsigned long long) h);
    }
    snprintf(out, cap, "%s/%s/%s", base, er, en);
}

#endif
