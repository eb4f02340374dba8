/*
 * store.c - STAND-IN for the certificate store and OID functions of the Windows CryptoAPI
 * (crypt32.dll): system certificate stores, certificate contexts and their key binding
 * (CERT_KEY_PROV_INFO_PROP_ID), OID information.  Not Microsoft's code.
 *
 * The "System" stores are the folders Mono's X509Store uses, so both views see the same
 * certificates (Mono names the Root store "Trust"):
 *   current user   ${XDG_CONFIG_HOME:-$HOME/.config}/.mono/certs
 *   local machine  /usr/share/.mono/certs, or $CAPI_STUB_MACHINE_STORES_DIR (X509Store won't see that)
 *     <Store>/ski-<SKI><serial, reversed>.cer or tbp-<TBS hash>.cer    DER, named as Mono does
 * Under capi_dir() ($CAPI_STUB_DIR, default ~/.capi-stub):
 *   props/<CurrentUser|LocalMachine>/<Store>/<sha1>.keyprov   key binding of a store entry
 *   oids                                                      registered OIDs, one a line
 * A store reads its folder when opened; its entries keep their order until it is closed.
 */
#include "capi.h"
#include <dirent.h>
#include <strings.h>
#include <gcrypt.h>

#define LOCATION_MASK       0x00FF0000u
#define LOC_CURRENT_USER    0x00010000u
#define LOC_LOCAL_MACHINE   0x00020000u
#define STORE_DELETE        0x00000010u
#define STORE_CREATE_NEW    0x00002000u
#define STORE_OPEN_EXISTING 0x00004000u
#define STORE_READONLY      0x00008000u
#define FIND_EXISTING       0x000D0000u
#define ADD_USE_EXISTING    2u
#define KEY_PROV_INFO_PROP  2u
#define E_ACCESSDENIED      0x80070005u
#define E_INVALIDARG        0x80070057u
#define ERROR_FILE_EXISTS   80u

typedef struct { DWORD lo, hi; } FILETIME;
typedef struct {
    DWORD dwVersion;
    CRYPT_INTEGER_BLOB SerialNumber;            /* little-endian, as Windows keeps it */
    CRYPT_ALGORITHM_IDENTIFIER SignatureAlgorithm;
    CERT_NAME_BLOB Issuer;
    FILETIME NotBefore, NotAfter;               /* not filled */
    CERT_NAME_BLOB Subject;
    CERT_PUBLIC_KEY_INFO SubjectPublicKeyInfo;
    CRYPT_BIT_BLOB IssuerUniqueId, SubjectUniqueId;
    DWORD cExtension;
    void *rgExtension;                          /* not filled */
} CERT_INFO;
typedef struct {
    DWORD dwCertEncodingType;
    BYTE *pbCertEncoded;
    DWORD cbCertEncoded;
    CERT_INFO *pCertInfo;
    void *hCertStore;
} CERT_CONTEXT;
typedef struct {
    WCHAR *pwszContainerName, *pwszProvName;
    DWORD dwProvType, dwFlags, cProvParam;
    void *rgProvParam;
    DWORD dwKeySpec;
} CRYPT_KEY_PROV_INFO;
typedef struct {                                /* as Api.cs marshals CRYPT_OID_INFO */
    DWORD cbSize;
    const char *pszOID;
    const WCHAR *pwszName;
    DWORD dwGroupId, Algid;
    CRYPT_DATA_BLOB ExtraInfo;
} CRYPT_OID_INFO;

typedef struct { char *file; BYTE *der; size_t len; } ENTRY;   /* file NULL: deleted */
typedef struct {
    int refs;                   /* the open handle and each context from the store */
    DWORD flags;
    char dir[4096], props[4096];
    ENTRY *e;
    int n;
} STORE;
typedef struct {
    CERT_CONTEXT c;             /* first: the pointer handed out is the CERT_CONTEXT */
    CERT_INFO info;
    STORE *store;
    int idx;
    CRYPT_KEY_PROV_INFO *kp;    /* key binding, one block with its strings; NULL if none */
    const BYTE *tbs, *ski;
    size_t tbslen, skilen;
    char sigoid[128], keyoid[128];
    BYTE serial[64];
    BYTE der[];
} CTX;

/* ---- small helpers ---- */

static void utf8_to_utf16(const char *s, WCHAR *out, size_t cap)
{
    size_t o = 0;
    const unsigned char *p = (const unsigned char *) s;
    while (*p && o + 2 < cap) {
        uint32_t c = *p++;
        int k = c >= 0xF0 ? 3 : c >= 0xE0 ? 2 : c >= 0xC0 ? 1 : 0;
        if (k) c &= 0x3Fu >> k;
        while (k-- && (*p & 0xC0) == 0x80) c = (c << 6) | (*p++ & 0x3F);
        if (c >= 0x10000) { c -= 0x10000; out[o++] = (WCHAR) (0xD800 + (c >> 10)); c = 0xDC00 + (c & 0x3FF); }
        out[o++] = (WCHAR) c;
    }
    out[o] = 0;
}

