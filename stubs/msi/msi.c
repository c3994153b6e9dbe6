/*
 * Stand-in for Windows Installer (msi.dll), which these Linux machines lack.
 *
 * The build (stubs/msi/msi.targets) compiles it with gcc into the programs' output folder as
 * libmsi.dll.so, a name that both .NET and Mono try for DllImport("msi.dll"), so the programs'
 * own DllImport lines load it unchanged. Strings are UTF-8, as CharSet.Auto gives on Linux.
 *
 * Its record is where Windows Installer keeps its own: registry keys under HKEY_LOCAL_MACHINE,
 * here in Mono's file registry (one folder a key, lower-case, values in values.xml) in the folder
 * that MONO_REGISTRY_PATH names (Mono's default /etc/mono/registry otherwise), so that the
 * programs' registry reads under Mono see the same record:
 *   SOFTWARE\Classes\Installer\UpgradeCodes\<packed upgrade code>: a value per related product,
 *       named by its packed product code;
 *   SOFTWARE\Microsoft\Windows\CurrentVersion\Installer\UserData\S-1-5-18\Products\<packed
 *       product code>\InstallProperties: DisplayName, DisplayVersion, LocalPackage; and
 *       ...\Products\<packed product code>\Patches\<packed patch code>: DisplayName.
 * A packed code is the GUID's hex digits, the first three groups reversed and the bytes of the
 * last two swapped.
 *
 * Only the calls the programs make are answered: MsiEnumRelatedProducts, MsiGetProductInfo
 * (VersionString), MsiInstallProduct on a recorded package (REMOVE=ALL takes its product out of
 * the record; a repair leaves the record as it is) and MsiRemovePatches, which the msiexec
 * stand-in (msiexec.c) calls.
 */
#define _GNU_SOURCE
#include <ctype.h>
#include <dirent.h>
#include <ftw.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/stat.h>

#define ERROR_SUCCESS 0u
#define ERROR_INVALID_PARAMETER 87u
#define ERROR_MORE_DATA 234u
#define ERROR_NO_MORE_ITEMS 259u
#define ERROR_UNKNOWN_PRODUCT 1605u
#define ERROR_UNKNOWN_PROPERTY 1608u
#define ERROR_INSTALL_PACKAGE_OPEN_FAILED 1619u
#define ERROR_UNKNOWN_PATCH 1647u

#define UPGRADE_CODES "SOFTWARE\\Classes\\Installer\\UpgradeCodes"
#define PRODUCTS "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Installer\\UserData\\S-1-5-18\\Products"

/* The folder of a registry key under HKEY_LOCAL_MACHINE. */
static void key_dir(char *out, size_t size, const char *key)
{
    const char *root = getenv("MONO_REGISTRY_PATH");
    int n = snprintf(out, size, "%s/LocalMachine/", root && *root ? root : "/etc/mono/registry");
    for (; *key && n + 1 < (int)size; key++)
        out[n++] = *key == '\\' ? '/' : (char)tolower((unsigned char)*key);
    out[n] = 0;
}

static int key_exists(const char *key)
{
    char dir[4096];
    struct stat st;
    key_dir(dir, sizeof dir, key);
    return stat(dir, &st) == 0 && S_ISDIR(st.st_mode);
}

/* GUID text to its packed form (upper case); the same swap turns a packed code back. */
static int pack(const char *guid, char out[33])
{
    static const int at[32] = { 7, 6, 5, 4, 3, 2, 1, 0, 11, 10, 9, 8, 15, 14, 13, 12,
                                17, 16, 19, 18, 21, 20, 23, 22, 25, 24, 27, 26, 29, 28, 31, 30 };
    char hex[32];
    int n = 0;
    for (; *guid; guid++) {
        if (isxdigit((unsigned char)*guid) && n < 32)
            hex[n++] = (char)toupper((unsigned char)*guid);
        else if (*guid != '{' && *guid != '}' && *guid != '-')
            return 0;
    }
    if (n != 32)
        return 0;
    for (n = 0; n < 32; n++)
        out[n] = hex[at[n]];
    out[32] = 0;
    return 1;
}

