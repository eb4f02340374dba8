/*
 * csp.c - STAND-IN for the provider side of the Windows CryptoAPI (advapi32.dll and the key
 * functions of crypt32.dll) with the CryptoPro GOST R 34.10-2001 CSP behind it.
 * Not Microsoft's or CryptoPro's code; the GOST work is done by libgcrypt:
 *   keys       GOST R 34.10-2001, exchange keys (AT_KEYEXCHANGE) on the parameter set
 *              1.2.643.2.2.36.0 (CryptoPro-XchA), signature keys (AT_SIGNATURE) on 1.2.643.2.2.35.1
 *   hashes     GOST R 34.11-94 with the CryptoPro S-box (1.2.643.2.2.30.1)
 *   signatures as CryptoPro CSP gives them: CryptSignHash/CryptSignCertificate return
 *              r||s little-endian (the reverse of s||r big-endian that X.509 carries)
 *
 * One provider exists: "Crypto-Pro GOST R 34.10-2001 Cryptographic Service Provider", type 75,
 * version 3.6.7777.  Any other name or type answers NTE_KEYSET_NOT_DEF (provider not there).
 *
 * Under capi_dir() ($CAPI_STUB_DIR, default ~/.capi-stub):
 *   containers/<user|machine>/75/<reader>/<name>/   a key container (see capi.h for the names)
 *     key1, key2       the key of AT_KEYEXCHANGE / AT_SIGNATURE: a line with its parameter set
 *                      OID, then the libgcrypt private key (canonical S-expression)
 *     cert1, cert2     the certificate bound to the key (KP_CERTIFICATE), DER
 *     pin              the container's PIN, if it has one
 *     name             the container's short name
 *   dpapi.key          the user's secret of CryptProtectData (AES-256-GCM), made on first use
 *
 * PIN: a container gets one when its key is generated while a PIN is known: the one set on the
 * context (CryptSetProvParam PP_KEYEXCHANGE_PIN / PP_SIGNATURE_PIN), else $CAPI_STUB_PIN (what a
 * user would type in the provider's PIN dialog).  Signing with the key of a container that has a
 * PIN needs the same PIN from these sources, else CryptSignHash/CryptSignCertificate answer
 * NTE_BAD_KEYSET (which SignatureFacilities reports as a wrong PIN).
 */
#include "capi.h"
#include <dirent.h>
#include <gcrypt.h>
#include <pthread.h>

#define PROV_TYPE 75
#define PROV_NAME "Crypto-Pro GOST R 34.10-2001 Cryptographic Service Provider"
#define PROV_MAJOR 3
#define PROV_MINOR 6
#define PROV_BUILD 7777

#define CRYPT_VERIFYCONTEXT  0xF0000000u
#define CRYPT_NEWKEYSET      0x08u
#define CRYPT_DELETEKEYSET   0x10u
#define CRYPT_MACHINE_KEYSET 0x20u
#define PP_ENUMCONTAINERS    2
#define PP_NAME              4
#define PP_VERSION           5
#define PP_CONTAINER         6
#define PP_KEYSET_TYPE       27
#define PP_KEYEXCHANGE_PIN   32
#define PP_SIGNATURE_PIN     33
#define PP_UNIQUE_CONTAINER  36
#define PP_FQCN_CONTAINER    111
#define PP_DELETEKEYSET      125
#define PP_VERSION_EX        138
#define CRYPT_FIRST          1u
#define CRYPT_UNIQUE         8u
#define CRYPT_FQCN           16u
#define CRYPT_BUILD_FLAG     32u      /* PP_VERSION: the build, as CryptoProviderContext asks */
#define AT_KEYEXCHANGE       1
#define AT_SIGNATURE         2
#define CALG_GR3411          0x801Eu
#define CALG_GR3410EL        0x2E23u
#define CALG_DH_EL_SF        0xAA24u
#define KP_ALGID             7
#define KP_KEYLEN            9
#define KP_CERTIFICATE       26
#define NTE_BAD_HASH_STATE   0x8009000Cu

#define OID_GOST2001         "1.2.643.2.2.19"
#define OID_GOST2001_DH      "1.2.643.2.2.98"
#define OID_GOST3411_2001    "1.2.643.2.2.3"
#define OID_HASH_PARAMS      "1.2.643.2.2.30.1"
#define OID_SIG_PARAMS       "1.2.643.2.2.35.1"
#define OID_XCH_PARAMS       "1.2.643.2.2.36.0"

#define PROV_MAGIC 0x50525631u
#define KEY_MAGIC  0x4B455931u
#define HASH_MAGIC 0x48534831u

typedef struct {
    uint32_t magic;
    int refs, machine, verify, pin_set;
    char reader[256], name[1024], dir[4096], pin[256];
    char **en;                  /* PP_ENUMCONTAINERS: names of the current enumeration */
    int en_count, en_pos;
    DWORD en_max;               /* longest name + 1 */
} prov_t;

typedef struct {
    uint32_t magic;
    prov_t *prov;
    DWORD spec, algid;
    char oid[64];               /* public key parameter set */
    BYTE q[65];                 /* public point 04||X||Y, big-endian */
    gcry_sexp_t priv;           /* NULL for an imported public key */
} ckey_t;

typedef struct {
    uint32_t magic;
    prov_t *prov;
    gcry_md_hd_t md;
    BYTE val[32];
    int done;
} chash_t;