static size_t wlen(const WCHAR *w) { size_t n = 0; while (w && w[n]) n++; return n; }

static void hex_upper(const BYTE *p, size_t n, char *out)
{
    capi_hex(p, n, out);
    for (; *out; out++) if (*out >= 'a') *out -= 32;
}

static void sha1_hex(const BYTE *p, size_t n, char *out)
{
    BYTE h[20];
    gcry_check_version(NULL);
    gcry_md_hash_buffer(GCRY_MD_SHA1, h, p, n);
    capi_hex(h, 20, out);
}

/* Next TLV at p whose tag is want (any if want < 0); NULL if absent or malformed. */
static const BYTE *tlv(const BYTE *p, const BYTE *end, int want, const BYTE **v, size_t *n)
{
    int tag;
    const BYTE *next = der_next(p, end, &tag, v, n);
    return next && (want < 0 || tag == want) ? next : NULL;
}

/* AlgorithmIdentifier at v..v+n into a, its dotted OID into oid. */
static int parse_alg(const BYTE *v, size_t n, CRYPT_ALGORITHM_IDENTIFIER *a, char *oid)
{
    const BYTE *ov;
    size_t on;
    const BYTE *p = tlv(v, v + n, 0x06, &ov, &on);
    if (!p) return -1;
    der_oid_to_text(ov, on, oid, 128);
    a->pszObjId = oid;
    a->Parameters.pbData = (BYTE *) p;               /* the encoded parameters, if any */
    a->Parameters.cbData = (DWORD) (v + n - p);
    return 0;
}

/* ---- certificate contexts ---- */

/* Parses the encoded certificate of x into its CERT_INFO; 0 on success. */
static int parse_cert(CTX *x)
{
    const BYTE *v, *t, *p, *e, *f, *q;
    size_t n, tn;
    if (!tlv(x->der, x->der + x->c.cbCertEncoded, 0x30, &v, &n)) return -1;
    x->tbs = v;
    if (!(f = tlv(v, v + n, 0x30, &t, &tn))) return -1;
    x->tbslen = (size_t) (f - v);
    p = t; e = t + tn;
    if (!(f = tlv(p, e, -1, &v, &n))) return -1;
    if (*p == 0xA0) {                                       /* [0] version */
        if (tlv(v, v + n, 0x02, &q, &tn) && tn == 1) x->info.dwVersion = q[0];
        p = f;
        if (!(f = tlv(p, e, 0x02, &v, &n))) return -1;
    } else if (*p != 0x02) return -1;
    if (n > sizeof x->serial) return -1;                    /* serialNumber */
    for (size_t i = 0; i < n; i++) x->serial[i] = v[n - 1 - i];
    x->info.SerialNumber.pbData = x->serial;
    x->info.SerialNumber.cbData = (DWORD) n;
    if (!(p = tlv(f, e, 0x30, &v, &n))) return -1;          /* signature */
    if (parse_alg(v, n, &x->info.SignatureAlgorithm, x->sigoid)) return -1;
    if (!(f = tlv(p, e, 0x30, &v, &n))) return -1;          /* issuer */
    x->info.Issuer.pbData = (BYTE *) p;
    x->info.Issuer.cbData = (DWORD) (f - p);
    if (!(p = tlv(f, e, 0x30, &v, &n))) return -1;          /* validity */
    if (!(f = tlv(p, e, 0x30, &v, &n))) return -1;          /* subject */
    x->info.Subject.pbData = (BYTE *) p;
    x->info.Subject.cbData = (DWORD) (f - p);
    if (!(p = tlv(f, e, 0x30, &v, &n))) return -1;          /* subjectPublicKeyInfo */
    CERT_PUBLIC_KEY_INFO *k = &x->info.SubjectPublicKeyInfo;
    if (!(q = tlv(v, v + n, 0x30, &t, &tn)) || parse_alg(t, tn, &k->Algorithm, x->keyoid)) return -1;
    if (!tlv(q, v + n, 0x03, &t, &tn) || tn < 1) return -1;
    k->PublicKey.cUnusedBits = t[0];
    k->PublicKey.pbData = (BYTE *) t + 1;
    k->PublicKey.cbData = (DWORD) tn - 1;
    for (; p < e && (f = tlv(p, e, -1, &v, &n)); p = f) {   /* [3] extensions: the SKI only */
        if (*p != 0xA3 || !tlv(v, v + n, 0x30, &v, &n)) continue;
        for (const BYTE *ee = v + n; v < ee && (q = tlv(v, ee, 0x30, &t, &tn)); v = q) {
            const BYTE *ov, *r = tlv(t, t + tn, 0x06, &ov, &n), *end = t + tn;
            if (!r || n != 3 || memcmp(ov, "\x55\x1d\x0e", 3)) continue;
            if (*r == 0x01) r = tlv(r, end, 0x01, &ov, &n);
            if (r && tlv(r, end, 0x04, &ov, &n) && tlv(ov, ov + n, 0x04, &x->ski, &x->skilen)) break;
        }
    }
    return 0;
}