static void unpack(const char *packed, char *guid)
{
    char hex[33];
    pack(packed, hex);
    sprintf(guid, "{%.8s-%.4s-%.4s-%.4s-%.12s}", hex, hex + 8, hex + 12, hex + 16, hex + 20);
}

static char *read_values(const char *key, char *path, size_t size)
{
    key_dir(path, size, key);
    strncat(path, "/values.xml", size - strlen(path) - 1);
    FILE *f = fopen(path, "rb");
    if (!f)
        return NULL;
    fseek(f, 0, SEEK_END);
    long len = ftell(f);
    fseek(f, 0, SEEK_SET);
    char *text = malloc((size_t)len + 1);
    if (text && fread(text, 1, (size_t)len, f) != (size_t)len) {
        free(text);
        text = NULL;
    }
    if (text)
        text[len] = 0;
    fclose(f);
    return text;
}

/* Copies XML text up to the first stop character, with its entities undone. */
static const char *unescape(const char *p, char stop, char *out, size_t size)
{
    static const char *names[] = { "&lt;", "&gt;", "&amp;", "&quot;", "&apos;" };
    static const char chars[] = "<>&\"'";
    size_t n = 0;
    while (*p && *p != stop) {
        char c = *p++;
        if (c == '&')
            for (int i = 0; i < 5; i++)
                if (strncmp(p - 1, names[i], strlen(names[i])) == 0) {
                    c = chars[i];
                    p += strlen(names[i]) - 1;
                    break;
                }
        if (n + 1 < size)
            out[n++] = c;
    }
    out[n] = 0;
    return p;
}

/* The next <value> element of a values.xml from p: its name, its text and where it starts;
   returns the end of the element, NULL when there is none. */
static const char *next_value(const char *p, const char **start, char *name, size_t name_size,
                              char *text, size_t text_size)
{
    const char *at = strstr(p, "<value name=\"");
    if (!at)
        return NULL;
    *start = at;
    p = unescape(at + 13, '"', name, name_size);
    p = strchr(p, '>');
    if (!p)
        return NULL;
    if (p[-1] == '/') {
        text[0] = 0;
        return p + 1;
    }
    p = unescape(p + 1, '<', text, text_size);
    p = strstr(p, "</value>");
    return p ? p + 8 : NULL;
}

static int get_value(const char *key, const char *name, char *out, size_t size)
{
    char path[4096], found[512];
    const char *start;
    char *text = read_values(key, path, sizeof path);
    const char *p = text;
    int ok = 0;
    while (p && !ok && (p = next_value(p, &start, found, sizeof found, out, size)))
        ok = strcasecmp(found, name) == 0;
    free(text);
    return ok;
}

/* Removes a value from a key's values.xml; the key stays. */
static void remove_value(const char *key, const char *name)
{
    char path[4096], found[512], value[4096];
    const char *start, *end;
    char *text = read_values(key, path, sizeof path);
    for (const char *p = text; p && (end = next_value(p, &start, found, sizeof found, value, sizeof value)); p = end) {
        if (strcasecmp(found, name) != 0)
            continue;
        FILE *f = fopen(path, "wb");
        if (f) {
            fwrite(text, 1, (size_t)(start - text), f);
            fputs(end + (*end == '\n'), f);
            fclose(f);
        }
        break;
    }
    free(text);
}

static int remove_entry(const char *path, const struct stat *st, int flag, struct FTW *ftw)
{
    (void)st; (void)flag; (void)ftw;
    return remove(path);
}

static void remove_key(const char *key)
{
    char dir[4096];
    key_dir(dir, sizeof dir, key);
    nftw(dir, remove_entry, 16, FTW_DEPTH | FTW_PHYS);
}