static pthread_once_t gcry_once = PTHREAD_ONCE_INIT;
static void gcry_setup(void)
{
    if (!gcry_control(GCRYCTL_INITIALIZATION_FINISHED_P)) {
        gcry_check_version(NULL);
        gcry_control(GCRYCTL_DISABLE_SECMEM, 0);
        gcry_control(GCRYCTL_INITIALIZATION_FINISHED, 0);
    }
}
static void gcry_init(void) { pthread_once(&gcry_once, gcry_setup); }

static prov_t *as_prov(HCRYPTPROV h) { prov_t *p = (prov_t *) h; return p && p->magic == PROV_MAGIC ? p : NULL; }
static ckey_t *as_key(HCRYPTKEY h) { ckey_t *k = (ckey_t *) h; return k && k->magic == KEY_MAGIC ? k : NULL; }
static chash_t *as_hash(HCRYPTHASH h) { chash_t *x = (chash_t *) h; return x && x->magic == HASH_MAGIC ? x : NULL; }

static void en_clear(prov_t *p)
{
    for (int i = 0; i < p->en_count; i++) free(p->en[i]);
    free(p->en);
    p->en = NULL;
    p->en_count = p->en_pos = 0;
    p->en_max = 0;
}

static void prov_unref(prov_t *p)
{
    if (__atomic_sub_fetch(&p->refs, 1, __ATOMIC_SEQ_CST) > 0) return;
    en_clear(p);
    p->magic = 0;
    free(p);
}

/* CryptoAPI's output protocol: no buffer asks the size, a short buffer answers ERROR_MORE_DATA. */
static BOOL put_out(BYTE *pb, DWORD *plen, const void *data, DWORD len)
{
    if (!plen) return capi_fail(ERROR_INVALID_PARAMETER);
    if (!pb) { *plen = len; return TRUE; }
    if (*plen < len) { *plen = len; return capi_fail(ERROR_MORE_DATA); }
    memcpy(pb, data, len);
    *plen = len;
    return TRUE;
}

static int is_dir(const char *path) { struct stat st; return stat(path, &st) == 0 && S_ISDIR(st.st_mode); }

/* Removes a container folder and the files in it. */
static int remove_container(const char *dir)
{
    DIR *d = opendir(dir);
    if (!d) return -1;
    struct dirent *de;
    char path[4400];
    while ((de = readdir(d)))
        if (strcmp(de->d_name, ".") && strcmp(de->d_name, "..")) {
            snprintf(path, sizeof path, "%s/%s", dir, de->d_name);
            unlink(path);
        }
    closedir(d);
    return rmdir(dir);
}

static void file_path(const prov_t *p, const char *what, DWORD spec, char *out, size_t cap)
{
    if (spec) snprintf(out, cap, "%s/%s%u", p->dir, what, (unsigned) spec);
    else snprintf(out, cap, "%s/%s", p->dir, what);
}

/* The PIN a user gives now: the context's, else $CAPI_STUB_PIN (the provider's PIN dialog). */
static const char *given_pin(const prov_t *p)
{
    return p->pin_set ? p->pin : getenv("CAPI_STUB_PIN");
}

static int pin_ok(const prov_t *p)
{
    char path[4200];
    file_path(p, "pin", 0, path, sizeof path);
    char *pin = (char *) capi_read_file(path, NULL);
    if (!pin) return 1;
    const char *given = given_pin(p);
    int ok = given && strcmp(given, pin) == 0;
    free(pin);
    return ok;
}

/* ---- GOST R 34.10-2001 through libgcrypt ---- */

static void mpi_to32(gcry_mpi_t m, BYTE out[32])
{
    BYTE buf[64];
    size_t n = 0;
    gcry_mpi_print(GCRYMPI_FMT_USG, buf, sizeof buf, &n, m);
    memset(out, 0, 32);
    if (n <= 32) memcpy(out + 32 - n, buf, n);
}

/* The hash as the number e of GOST R 34.10: its bytes read little-endian (as BouncyCastle does). */
static gcry_mpi_t hash_to_e(const BYTE h[32])
{
    BYTE rev[32];
    gcry_mpi_t e = NULL;
    for (int i = 0; i < 32; i++) rev[i] = h[31 - i];
    gcry_mpi_scan(&e, GCRYMPI_FMT_USG, rev, 32, NULL);
    return e;
}

/* Signs a GOST R 34.11-94 hash; sig gets s||r big-endian (the X.509 form). */
static int gost_sign(gcry_sexp_t priv, const BYTE h[32], BYTE sig[64])
{
    gcry_mpi_t e = hash_to_e(h);
    gcry_sexp_t data = NULL, res = NULL;
    int rc = gcry_sexp_build(&data, NULL, "(data (flags gost) (value %m))", e);
    if (!rc) rc = gcry_pk_sign(&res, data, priv);
    if (!rc) {
        gcry_sexp_t r = gcry_sexp_find_token(res, "r", 0), s = gcry_sexp_find_token(res, "s", 0);
        gcry_mpi_t rm = r ? gcry_sexp_nth_mpi(r, 1, GCRYMPI_FMT_USG) : NULL;
        gcry_mpi_t sm = s ? gcry_sexp_nth_mpi(s, 1, GCRYMPI_FMT_USG) : NULL;
        if (rm && sm) { mpi_to32(sm, sig); mpi_to32(rm, sig + 32); } else rc = -1;
        gcry_mpi_release(rm); gcry_mpi_release(sm);
        gcry_sexp_release(r); gcry_sexp_release(s);
    }
    gcry_sexp_release(res); gcry_sexp_release(data); gcry_mpi_release(e);
    return rc;
}