static CTX *ctx_new(const BYTE *der, size_t len)
{
    CTX *x = calloc(1, sizeof *x + len);
    if (!x) return NULL;
    memcpy(x->der, der, len);
    x->c.dwCertEncodingType = 0x00010001;
    x->c.pbCertEncoded = x->der;
    x->c.cbCertEncoded = (DWORD) len;
    x->c.pCertInfo = &x->info;
    if (parse_cert(x)) { free(x); return NULL; }
    return x;
}

static void store_release(STORE *s)
{
    if (!s || __atomic_sub_fetch(&s->refs, 1, __ATOMIC_SEQ_CST) > 0) return;   /* also from finalizers */
    for (int i = 0; i < s->n; i++) { free(s->e[i].file); free(s->e[i].der); }
    free(s->e);
    free(s);
}

CAPI_EXPORT BOOL CertFreeCertificateContext(CERT_CONTEXT *c)
{
    CTX *x = (CTX *) c;
    if (!x) return TRUE;
    store_release(x->store);
    free(x->kp);
    free(x);
    return TRUE;
}

CAPI_EXPORT CERT_CONTEXT *CertCreateCertificateContext(DWORD enc, const BYTE *pb, DWORD cb)
{
    (void) enc;
    CTX *x = pb ? ctx_new(pb, cb) : NULL;
    if (!x) capi_fail(CRYPT_E_ASN1_BADTAG);
    return x ? &x->c : NULL;
}

/* ---- key binding (CERT_KEY_PROV_INFO) ---- */

/* Copy of a key binding in one block with its strings (no provider parameters); NULL for NULL. */
static CRYPT_KEY_PROV_INFO *kp_copy(const CRYPT_KEY_PROV_INFO *s)
{
    size_t a = s ? wlen(s->pwszContainerName) + 1 : 0, b = s ? wlen(s->pwszProvName) + 1 : 0;
    CRYPT_KEY_PROV_INFO *k = s ? calloc(1, sizeof *k + (a + b) * sizeof(WCHAR)) : NULL;
    if (!k) return NULL;
    k->pwszContainerName = (WCHAR *) (k + 1);
    k->pwszProvName = k->pwszContainerName + a;
    if (s->pwszContainerName) memcpy(k->pwszContainerName, s->pwszContainerName, a * sizeof(WCHAR));
    if (s->pwszProvName) memcpy(k->pwszProvName, s->pwszProvName, b * sizeof(WCHAR));
    k->dwProvType = s->dwProvType; k->dwFlags = s->dwFlags; k->dwKeySpec = s->dwKeySpec;
    return k;
}

static void kp_path(const CTX *x, char *out, size_t cap)
{
    char h[41];
    sha1_hex(x->der, x->c.cbCertEncoded, h);
    snprintf(out, cap, "%s/%s.keyprov", x->store->props, h);
}

static void kp_load(CTX *x)
{
    char path[4300], *text, *line, *save = NULL, cont[1024] = "", prov[1024] = "";
    DWORD v[3] = { 0, 0, 0 };
    kp_path(x, path, sizeof path);
    if (!(text = (char *) capi_read_file(path, NULL))) return;
    for (line = strtok_r(text, "\n", &save); line; line = strtok_r(NULL, "\n", &save)) {
        if (!strncmp(line, "container=", 10)) snprintf(cont, sizeof cont, "%s", line + 10);
        else if (!strncmp(line, "provider=", 9)) snprintf(prov, sizeof prov, "%s", line + 9);
        else if (!strncmp(line, "type=", 5)) v[0] = (DWORD) strtoul(line + 5, NULL, 10);
        else if (!strncmp(line, "flags=", 6)) v[1] = (DWORD) strtoul(line + 6, NULL, 10);
        else if (!strncmp(line, "keyspec=", 8)) v[2] = (DWORD) strtoul(line + 8, NULL, 10);
    }
    free(text);
    WCHAR wc[1024], wp[1024];
    utf8_to_utf16(cont, wc, 1024);
    utf8_to_utf16(prov, wp, 1024);
    CRYPT_KEY_PROV_INFO k = { wc, wp, v[0], v[1], 0, NULL, v[2] };
    x->kp = kp_copy(&k);
}