unsigned int MsiEnumRelatedProducts(const char *upgradeCode, unsigned int reserved, unsigned int index,
                                    char *productBuf)
{
    char packed[33], key[512], path[4096], name[512], text[4096];
    const char *start;
    if (!upgradeCode || reserved || !productBuf || !pack(upgradeCode, packed))
        return ERROR_INVALID_PARAMETER;
    snprintf(key, sizeof key, UPGRADE_CODES "\\%s", packed);
    char *values = read_values(key, path, sizeof path);
    unsigned int result = ERROR_NO_MORE_ITEMS;
    for (const char *p = values; p && (p = next_value(p, &start, name, sizeof name, text, sizeof text));) {
        if (strlen(name) == 32 && pack(name, packed) && index-- == 0) {
            unpack(name, productBuf);
            result = ERROR_SUCCESS;
            break;
        }
    }
    free(values);
    return result;
}

unsigned int MsiGetProductInfo(const char *product, const char *property, char *valueBuf, int *len)
{
    char packed[33], key[512], value[4096];
    if (!product || !property || !pack(product, packed) || (valueBuf && !len))
        return ERROR_INVALID_PARAMETER;
    snprintf(key, sizeof key, PRODUCTS "\\%s", packed);
    if (!key_exists(key))
        return ERROR_UNKNOWN_PRODUCT;
    strncat(key, "\\InstallProperties", sizeof key - strlen(key) - 1);
    if (strcmp(property, "VersionString") != 0 || !get_value(key, "DisplayVersion", value, sizeof value))
        return ERROR_UNKNOWN_PROPERTY;
    int length = (int)strlen(value);
    unsigned int result = ERROR_SUCCESS;
    if (valueBuf && *len > length)
        strcpy(valueBuf, value);
    else if (valueBuf)
        result = ERROR_MORE_DATA;
    if (len)
        *len = length;
    return result;
}

unsigned int MsiInstallProduct(const char *packagePath, const char *commandLine)
{
    char key[512], dir[4096], package[4096];
    if (!packagePath)
        return ERROR_INVALID_PARAMETER;
    key_dir(dir, sizeof dir, PRODUCTS);
    DIR *products = opendir(dir);
    struct dirent *entry;
    unsigned int result = ERROR_INSTALL_PACKAGE_OPEN_FAILED;
    while (products && (entry = readdir(products))) {
        snprintf(key, sizeof key, PRODUCTS "\\%s\\InstallProperties", entry->d_name);
        if (entry->d_name[0] == '.' || !get_value(key, "LocalPackage", package, sizeof package)
            || strcasecmp(package, packagePath) != 0)
            continue;
        result = ERROR_SUCCESS;
        if (commandLine && strcasestr(commandLine, "REMOVE=ALL")) {
            char packed[33];
            pack(entry->d_name, packed);
            snprintf(key, sizeof key, PRODUCTS "\\%s", packed);
            remove_key(key);
            key_dir(dir, sizeof dir, UPGRADE_CODES);
            DIR *codes = opendir(dir);
            struct dirent *code;
            while (codes && (code = readdir(codes))) {
                snprintf(key, sizeof key, UPGRADE_CODES "\\%s", code->d_name);
                if (code->d_name[0] != '.')
                    remove_value(key, packed);
            }
            if (codes)
                closedir(codes);
        }
        break;
    }
    if (products)
        closedir(products);
    return result;
}

unsigned int MsiRemovePatches(const char *patchList, const char *productCode, int uninstallType,
                              const char *propertyList)
{
    char packed[33], key[512], patch[4096];
    (void)uninstallType; (void)propertyList;
    if (!patchList || !productCode || !pack(productCode, packed))
        return ERROR_INVALID_PARAMETER;
    snprintf(key, sizeof key, PRODUCTS "\\%s", packed);
    if (!key_exists(key))
        return ERROR_UNKNOWN_PRODUCT;
    snprintf(patch, sizeof patch, "%s", patchList);
    for (char *code = strtok(patch, ";"); code; code = strtok(NULL, ";")) {
        char packed_patch[33];
        if (!pack(code, packed_patch))
            return ERROR_INVALID_PARAMETER;
        snprintf(key, sizeof key, PRODUCTS "\\%s\\Patches\\%s", packed, packed_patch);
        if (!key_exists(key))
            return ERROR_UNKNOWN_PATCH;
        remove_key(key);
    }
    return ERROR_SUCCESS;
}