/* Checks s||r (big-endian) over a hash; answers TRUE, or FALSE with the error set. */
static BOOL gost_verify(const ckey_t *k, const BYTE h[32], const BYTE sig[64])
{
    gcry_mpi_t e = hash_to_e(h);
    gcry_sexp_t pub = NULL, data = NULL, sv = NULL;
    int rc = gcry_sexp_build(&pub, NULL, "(public-key (ecc (curve %s) (q %b)))", k->oid, 65, k->q);
    if (!rc) rc = gcry_sexp_build(&data, NULL, "(data (flags gost) (value %m))", e);
    if (!rc) rc = gcry_sexp_build(&sv, NULL, "(sig-val (gost (r %b) (s %b)))", 32, sig + 32, 32, sig);
    int bad = rc ? 0 : gcry_pk_verify(sv, data, pub);
    gcry_sexp_release(pub); gcry_sexp_release(data); gcry_sexp_release(sv); gcry_mpi_release(e);
    if (rc) return capi_fail(NTE_BAD_KEY);
    return bad ? capi_fail(NTE_BAD_SIGNATURE) : TRUE;
}

static void gost_hash(const void *data, size_t len, BYTE h[32])
{
    gcry_md_hash_buffer(GCRY_MD_GOSTR3411_CP, h, data, len);
}

/* ---- keys ---- */

static ckey_t *key_new(prov_t *p, DWORD spec, DWORD algid, const char *oid)
{
    ckey_t *k = calloc(1, sizeof *k);
    if (!k) return NULL;
    k->magic = KEY_MAGIC;
    k->prov = p;
    if (p) __atomic_add_fetch(&p->refs, 1, __ATOMIC_SEQ_CST);
    k->spec = spec;
    k->algid = algid;
    snprintf(k->oid, sizeof k->oid, "%s", oid);
    return k;
}

static void key_free(ckey_t *k)
{
    gcry_sexp_release(k->priv);
    k->magic = 0;
    if (k->prov) prov_unref(k->prov);
    free(k);
}

/* Takes q from a libgcrypt key. */
static int key_take_q(ckey_t *k)
{
    gcry_sexp_t q = gcry_sexp_find_token(k->priv, "q", 0);
    size_t n = 0;
    const char *d = q ? gcry_sexp_nth_data(q, 1, &n) : NULL;
    int ok = d && n == 65 && d[0] == 4;
    if (ok) memcpy(k->q, d, 65);
    gcry_sexp_release(q);
    return ok ? 0 : -1;
}

/* Loads the key of a container (NULL with the error set if there is none). */
static ckey_t *key_load(prov_t *p, DWORD spec)
{
    char path[4200];
    size_t len = 0;
    if (p->verify || (spec != AT_KEYEXCHANGE && spec != AT_SIGNATURE)) { capi_fail(NTE_NO_KEY); return NULL; }
    file_path(p, "key", spec, path, sizeof path);
    BYTE *text = capi_read_file(path, &len);
    if (!text) { capi_fail(NTE_NO_KEY); return NULL; }
    BYTE *nl = memchr(text, '\n', len);
    ckey_t *k = NULL;
    if (nl) {
        *nl = 0;
        k = key_new(p, spec, spec == AT_SIGNATURE ? CALG_GR3410EL : CALG_DH_EL_SF, (char *) text);
        if (k && (gcry_sexp_new(&k->priv, nl + 1, len - (size_t) (nl + 1 - text), 1) || key_take_q(k))) {
            key_free(k);
            k = NULL;
        }
    }
    free(text);
    if (!k) capi_fail(NTE_BAD_KEY);
    return k;
}

CAPI_EXPORT BOOL CryptGenKey(HCRYPTPROV hProv, ALG_ID algid, DWORD flags, HCRYPTKEY *phKey)
{
    prov_t *p = as_prov(hProv);
    if (phKey) *phKey = 0;
    if (!p) return capi_fail(ERROR_INVALID_HANDLE);
    DWORD spec = algid == AT_SIGNATURE || algid == CALG_GR3410EL ? AT_SIGNATURE
               : algid == AT_KEYEXCHANGE || algid == CALG_DH_EL_SF ? AT_KEYEXCHANGE : 0;
    if (!spec) return capi_fail(NTE_BAD_ALGID);
    if ((flags >> 16) && (flags >> 16) != 512) return capi_fail(NTE_BAD_FLAGS);
    if (p->verify) return capi_fail(NTE_BAD_KEYSET);
    gcry_init();
    const char *oid = spec == AT_SIGNATURE ? OID_SIG_PARAMS : OID_XCH_PARAMS;
    ckey_t *k = key_new(p, spec, spec == AT_SIGNATURE ? CALG_GR3410EL : CALG_DH_EL_SF, oid);
    if (!k) return capi_fail(NTE_NO_MEMORY);
    gcry_sexp_t parms = NULL, pair = NULL;
    int rc = gcry_sexp_build(&parms, NULL, "(genkey (ecc (curve %s)))", oid);
    if (!rc) rc = gcry_pk_genkey(&pair, parms);
    if (!rc) k->priv = gcry_sexp_find_token(pair, "private-key", 0);
    gcry_sexp_release(parms);
    gcry_sexp_release(pair);
    if (rc || !k->priv || key_take_q(k)) { key_free(k); return capi_fail(NTE_FAIL); }

    size_t n = gcry_sexp_sprint(k->priv, GCRYSEXP_FMT_CANON, NULL, 0), head = strlen(oid) + 1;
    char *buf = malloc(head + n), path[4200];
    if (!buf) { key_free(k); return capi_fail(NTE_NO_MEMORY); }
    memcpy(buf, oid, head - 1);
    buf[head - 1] = '\n';
    gcry_sexp_sprint(k->priv, GCRYSEXP_FMT_CANON, buf + head, n);
    file_path(p, "key", spec, path, sizeof path);
    rc = capi_write_file(path, buf, head + n - 1);
    free(buf);
    file_path(p, "cert", spec, path, sizeof path);
    unlink(path);
    file_path(p, "pin", 0, path, sizeof path);
    const char *pin = given_pin(p);
    struct stat st;
    if (!rc && pin && *pin && stat(path, &st) != 0) rc = capi_write_file(path, pin, strlen(pin));
    if (rc) { key_free(k); return capi_fail(NTE_FAIL); }
    *phKey = (HCRYPTKEY) k;
    return TRUE;
}