/* Writes (or with no binding removes) the sidecar of a store context; 0 on success. */
static int kp_save(CTX *x)
{
    char path[4300], text[4600], cont[1024], prov[1024];
    kp_path(x, path, sizeof path);
    if (!x->kp) return unlink(path) == 0 || errno == ENOENT ? 0 : -1;
    capi_utf16_to_utf8(x->kp->pwszContainerName, cont, sizeof cont);
    capi_utf16_to_utf8(x->kp->pwszProvName, prov, sizeof prov);
    int n = snprintf(text, sizeof text, "container=%s\nprovider=%s\ntype=%u\nflags=%u\nkeyspec=%u\n",
                     cont, prov, x->kp->dwProvType, x->kp->dwFlags, x->kp->dwKeySpec);
    return capi_mkdirs(x->store->props) || capi_write_file(path, text, (size_t) n) ? -1 : 0;
}

CAPI_EXPORT BOOL CertSetCertificateContextProperty(CERT_CONTEXT *c, DWORD prop, DWORD flags, const CRYPT_KEY_PROV_INFO *k)
{
    CTX *x = (CTX *) c;
    (void) flags;
    if (!x || prop != KEY_PROV_INFO_PROP) return capi_fail(E_INVALIDARG);
    CRYPT_KEY_PROV_INFO *nk = kp_copy(k);                  /* NULL data removes the binding */
    if (k && !nk) return capi_fail(ERROR_NOT_ENOUGH_MEMORY);
    free(x->kp);
    x->kp = nk;
    if (x->store && !(x->store->flags & STORE_READONLY) && kp_save(x)) return capi_fail(E_ACCESSDENIED);
    return TRUE;
}

CAPI_EXPORT BOOL CertGetCertificateContextProperty(CERT_CONTEXT *c, DWORD prop, BYTE *out, DWORD *pcb)
{
    CTX *x = (CTX *) c;
    if (!x || !pcb || prop != KEY_PROV_INFO_PROP) return capi_fail(E_INVALIDARG);
    if (!x->kp) return capi_fail(CRYPT_E_NOT_FOUND);
    size_t a = wlen(x->kp->pwszContainerName) + 1, b = wlen(x->kp->pwszProvName) + 1;
    DWORD need = (DWORD) (sizeof(CRYPT_KEY_PROV_INFO) + (a + b) * sizeof(WCHAR));
    if (!out) { *pcb = need; return TRUE; }
    if (*pcb < need) { *pcb = need; return capi_fail(ERROR_MORE_DATA); }
    CRYPT_KEY_PROV_INFO *r = (CRYPT_KEY_PROV_INFO *) out;
    *r = *x->kp;                                            /* strings follow, pointers into out */
    r->pwszContainerName = (WCHAR *) (r + 1);
    r->pwszProvName = r->pwszContainerName + a;
    memcpy(r->pwszContainerName, x->kp->pwszContainerName, (a + b) * sizeof(WCHAR));
    *pcb = need;
    return TRUE;
}

CAPI_EXPORT BOOL CertComparePublicKeyInfo(DWORD enc, const CERT_PUBLIC_KEY_INFO *a, const CERT_PUBLIC_KEY_INFO *b)
{
    (void) enc;
    return a && b && a->PublicKey.cbData == b->PublicKey.cbData && a->PublicKey.cUnusedBits == b->PublicKey.cUnusedBits &&
           !memcmp(a->PublicKey.pbData, b->PublicKey.pbData, a->PublicKey.cbData);
}

/* ---- system stores ---- */

static const char *const predefined[] = { "My", "Root", "Trust", "CA", "TrustedPublisher", "Disallowed",
                                          "AuthRoot", "TrustedPeople", "AddressBook" };
#define NPREDEFINED (sizeof predefined / sizeof *predefined)

/* Root folder of the stores of a location; NULL for a location the stand-in has no stores for. */
static const char *location_root(DWORD loc, char *out, size_t cap)
{
    const char *d, *x = getenv("XDG_CONFIG_HOME"), *home = getenv("HOME");
    if (loc == LOC_CURRENT_USER) {                          /* Mono's ApplicationData */
        if (x && *x == '/') snprintf(out, cap, "%s/.mono/certs", x);
        else snprintf(out, cap, "%s/.config/.mono/certs", home && *home ? home : "/tmp");
    } else if (loc == LOC_LOCAL_MACHINE) {
        snprintf(out, cap, "%s", (d = getenv("CAPI_STUB_MACHINE_STORES_DIR")) && *d ? d : "/usr/share/.mono/certs");
    } else return NULL;
    return out;
}

/* Folder name of a store: the predefined names in their usual spelling, Root as Mono's Trust. */
static int folder_name(const WCHAR *name, char *out, size_t cap)
{
    char u[1024];
    capi_utf16_to_utf8(name, u, sizeof u);
    for (size_t i = 0; i < NPREDEFINED; i++)
        if (!strcasecmp(u, predefined[i])) { snprintf(out, cap, "%s", i == 1 ? "Trust" : predefined[i]); return 1; }
    capi_escape(u, out, cap);
    return 0;
}

static int by_file(const void *a, const void *b) { return strcmp(((const ENTRY *) a)->file, ((const ENTRY *) b)->file); }

static void remove_tree(const char *dir)
{
    DIR *d = opendir(dir);
    struct dirent *de;
    char p[4400];
    while (d && (de = readdir(d)))
        if (strcmp(de->d_name, ".") && strcmp(de->d_name, "..")) {
            snprintf(p, sizeof p, "%s/%s", dir, de->d_name);
            unlink(p);
        }
    if (d) closedir(d);
    rmdir(dir);
}

CAPI_EXPORT void *CertOpenStore(const char *provider, DWORD enc, HCRYPTPROV prov, DWORD flags, const WCHAR *name)
{
    char root[4096], folder[1024];
    struct stat st;
    (void) enc; (void) prov;
    DWORD loc = flags & LOCATION_MASK;
    if (!provider || (uintptr_t) provider < 0x10000 || strcasecmp(provider, "System") || !name ||
        !location_root(loc, root, sizeof root)) { capi_fail(E_INVALIDARG); return NULL; }
    int known = folder_name(name, folder, sizeof folder);
    STORE *s = calloc(1, sizeof *s);
    if (!s) { capi_fail(ERROR_NOT_ENOUGH_MEMORY); return NULL; }
    s->refs = 1;
    s->flags = flags;
    snprintf(s->dir, sizeof s->dir, "%s/%s", root, folder);
    snprintf(s->props, sizeof s->props, "%s/props/%s/%s", capi_dir(),
             loc == LOC_CURRENT_USER ? "CurrentUser" : "LocalMachine", folder);
    int exists = known || (stat(s->dir, &st) == 0 && S_ISDIR(st.st_mode));
    DWORD err = 0;
    if (flags & STORE_DELETE) {
        if (stat(s->dir, &st) != 0) err = ERROR_FILE_NOT_FOUND;
        else { remove_tree(s->dir); remove_tree(s->props); }
        free(s);
        errno = (int) err;                                  /* a deleted store answers NULL with no error */
        return NULL;
    }
    if ((flags & STORE_CREATE_NEW) && exists) err = ERROR_FILE_EXISTS;
    else if ((flags & STORE_OPEN_EXISTING) && !exists) err = ERROR_FILE_NOT_FOUND;
    else if (!exists && capi_mkdirs(s->dir)) err = E_ACCESSDENIED;
    if (err) { free(s); capi_fail(err); return NULL; }
    DIR *d = opendir(s->dir);
    struct dirent *de;
    while (d && (de = readdir(d))) {
        size_t l = strlen(de->d_name), len;
        char p[4400];
        if (l < 5 || strcmp(de->d_name + l - 4, ".cer")) continue;
        snprintf(p, sizeof p, "%s/%s", s->dir, de->d_name);
        BYTE *der = capi_read_file(p, &len);
        ENTRY *ne = der ? realloc(s->e, (size_t) (s->n + 1) * sizeof *s->e) : NULL;
        if (!ne) { free(der); continue; }
        s->e = ne;
        s->e[s->n].file = strdup(de->d_name);
        s->e[s->n].der = der;
        s->e[s->n++].len = len;
    }
    if (d) closedir(d);
    if (s->n) qsort(s->e, (size_t) s->n, sizeof *s->e, by_file);
    return s;
}

CAPI_EXPORT BOOL CertCloseStore(void *h, DWORD flags)
{
    (void) flags;
    store_release(h);
    return TRUE;
}

/* Context for entry i of s (NULL if it is deleted or not a certificate). */
static CTX *ctx_of_entry(STORE *s, int i)
{
    CTX *x = s->e[i].file ? ctx_new(s->e[i].der, s->e[i].len) : NULL;
    if (!x) return NULL;
    x->store = s;
    x->idx = i;
    x->c.hCertStore = s;
    __atomic_add_fetch(&s->refs, 1, __ATOMIC_SEQ_CST);
    kp_load(x);
    return x;
}

/* Next context of s after prev whose encoding is like's (any if like == NULL); frees prev. */
static CERT_CONTEXT *next_context(STORE *s, CERT_CONTEXT *prev, const CERT_CONTEXT *like)
{
    int i = prev ? ((CTX *) prev)->idx + 1 : 0;
    CertFreeCertificateContext(prev);
    for (; s && i < s->n; i++) {
        if (like && (!s->e[i].file || s->e[i].len != like->cbCertEncoded ||
                     memcmp(s->e[i].der, like->pbCertEncoded, s->e[i].len))) continue;
        CTX *x = ctx_of_entry(s, i);
        if (x) return &x->c;
    }
    capi_fail(CRYPT_E_NOT_FOUND);
    return NULL;
}