CAPI_EXPORT BOOL CryptGetUserKey(HCRYPTPROV hProv, DWORD spec, HCRYPTKEY *phKey)
{
    prov_t *p = as_prov(hProv);
    if (phKey) *phKey = 0;
    if (!p) return capi_fail(ERROR_INVALID_HANDLE);
    gcry_init();
    ckey_t *k = key_load(p, spec);
    if (!k) return FALSE;
    *phKey = (HCRYPTKEY) k;
    return TRUE;
}

CAPI_EXPORT BOOL CryptDestroyKey(HCRYPTKEY hKey)
{
    ckey_t *k = as_key(hKey);
    if (!k) return capi_fail(NTE_BAD_KEY);
    key_free(k);
    return TRUE;
}

CAPI_EXPORT BOOL CryptGetKeyParam(HCRYPTKEY hKey, DWORD param, BYTE *pb, DWORD *plen, DWORD flags)
{
    (void) flags;
    ckey_t *k = as_key(hKey);
    if (!k) return capi_fail(NTE_BAD_KEY);
    DWORD v;
    switch (param) {
    case KP_ALGID: v = k->algid; return put_out(pb, plen, &v, 4);
    case KP_KEYLEN: v = 512; return put_out(pb, plen, &v, 4);
    case KP_CERTIFICATE: {
        if (!k->priv) return capi_fail(NTE_BAD_KEY);
        char path[4200];
        size_t n = 0;
        file_path(k->prov, "cert", k->spec, path, sizeof path);
        BYTE *der = capi_read_file(path, &n);
        if (!der) return capi_fail(SCARD_E_NO_SUCH_CERTIFICATE);
        BOOL ok = put_out(pb, plen, der, (DWORD) n);
        free(der);
        return ok;
    }
    default: return capi_fail(NTE_BAD_TYPE);
    }
}

CAPI_EXPORT BOOL CryptSetKeyParam(HCRYPTKEY hKey, DWORD param, const BYTE *pb, DWORD flags)
{
    (void) flags;
    ckey_t *k = as_key(hKey);
    if (!k) return capi_fail(NTE_BAD_KEY);
    if (param != KP_CERTIFICATE) return capi_fail(NTE_BAD_TYPE);
    if (!k->priv) return capi_fail(NTE_BAD_KEY);
    int tag;
    const BYTE *v;
    size_t vlen;
    const BYTE *end = pb ? der_next(pb, pb + 0x1000000, &tag, &v, &vlen) : NULL;
    if (!end || tag != 0x30) return capi_fail(CRYPT_E_ASN1_BADTAG);
    char path[4200];
    file_path(k->prov, "cert", k->spec, path, sizeof path);
    return capi_write_file(path, pb, (size_t) (end - pb)) ? capi_fail(NTE_FAIL) : TRUE;
}

/* ---- provider contexts ---- */

CAPI_EXPORT BOOL CryptAcquireContext(HCRYPTPROV *phProv, const char *container, const char *provider,
                                     DWORD type, DWORD flags)
{
    if (phProv) *phProv = 0;
    if (type != PROV_TYPE || (provider && *provider && strcmp(provider, PROV_NAME)))
        return capi_fail(NTE_KEYSET_NOT_DEF);
    prov_t *p = calloc(1, sizeof *p);
    if (!p) return capi_fail(NTE_NO_MEMORY);
    p->magic = PROV_MAGIC;
    p->refs = 1;
    p->machine = (flags & CRYPT_MACHINE_KEYSET) != 0;
    p->verify = (flags & CRYPT_VERIFYCONTEXT) == CRYPT_VERIFYCONTEXT;
    if (!p->verify) {
        if (!container || !*container) { free(p); return capi_fail(NTE_BAD_KEYSET); }
        capi_split_container(container, p->reader, p->name);
        capi_container_dir(p->machine, PROV_TYPE, container, p->dir, sizeof p->dir);
        int exists = is_dir(p->dir);
        if (flags & CRYPT_DELETEKEYSET) {
            int rc = exists ? remove_container(p->dir) : 0;
            free(p);
            return !exists ? capi_fail(NTE_BAD_KEYSET) : rc ? capi_fail(NTE_FAIL) : TRUE;
        }
        if (flags & CRYPT_NEWKEYSET) {
            if (exists) { free(p); return capi_fail(NTE_EXISTS); }
            char np[4500];
            snprintf(np, sizeof np, "%s/name", p->dir);
            if (capi_mkdirs(p->dir) || capi_write_file(np, p->name, strlen(p->name))) { free(p); return capi_fail(NTE_FAIL); }
        } else if (!exists) {
            free(p);
            return capi_fail(NTE_BAD_KEYSET);
        }
    }
    *phProv = (HCRYPTPROV) p;
    return TRUE;
}