CAPI_EXPORT CERT_CONTEXT *CertEnumCertificatesInStore(void *h, CERT_CONTEXT *prev)
{
    return next_context(h, prev, NULL);
}

CAPI_EXPORT CERT_CONTEXT *CertFindCertificateInStore(void *h, DWORD enc, DWORD flags, DWORD type, const void *para,
                                                      CERT_CONTEXT *prev)
{
    (void) enc; (void) flags;
    if (type != FIND_EXISTING || !para) { CertFreeCertificateContext(prev); capi_fail(E_INVALIDARG); return NULL; }
    return next_context(h, prev, para);
}

/* File name Mono's X509Store gives a certificate: ski-<SKI><serial reversed>, else tbp-<TBS hash>. */
static void mono_file_name(const CTX *x, char *out)
{
    static const struct { const char *oid; int md; } algs[] = {
        { "1.2.840.113549.1.1.4", GCRY_MD_MD5 }, { "1.2.840.113549.1.1.5", GCRY_MD_SHA1 },
        { "1.3.14.3.2.29", GCRY_MD_SHA1 }, { "1.2.840.113549.1.1.11", GCRY_MD_SHA256 },
        { "1.2.840.113549.1.1.12", GCRY_MD_SHA384 }, { "1.2.840.113549.1.1.13", GCRY_MD_SHA512 } };
    BYTE h[64];
    if (x->ski) {
        strcpy(out, "ski-");
        hex_upper(x->ski, x->skilen, out + 4);
        hex_upper(x->serial, x->info.SerialNumber.cbData, out + strlen(out));
    } else {
        int md = GCRY_MD_SHA1;                  /* Mono can't hash other algorithms; any name will do */
        const BYTE *p = x->der;
        size_t n = x->c.cbCertEncoded;
        for (size_t i = 0; i < sizeof algs / sizeof *algs; i++)
            if (!strcmp(x->sigoid, algs[i].oid)) { md = algs[i].md; p = x->tbs; n = x->tbslen; }
        gcry_check_version(NULL);
        gcry_md_hash_buffer(md, h, p, n);
        strcpy(out, "tbp-");
        hex_upper(h, gcry_md_get_algo_dlen(md), out + 4);
    }
    strcat(out, ".cer");
}

CAPI_EXPORT BOOL CertAddCertificateContextToStore(void *h, CERT_CONTEXT *c, DWORD disposition, CERT_CONTEXT **out)
{
    STORE *s = h;
    CTX *x = (CTX *) c;
    int i;
    if (!s || !x || disposition != ADD_USE_EXISTING) return capi_fail(E_INVALIDARG);
    if (s->flags & STORE_READONLY) return capi_fail(E_ACCESSDENIED);
    for (i = 0; i < s->n; i++)
        if (s->e[i].file && s->e[i].len == x->c.cbCertEncoded && !memcmp(s->e[i].der, x->der, s->e[i].len)) break;
    int added = i == s->n;
    if (added) {                                            /* new: written as Mono would */
        char name[300], path[4400];
        mono_file_name(x, name);
        snprintf(path, sizeof path, "%s/%s", s->dir, name);
        ENTRY *ne = realloc(s->e, (size_t) (s->n + 1) * sizeof *s->e);
        if (!ne) return capi_fail(ERROR_NOT_ENOUGH_MEMORY);
        s->e = ne;
        if (capi_mkdirs(s->dir) || capi_write_file(path, x->der, x->c.cbCertEncoded)) return capi_fail(E_ACCESSDENIED);
        s->e[i].file = strdup(name);
        s->e[i].der = malloc(x->c.cbCertEncoded);
        memcpy(s->e[i].der, x->der, x->c.cbCertEncoded);
        s->e[i].len = x->c.cbCertEncoded;
        s->n++;
    }
    if (x->kp || added) {                                   /* the properties go with it */
        CTX *y = ctx_of_entry(s, i);
        if (!y) return capi_fail(ERROR_NOT_ENOUGH_MEMORY);
        free(y->kp);                                        /* (a new entry drops a stale sidecar) */
        y->kp = kp_copy(x->kp);
        int bad = kp_save(y);
        CertFreeCertificateContext(&y->c);
        if (bad) return capi_fail(E_ACCESSDENIED);
    }
    if (out) {
        CTX *y = ctx_of_entry(s, i);
        *out = y ? &y->c : NULL;
    }
    return TRUE;
}