CAPI_EXPORT BOOL CryptReleaseContext(HCRYPTPROV hProv, DWORD flags)
{
    (void) flags;
    prov_t *p = as_prov(hProv);
    if (!p) return capi_fail(ERROR_INVALID_HANDLE);
    prov_unref(p);
    return TRUE;
}

static int name_cmp(const void *a, const void *b) { return strcmp(*(char *const *) a, *(char *const *) b); }

/* Lists the containers of the context's keyset in the form the flags ask for. */
static void en_build(prov_t *p, DWORD flags)
{
    char base[4096], path[4400], reader[1024], name[3200], text[4400];
    en_clear(p);
    capi_containers_base(p->machine, PROV_TYPE, base, sizeof base);
    DIR *rd = opendir(base);
    struct dirent *r, *c;
    int cap = 0;
    while (rd && (r = readdir(rd))) {
        if (r->d_name[0] == '.') continue;
        snprintf(path, sizeof path, "%s/%s", base, r->d_name);
        DIR *cd = opendir(path);
        capi_unescape(r->d_name, reader, sizeof reader);
        while (cd && (c = readdir(cd))) {
            if (c->d_name[0] == '.') continue;
            capi_unescape(c->d_name, name, sizeof name);
            snprintf(text, sizeof text, "%s/%s/name", path, c->d_name);
            size_t n;
            BYTE *s = capi_read_file(text, &n);
            if (s) { snprintf(name, sizeof name, "%s", (char *) s); free(s); }
            if (flags & CRYPT_FQCN) snprintf(text, sizeof text, "\\\\.\\%s\\%s", reader, name);
            else if (flags & CRYPT_UNIQUE) snprintf(text, sizeof text, "%s\\\\%s", reader, name);
            else snprintf(text, sizeof text, "%s", name);
            if (p->en_count == cap) {
                char **more = realloc(p->en, sizeof(char *) * (size_t) (cap = cap ? 2 * cap : 16));
                if (!more) break;
                p->en = more;
            }
            p->en[p->en_count++] = strdup(text);
            if (strlen(text) + 1 > p->en_max) p->en_max = (DWORD) strlen(text) + 1;
        }
        if (cd) closedir(cd);
    }
    if (rd) closedir(rd);
    if (p->en_count) qsort(p->en, (size_t) p->en_count, sizeof(char *), name_cmp);
}

static BOOL put_string(BYTE *pb, DWORD *plen, const char *s) { return put_out(pb, plen, s, (DWORD) strlen(s) + 1); }

CAPI_EXPORT BOOL CryptGetProvParam(HCRYPTPROV hProv, DWORD param, BYTE *pb, DWORD *plen, DWORD flags)
{
    prov_t *p = as_prov(hProv);
    if (!p) return capi_fail(ERROR_INVALID_HANDLE);
    char text[1400];
    DWORD v[3];
    switch (param) {
    case PP_NAME: return put_string(pb, plen, PROV_NAME);
    case PP_VERSION:
        v[0] = PROV_MAJOR << 8 | PROV_MINOR;
        if (flags & CRYPT_BUILD_FLAG) /* the build: five decimal digits in the top nibbles */
            for (int i = 0, d = 10000; i < 5; i++, d /= 10)
                v[0] = (i ? v[0] : 0) | (DWORD) (PROV_BUILD / d % 10) << (28 - 4 * i);
        return put_out(pb, plen, v, 4);
    case PP_VERSION_EX: /* PkziBuild, SkziBuild, TypeDecimal */
        v[0] = v[1] = PROV_BUILD;
        v[2] = PROV_TYPE;
        return put_out(pb, plen, v, 12);
    case PP_KEYSET_TYPE:
        v[0] = p->machine ? CRYPT_MACHINE_KEYSET : 0;
        return put_out(pb, plen, v, 4);
    case PP_CONTAINER:
    case PP_UNIQUE_CONTAINER:
    case PP_FQCN_CONTAINER:
        if (p->verify) return capi_fail(NTE_BAD_KEYSET);
        if (param == PP_CONTAINER) snprintf(text, sizeof text, "%s", p->name);
        else if (param == PP_UNIQUE_CONTAINER) snprintf(text, sizeof text, "%s\\\\%s", p->reader, p->name);
        else snprintf(text, sizeof text, "\\\\.\\%s\\%s", p->reader, p->name);
        return put_string(pb, plen, text);
    case PP_ENUMCONTAINERS:
        if (!plen) return capi_fail(ERROR_INVALID_PARAMETER);
        if ((flags & CRYPT_FIRST) || !p->en) en_build(p, flags);
        if (p->en_pos >= p->en_count) return capi_fail(ERROR_NO_MORE_ITEMS);
        if (pb) {
            const char *s = p->en[p->en_pos];
            if (*plen < strlen(s) + 1) { *plen = p->en_max; return capi_fail(ERROR_MORE_DATA); }
            memcpy(pb, s, strlen(s) + 1);
            p->en_pos++;
            *plen = (DWORD) strlen(s) + 1; /* a fetched name gives its own length */
            return TRUE;
        }
        *plen = p->en_max; /* no buffer: the size of the longest name */
        return TRUE;
    default:
        return capi_fail(NTE_BAD_TYPE);
    }
}

CAPI_EXPORT BOOL CryptSetProvParam(HCRYPTPROV hProv, DWORD param, const BYTE *pb, DWORD flags)
{
    (void) flags;
    prov_t *p = as_prov(hProv);
    if (!p) return capi_fail(ERROR_INVALID_HANDLE);
    switch (param) {
    case PP_KEYEXCHANGE_PIN:
    case PP_SIGNATURE_PIN:
        p->pin_set = pb != NULL;
        snprintf(p->pin, sizeof p->pin, "%s", pb ? (const char *) pb : "");
        return TRUE;
    case PP_DELETEKEYSET:
        if (p->verify || !is_dir(p->dir)) return capi_fail(NTE_BAD_KEYSET);
        return remove_container(p->dir) ? capi_fail(NTE_FAIL) : TRUE;
    default:
        return capi_fail(NTE_BAD_TYPE);
    }
}

/* ---- hashes and signatures ---- */

CAPI_EXPORT BOOL CryptCreateHash(HCRYPTPROV hProv, ALG_ID algid, HCRYPTKEY hKey, DWORD flags, HCRYPTHASH *phHash)
{
    (void) hKey; (void) flags;
    prov_t *p = as_prov(hProv);
    if (phHash) *phHash = 0;
    if (!p) return capi_fail(ERROR_INVALID_HANDLE);
    if (algid != CALG_GR3411) return capi_fail(NTE_BAD_ALGID);
    gcry_init();
    chash_t *x = calloc(1, sizeof *x);
    if (!x) return capi_fail(NTE_NO_MEMORY);
    if (gcry_md_open(&x->md, GCRY_MD_GOSTR3411_CP, 0)) { free(x); return capi_fail(NTE_FAIL); }
    x->magic = HASH_MAGIC;
    x->prov = p;
    __atomic_add_fetch(&p->refs, 1, __ATOMIC_SEQ_CST);
    *phHash = (HCRYPTHASH) x;
    return TRUE;
}

CAPI_EXPORT BOOL CryptHashData(HCRYPTHASH hHash, const BYTE *pb, DWORD len, DWORD flags)
{
    (void) flags;
    chash_t *x = as_hash(hHash);
    if (!x) return capi_fail(NTE_BAD_HASH);
    if (x->done) return capi_fail(NTE_BAD_HASH_STATE);
    gcry_md_write(x->md, pb, len);
    return TRUE;
}

CAPI_EXPORT BOOL CryptDestroyHash(HCRYPTHASH hHash)
{
    chash_t *x = as_hash(hHash);
    if (!x) return capi_fail(NTE_BAD_HASH);
    gcry_md_close(x->md);
    x->magic = 0;
    prov_unref(x->prov);
    free(x);
    return TRUE;
}

static const BYTE *hash_value(chash_t *x)
{
    if (!x->done) { memcpy(x->val, gcry_md_read(x->md, 0), 32); x->done = 1; }
    return x->val;
}

/* Signs a hash with a container's key: out gets r||s little-endian (CryptoPro's order). */
static BOOL sign_with(prov_t *p, DWORD spec, const BYTE *h, BYTE *pb, DWORD *plen)
{
    if (!plen) return capi_fail(ERROR_INVALID_PARAMETER);
    ckey_t *k = key_load(p, spec);
    if (!k) return FALSE;
    BOOL ok = TRUE;
    BYTE sig[64];
    if (!pin_ok(p)) ok = capi_fail(NTE_BAD_KEYSET);
    else if (!pb) *plen = 64;
    else if (*plen < 64) { *plen = 64; ok = capi_fail(ERROR_MORE_DATA); }
    else if (gost_sign(k->priv, h, sig)) ok = capi_fail(NTE_FAIL);
    else {
        for (int i = 0; i < 64; i++) pb[i] = sig[63 - i];
        *plen = 64;
    }
    int err = errno;
    key_free(k);
    errno = err;
    return ok;
}

CAPI_EXPORT BOOL CryptSignHash(HCRYPTHASH hHash, DWORD spec, const char *descr, DWORD flags, BYTE *pb, DWORD *plen)
{
    (void) descr; (void) flags;
    chash_t *x = as_hash(hHash);
    if (!x) return capi_fail(NTE_BAD_HASH);
    return sign_with(x->prov, spec, pb ? hash_value(x) : NULL, pb, plen);
}

CAPI_EXPORT BOOL CryptVerifySignature(HCRYPTHASH hHash, const BYTE *pbSig, DWORD len, HCRYPTKEY hPubKey,
                                      const char *descr, DWORD flags)
{
    (void) descr; (void) flags;
    chash_t *x = as_hash(hHash);
    ckey_t *k = as_key(hPubKey);
    if (!x) return capi_fail(NTE_BAD_HASH);
    if (!k) return capi_fail(NTE_BAD_KEY);
    if (len != 64 || !pbSig) return capi_fail(NTE_BAD_SIGNATURE);
    BYTE sig[64];
    for (int i = 0; i < 64; i++) sig[i] = pbSig[63 - i];
    return gost_verify(k, hash_value(x), sig);
}

/* ---- public key info (crypt32) ---- */

/* SubjectPublicKeyInfo parts of a key: params SEQUENCE{param set, hash params}, key OCTET STRING. */
static void key_der(const ckey_t *k, BYTE params[64], size_t *np, BYTE key[70], size_t *nk)
{
    BYTE o1[32], o2[32], seq[64];
    size_t n1 = der_oid_from_text(k->oid, o1), n2 = der_oid_from_text(OID_HASH_PARAMS, o2);
    size_t s = der_put(seq, 6, o1, n1);
    s += der_put(seq + s, 6, o2, n2);
    *np = der_put(params, 0x30, seq, s);
    BYTE xy[64];
    for (int i = 0; i < 32; i++) { xy[i] = k->q[32 - i]; xy[32 + i] = k->q[64 - i]; }
    *nk = der_put(key, 4, xy, 64);
}