CAPI_EXPORT BOOL CertDeleteCertificateFromStore(CERT_CONTEXT *c)
{
    CTX *x = (CTX *) c;
    STORE *s = x ? x->store : NULL;
    DWORD err = !s ? E_INVALIDARG : (s->flags & STORE_READONLY) ? E_ACCESSDENIED : 0;
    if (!err && s->e[x->idx].file) {
        char path[4400];
        snprintf(path, sizeof path, "%s/%s", s->dir, s->e[x->idx].file);
        if (unlink(path) != 0 && errno != ENOENT) err = E_ACCESSDENIED;
        else {
            free(x->kp);
            x->kp = NULL;
            kp_save(x);
            free(s->e[x->idx].file);
            s->e[x->idx].file = NULL;
        }
    }
    CertFreeCertificateContext(c);                          /* freed whatever the outcome */
    return err ? capi_fail(err) : TRUE;
}

typedef BOOL (*ENUM_STORE_CALLBACK)(const WCHAR *name, DWORD flags, void *info, void *reserved, void *arg);

CAPI_EXPORT BOOL CertEnumSystemStore(DWORD flags, void *para, void *arg, ENUM_STORE_CALLBACK cb)
{
    char root[4096], name[1024];
    WCHAR w[1024];
    DWORD loc = flags & LOCATION_MASK;
    (void) para;
    if (!cb || !location_root(loc, root, sizeof root)) return capi_fail(E_INVALIDARG);
    for (size_t i = 0; i < NPREDEFINED; i++) {
        utf8_to_utf16(predefined[i], w, 1024);
        if (!cb(w, loc, NULL, NULL, arg)) return FALSE;
    }
    DIR *d = opendir(root);
    struct dirent *de;
    BOOL ok = TRUE;
    while (ok && d && (de = readdir(d))) {
        int skip = de->d_name[0] == '.' || (de->d_type != DT_DIR && de->d_type != DT_UNKNOWN);
        for (size_t i = 0; i < NPREDEFINED && !skip; i++) skip = !strcasecmp(de->d_name, predefined[i]);
        if (skip) continue;
        capi_unescape(de->d_name, name, sizeof name);
        utf8_to_utf16(name, w, 1024);
        ok = cb(w, loc, NULL, NULL, arg);
    }
    if (d) closedir(d);
    return ok;
}

/* ---- OID information ---- */

#define OID_KEY   1u
#define ALGID_KEY 3u
#define SIGN_KEY  4u

static DWORD rsa_sign_alg[] = { 0x2400 }, gost_sign_alg[] = { 0x2E23 };
static const CRYPT_OID_INFO builtin_oids[] = {
    { sizeof(CRYPT_OID_INFO), "1.3.14.3.2.26", u"sha1", 1, 0x8004, { 0, NULL } },
    { sizeof(CRYPT_OID_INFO), "1.2.643.2.2.9", u"ГОСТ Р 34.11-94", 1, 0x801E, { 0, NULL } },
    { sizeof(CRYPT_OID_INFO), "1.2.840.113549.1.1.1", u"RSA", 3, 0xA400, { 0, NULL } },
    { sizeof(CRYPT_OID_INFO), "1.2.643.2.2.19", u"ГОСТ Р 34.10-2001", 3, 0x2E23, { 0, NULL } },
    { sizeof(CRYPT_OID_INFO), "1.2.643.2.2.19", u"ГОСТ Р 34.10-2001", 3, 0xAA24, { 0, NULL } },
    { sizeof(CRYPT_OID_INFO), "1.2.840.113549.1.1.5", u"sha1RSA", 4, 0x8004, { sizeof rsa_sign_alg, (BYTE *) rsa_sign_alg } },
    { sizeof(CRYPT_OID_INFO), "1.2.643.2.2.3", u"ГОСТ Р 34.11/34.10-2001", 4, 0x801E, { sizeof gost_sign_alg, (BYTE *) gost_sign_alg } },
};

typedef struct REG { CRYPT_OID_INFO info; int live; struct REG *next; } REG;
static REG *registered;                 /* never freed, so found pointers stay valid */

static void oids_path(char *out, size_t cap) { snprintf(out, cap, "%s/oids", capi_dir()); }

/* Splits a line "group<TAB>oid<TAB>algid<TAB>name"; 0 on success. */
static int split(char *line, DWORD *group, char **oid, DWORD *algid, char **name)
{
    char *a = strchr(line, '\t'), *b = a ? strchr(a + 1, '\t') : NULL, *c = b ? strchr(b + 1, '\t') : NULL;
    if (!c) return -1;
    *a = *b = *c = 0;
    *group = (DWORD) strtoul(line, NULL, 10);
    *oid = a + 1;
    *algid = (DWORD) strtoul(b + 1, NULL, 10);
    *name = c + 1;
    return 0;
}