CAPI_EXPORT BOOL CryptExportPublicKeyInfoEx(HCRYPTPROV hProv, DWORD spec, DWORD enc, const char *oid, DWORD flags,
                                            void *aux, BYTE *pInfo, DWORD *pcbInfo)
{
    (void) enc; (void) flags; (void) aux;
    prov_t *p = as_prov(hProv);
    if (!p) return capi_fail(ERROR_INVALID_HANDLE);
    if (!pcbInfo) return capi_fail(ERROR_INVALID_PARAMETER);
    gcry_init();
    ckey_t *k = key_load(p, spec);
    if (!k) return FALSE;
    BYTE params[64], key[70];
    size_t np, nk;
    key_der(k, params, &np, key, &nk);
    key_free(k);
    const char *alg = oid && *oid ? oid : OID_GOST2001;
    size_t head = sizeof(CERT_PUBLIC_KEY_INFO), no = strlen(alg) + 1;
    DWORD size = (DWORD) (head + no + np + nk);
    if (!pInfo) { *pcbInfo = size; return TRUE; }
    if (*pcbInfo < size) { *pcbInfo = size; return capi_fail(ERROR_MORE_DATA); }
    CERT_PUBLIC_KEY_INFO *info = (CERT_PUBLIC_KEY_INFO *) pInfo;
    BYTE *at = pInfo + head;
    memset(info, 0, head);
    info->Algorithm.pszObjId = (char *) memcpy(at, alg, no);
    at += no;
    info->Algorithm.Parameters.cbData = (DWORD) np;
    info->Algorithm.Parameters.pbData = memcpy(at, params, np);
    at += np;
    info->PublicKey.cbData = (DWORD) nk;
    info->PublicKey.pbData = memcpy(at, key, nk);
    *pcbInfo = size;
    return TRUE;
}

/* Reads a GOST R 34.10-2001 CERT_PUBLIC_KEY_INFO into a public key (NULL with the error set). */
static ckey_t *import_info(prov_t *p, const CERT_PUBLIC_KEY_INFO *pi, DWORD algid)
{
    const char *alg = pi ? pi->Algorithm.pszObjId : NULL;
    if (!alg || (strcmp(alg, OID_GOST2001) && strcmp(alg, OID_GOST2001_DH))) { capi_fail(NTE_BAD_ALGID); return NULL; }
    const BYTE *pb = pi->Algorithm.Parameters.pbData, *v, *ov, *kv;
    size_t vlen, olen, klen;
    int tag, otag, ktag;
    char oid[64];
    if (!pb || !der_next(pb, pb + pi->Algorithm.Parameters.cbData, &tag, &v, &vlen) || tag != 0x30 ||
        !der_next(v, v + vlen, &otag, &ov, &olen) || otag != 6 ||
        !der_next(pi->PublicKey.pbData, pi->PublicKey.pbData + pi->PublicKey.cbData, &ktag, &kv, &klen) ||
        ktag != 4 || klen != 64) {
        capi_fail(NTE_BAD_DATA);
        return NULL;
    }
    der_oid_to_text(ov, olen, oid, sizeof oid);
    ckey_t *k = key_new(p, 0, algid ? algid : !strcmp(alg, OID_GOST2001_DH) ? CALG_DH_EL_SF : CALG_GR3410EL, oid);
    if (!k) { capi_fail(NTE_NO_MEMORY); return NULL; }
    k->q[0] = 4;
    for (int i = 0; i < 32; i++) { k->q[1 + i] = kv[31 - i]; k->q[33 + i] = kv[63 - i]; }
    return k;
}

CAPI_EXPORT BOOL CryptImportPublicKeyInfoEx(HCRYPTPROV hProv, DWORD enc, const CERT_PUBLIC_KEY_INFO *pInfo,
                                            ALG_ID aiKeyAlg, DWORD flags, void *aux, HCRYPTKEY *phKey)
{
    (void) enc; (void) flags; (void) aux;
    prov_t *p = as_prov(hProv);
    if (phKey) *phKey = 0;
    if (!p) return capi_fail(ERROR_INVALID_HANDLE);
    ckey_t *k = import_info(p, pInfo, aiKeyAlg);
    if (!k) return FALSE;
    *phKey = (HCRYPTKEY) k;
    return TRUE;
}

CAPI_EXPORT BOOL CryptSignCertificate(HCRYPTPROV hProv, DWORD spec, DWORD enc, const BYTE *pbTbs, DWORD cbTbs,
                                      const CRYPT_ALGORITHM_IDENTIFIER *pAlg, void *aux, BYTE *pbSig, DWORD *pcbSig)
{
    (void) enc; (void) aux;
    prov_t *p = as_prov(hProv);
    if (!p) return capi_fail(ERROR_INVALID_HANDLE);
    if (!pAlg || !pAlg->pszObjId || strcmp(pAlg->pszObjId, OID_GOST3411_2001)) return capi_fail(NTE_BAD_ALGID);
    gcry_init();
    BYTE h[32];
    if (pbSig) gost_hash(pbTbs, cbTbs, h);
    return sign_with(p, spec, h, pbSig, pcbSig);
}

CAPI_EXPORT BOOL CryptVerifyCertificateSignature(HCRYPTPROV hProv, DWORD enc, const BYTE *pb, DWORD cb,
                                                 const CERT_PUBLIC_KEY_INFO *pPublicKey)
{
    (void) enc;
    /* SEQUENCE { toBeSigned, AlgorithmIdentifier, BIT STRING signature } */
    const BYTE *v, *tbs, *next, *av, *ov, *sv, *tv;
    size_t vlen, alen, olen, slen, tlen;
    int tag, atag, otag, stag, ttag;
    char oid[64];
    if (!pb || !der_next(pb, pb + cb, &tag, &v, &vlen) || tag != 0x30 || !(next = der_next(tbs = v, v + vlen, &ttag, &tv, &tlen)) ||
        !(next = der_next(next, v + vlen, &atag, &av, &alen)) || atag != 0x30 || !der_next(av, av + alen, &otag, &ov, &olen) ||
        otag != 6 || !der_next(next, v + vlen, &stag, &sv, &slen) || stag != 3)
        return capi_fail(CRYPT_E_ASN1_BADTAG);
    der_oid_to_text(ov, olen, oid, sizeof oid);
    if (strcmp(oid, OID_GOST3411_2001)) return capi_fail(NTE_BAD_ALGID);
    if (slen != 65 || sv[0] != 0) return capi_fail(NTE_BAD_SIGNATURE);
    gcry_init();
    ckey_t *k = import_info(as_prov(hProv), pPublicKey, 0);
    if (!k) return FALSE;
    BYTE h[32];
    gost_hash(tbs, (size_t) (tv + tlen - tbs), h);
    BOOL ok = gost_verify(k, h, sv + 1);
    int err = errno;
    key_free(k);
    errno = err;
    return ok;
}

/* ---- data protection (DPAPI) ---- */

#define DP_MAGIC "CDP1"

/* The user's secret, made on first use. */
static int dp_key(BYTE key[32])
{
    char path[4200];
    size_t n = 0;
    snprintf(path, sizeof path, "%s/dpapi.key", capi_dir());
    BYTE *k = capi_read_file(path, &n);
    if (k && n == 32) { memcpy(key, k, 32); free(k); return 0; }
    free(k);
    gcry_randomize(key, 32, GCRY_STRONG_RANDOM);
    return capi_mkdirs(capi_dir()) || capi_write_file(path, key, 32) ? -1 : 0;
}

static gcry_cipher_hd_t dp_cipher(const BYTE *iv)
{
    BYTE key[32];
    gcry_cipher_hd_t c = NULL;
    if (dp_key(key) || gcry_cipher_open(&c, GCRY_CIPHER_AES256, GCRY_CIPHER_MODE_GCM, 0)) return NULL;
    if (gcry_cipher_setkey(c, key, 32) || gcry_cipher_setiv(c, iv, 12)) { gcry_cipher_close(c); return NULL; }
    return c;
}

/* Output blob: "CDP1", 12-byte nonce, ciphertext, 16-byte tag; malloc'ed (Marshal.FreeHGlobal frees it). */
CAPI_EXPORT BOOL CryptProtectData(const CRYPT_DATA_BLOB *in, const WCHAR *descr, const CRYPT_DATA_BLOB *entropy,
                                  void *reserved, void *prompt, DWORD flags, CRYPT_DATA_BLOB *out)
{
    (void) descr; (void) entropy; (void) reserved; (void) prompt; (void) flags;
    if (!in || !out) return capi_fail(ERROR_INVALID_PARAMETER);
    gcry_init();
    DWORD n = in->cbData, size = 4 + 12 + n + 16;
    BYTE *blob = malloc(size);
    if (!blob) return capi_fail(ERROR_NOT_ENOUGH_MEMORY);
    memcpy(blob, DP_MAGIC, 4);
    gcry_create_nonce(blob + 4, 12);
    gcry_cipher_hd_t c = dp_cipher(blob + 4);
    if (!c || gcry_cipher_encrypt(c, blob + 16, n, in->pbData, n) || gcry_cipher_gettag(c, blob + 16 + n, 16)) {
        gcry_cipher_close(c);
        free(blob);
        return capi_fail(NTE_FAIL);
    }
    gcry_cipher_close(c);
    out->cbData = size;
    out->pbData = blob;
    return TRUE;
}

CAPI_EXPORT BOOL CryptUnprotectData(const CRYPT_DATA_BLOB *in, WCHAR **ppDescr, const CRYPT_DATA_BLOB *entropy,
                                    void *reserved, void *prompt, DWORD flags, CRYPT_DATA_BLOB *out)
{
    (void) entropy; (void) reserved; (void) prompt; (void) flags;
    if (!in || !out) return capi_fail(ERROR_INVALID_PARAMETER);
    if (ppDescr) *ppDescr = NULL;
    if (in->cbData < 32 || memcmp(in->pbData, DP_MAGIC, 4)) return capi_fail(NTE_BAD_DATA);
    gcry_init();
    DWORD n = in->cbData - 32;
    BYTE *data = malloc(n ? n : 1);
    if (!data) return capi_fail(ERROR_NOT_ENOUGH_MEMORY);
    gcry_cipher_hd_t c = dp_cipher(in->pbData + 4);
    if (!c || gcry_cipher_decrypt(c, data, n, in->pbData + 16, n) || gcry_cipher_checktag(c, in->pbData + 16 + n, 16)) {
        gcry_cipher_close(c);
        free(data);
        return capi_fail(NTE_BAD_DATA);
    }
    gcry_cipher_close(c);
    out->cbData = n;
    out->pbData = data;
    return TRUE;
}