/* Rereads the registered OIDs: those in the file become live, reusing entries already made. */
static void load_registered(void)
{
    char path[4200], *text, *line, *save = NULL, *oid, *name;
    DWORD group, algid;
    WCHAR w[1024];
    for (REG *r = registered; r; r = r->next) r->live = 0;
    oids_path(path, sizeof path);
    if (!(text = (char *) capi_read_file(path, NULL))) return;
    for (line = strtok_r(text, "\n", &save); line; line = strtok_r(NULL, "\n", &save)) {
        if (split(line, &group, &oid, &algid, &name)) continue;
        utf8_to_utf16(name, w, 1024);
        REG *r;
        for (r = registered; r; r = r->next)
            if (r->info.dwGroupId == group && r->info.Algid == algid && !strcmp(r->info.pszOID, oid) &&
                wlen(r->info.pwszName) == wlen(w) && !memcmp(r->info.pwszName, w, wlen(w) * sizeof(WCHAR))) break;
        if (!r && (r = calloc(1, sizeof *r + strlen(oid) + 1 + (wlen(w) + 1) * sizeof(WCHAR)))) {
            WCHAR *wn = (WCHAR *) (r + 1);
            memcpy(wn, w, (wlen(w) + 1) * sizeof(WCHAR));
            r->info.pwszName = wn;
            r->info.pszOID = strcpy((char *) (wn + wlen(w) + 1), oid);
            r->info.cbSize = sizeof r->info;
            r->info.dwGroupId = group;
            r->info.Algid = algid;
            r->next = registered;
            registered = r;
        }
        if (r) r->live = 1;
    }
    free(text);
}

static int oid_matches(const CRYPT_OID_INFO *i, DWORD type, const void *key, DWORD group)
{
    const DWORD *k = key;
    if (group && i->dwGroupId != group) return 0;
    if (type == OID_KEY) return !strcmp(i->pszOID, key);
    if (type == ALGID_KEY) return i->Algid == k[0];
    if (type == SIGN_KEY)                       /* hash ALG_ID, then public key ALG_ID in ExtraInfo */
        return i->Algid == k[0] && i->ExtraInfo.cbData >= 4 && ((const DWORD *) i->ExtraInfo.pbData)[0] == k[1];
    return 0;
}

CAPI_EXPORT const CRYPT_OID_INFO *CryptFindOIDInfo(DWORD type, const void *key, DWORD group)
{
    if (!key) return NULL;
    for (size_t i = 0; i < sizeof builtin_oids / sizeof *builtin_oids; i++)
        if (oid_matches(&builtin_oids[i], type, key, group)) return &builtin_oids[i];
    load_registered();
    const REG *found = NULL;                    /* the list is newest first: take the oldest match */
    for (REG *r = registered; r; r = r->next)
        if (r->live && oid_matches(&r->info, type, key, group)) found = r;
    return found ? &found->info : NULL;
}

/* Rewrites the file without the (group, oid) entry, adding add if given; FALSE if nothing changed. */
static BOOL rewrite_registered(DWORD group, const char *oid, const char *add)
{
    char path[4200], *text, *line, *save = NULL, *o, *name;
    DWORD g, algid;
    int removed = 0;
    oids_path(path, sizeof path);
    text = (char *) capi_read_file(path, NULL);
    size_t cap = (text ? strlen(text) : 0) + (add ? strlen(add) : 0) + 16, n = 0;
    char *out = malloc(cap);
    if (!out) { free(text); return capi_fail(ERROR_NOT_ENOUGH_MEMORY); }
    for (line = text ? strtok_r(text, "\n", &save) : NULL; line; line = strtok_r(NULL, "\n", &save)) {
        if (split(line, &g, &o, &algid, &name)) continue;
        if (g == group && !strcmp(o, oid)) { removed = 1; continue; }
        n += (size_t) sprintf(out + n, "%u\t%s\t%u\t%s\n", g, o, algid, name);
    }
    if (add) n += (size_t) sprintf(out + n, "%s", add);
    free(text);
    int bad = (add || removed) && (capi_mkdirs(capi_dir()) || capi_write_file(path, out, n));
    free(out);
    if (bad) return capi_fail(E_ACCESSDENIED);
    return add || removed ? TRUE : capi_fail(ERROR_FILE_NOT_FOUND);
}

CAPI_EXPORT BOOL CryptRegisterOIDInfo(const CRYPT_OID_INFO *info, DWORD flags)
{
    char name[1024], line[1400];
    (void) flags;
    if (!info || !info->pszOID || !*info->pszOID) return capi_fail(E_INVALIDARG);
    capi_utf16_to_utf8(info->pwszName, name, sizeof name);
    for (char *p = name; *p; p++) if (*p == '\t' || *p == '\n') *p = ' ';
    snprintf(line, sizeof line, "%u\t%s\t%u\t%s\n", info->dwGroupId, info->pszOID, info->Algid, name);
    return rewrite_registered(info->dwGroupId, info->pszOID, line);
}

CAPI_EXPORT BOOL CryptUnregisterOIDInfo(const CRYPT_OID_INFO *info)
{
    if (!info || !info->pszOID) return capi_fail(E_INVALIDARG);
    return rewrite_registered(info->dwGroupId, info->pszOID, NULL);
}
