/*
 * Stand-in for Windows CE's coredll.dll: the five registry functions that GalleBex.Registry imports
 * and the GetFileAttributes that the folder scans call.
 *
 * The registry is one plain-text file, read at each call and written at each change, at the
 * path in COREDLL_REGISTRY, else ~/.coredll_registry. A key is a section, a value a line:
 *
 *   [HKEY_LOCAL_MACHINE\SOFTWARE\DirMap\Settings]
 *   DefaultLocation=sz:/home/me/
 *   Color_Folder=dword:00000008
 *   @=sz:the default value
 *
 * Other value types are kept as hex(TYPE):byte,byte,... Keys and names compare without regard
 * to case. Strings come from Mono as UTF-8; string data is UTF-16 in memory, UTF-8 in the file.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/stat.h>
#include <sys/statvfs.h>

#define ERROR_SUCCESS 0
#define ERROR_FILE_NOT_FOUND 2
#define ERROR_INVALID_HANDLE 6
#define ERROR_MORE_DATA 234

#define REG_SZ 1
#define REG_DWORD 4

typedef struct {
	int key;
	char *name;
	uint32_t type;
	uint32_t size;
	unsigned char *data;
} value;

typedef struct {
	char **keys;
	int nkeys;
	value *values;
	int nvalues;
} registry;

static const char *roots[] = { "HKEY_CLASSES_ROOT", "HKEY_CURRENT_USER", "HKEY_LOCAL_MACHINE", "HKEY_USERS" };

/* Paths of the open keys; a handle is its index here plus one. */
static char **handles;
static int nhandles;

static const char *registry_file(void)
{
	static char path[4096];
	const char *env = getenv("COREDLL_REGISTRY");
	if (env && *env)
		return env;
	snprintf(path, sizeof path, "%s/.coredll_registry", getenv("HOME") ? getenv("HOME") : ".");
	return path;
}

static const char *handle_path(uint32_t h)
{
	if (h >= 0x80000000u && h <= 0x80000003u)
		return roots[h - 0x80000000u];
	if (h >= 1 && h <= (uint32_t)nhandles)
		return handles[h - 1];
	return NULL;
}

/* "parent\sub" without the backslashes that sub starts or ends with. */
static char *join_path(const char *parent, const char *sub)
{
	size_t len;
	char *path;
	if (!sub)
		sub = "";
	while (*sub == '\\')
		sub++;
	len = strlen(sub);
	while (len > 0 && sub[len - 1] == '\\')
		len--;
	path = malloc(strlen(parent) + len + 2);
	if (len == 0)
		strcpy(path, parent);
	else
		sprintf(path, "%s\\%.*s", parent, (int)len, sub);
	return path;
}

static int find_key(registry *r, const char *key)
{
	for (int i = 0; i < r->nkeys; i++)
		if (strcasecmp(r->keys[i], key) == 0)
			return i;
	return -1;
}

static int add_key(registry *r, const char *key)
{
	int i = find_key(r, key);
	if (i >= 0)
		return i;
	r->keys = realloc(r->keys, (r->nkeys + 1) * sizeof *r->keys);
	r->keys[r->nkeys] = strdup(key);
	return r->nkeys++;
}

/* A key exists when it has a section, or when one of its subkeys has. */
static int key_exists(registry *r, const char *key)
{
	size_t len = strlen(key);
	for (int i = 0; i < r->nkeys; i++)
		if (strncasecmp(r->keys[i], key, len) == 0 && (r->keys[i][len] == 0 || r->keys[i][len] == '\\'))
			return 1;
	return 0;
}

static value *find_value(registry *r, int key, const char *name)
{
	for (int i = 0; i < r->nvalues; i++)
		if (r->values[i].key == key && strcasecmp(r->values[i].name, name) == 0)
			return &r->values[i];
	return NULL;
}

static void set_value(registry *r, int key, const char *name, uint32_t type, const unsigned char *data, uint32_t size)
{
	value *v = find_value(r, key, name);
	if (!v) {
		r->values = realloc(r->values, (r->nvalues + 1) * sizeof *r->values);
		v = &r->values[r->nvalues++];
		v->key = key;
		v->name = strdup(name);
	} else {
		free(v->data);
	}
	v->type = type;
	v->size = size;
	v->data = malloc(size ? size : 1);
	if (size)
		memcpy(v->data, data, size);
}

/* UTF-8 text to UTF-16LE with its terminator. */
static unsigned char *utf8_to_utf16(const char *s, uint32_t *size)
{
	const unsigned char *p = (const unsigned char *)s;
	unsigned char *out = malloc(strlen(s) * 4 + 2);
	uint32_t n = 0;
	while (*p) {
		uint32_t c = *p++;
		int more = c >= 0xF0 ? 3 : c >= 0xE0 ? 2 : c >= 0xC0 ? 1 : 0;
		if (more)
			c &= 0x3F >> more;
		while (more-- > 0 && (*p & 0xC0) == 0x80)
			c = (c << 6) | (*p++ & 0x3F);
		if (c >= 0x10000) {
			c -= 0x10000;
			uint32_t hi = 0xD800 | (c >> 10);
			out[n++] = hi & 0xFF;
			out[n++] = hi >> 8;
			c = 0xDC00 | (c & 0x3FF);
		}
		out[n++] = c & 0xFF;
		out[n++] = c >> 8;
	}
	out[n++] = 0;
	out[n++] = 0;
	*size = n;
	return out;
}

/* UTF-16LE up to its terminator, written as UTF-8. */
static void write_utf16(FILE *f, const unsigned char *d, uint32_t size)
{
	for (uint32_t i = 0; i + 1 < size; i += 2) {
		uint32_t c = d[i] | (d[i + 1] << 8);
		if (c == 0)
			break;
		if (c >= 0xD800 && c < 0xDC00 && i + 3 < size) {
			c = 0x10000 + ((c - 0xD800) << 10) + ((d[i + 2] | (d[i + 3] << 8)) - 0xDC00);
			i += 2;
		}
		if (c < 0x80) {
			fputc(c, f);
		} else if (c < 0x800) {
			fputc(0xC0 | (c >> 6), f);
			fputc(0x80 | (c & 0x3F), f);
		} else if (c < 0x10000) {
			fputc(0xE0 | (c >> 12), f);
			fputc(0x80 | ((c >> 6) & 0x3F), f);
			fputc(0x80 | (c & 0x3F), f);
		} else {
			fputc(0xF0 | (c >> 18), f);
			fputc(0x80 | ((c >> 12) & 0x3F), f);
			fputc(0x80 | ((c >> 6) & 0x3F), f);
			fputc(0x80 | (c & 0x3F), f);
		}
	}
}

static void parse_value(registry *r, int key, char *line)
{
	char *eq = strchr(line, '=');
	char *name = line, *data;
	unsigned int type;
	if (!eq || key < 0)
		return;
	*eq = 0;
	data = eq + 1;
	if (strcmp(name, "@") == 0)
		name = "";
	if (strncmp(data, "sz:", 3) == 0) {
		uint32_t size;
		unsigned char *s = utf8_to_utf16(data + 3, &size);
		set_value(r, key, name, REG_SZ, s, size);
		free(s);
	} else if (strncmp(data, "dword:", 6) == 0) {
		uint32_t v = (uint32_t)strtoul(data + 6, NULL, 16);
		unsigned char b[4] = { v & 0xFF, (v >> 8) & 0xFF, (v >> 16) & 0xFF, v >> 24 };
		set_value(r, key, name, REG_DWORD, b, 4);
	} else if (sscanf(data, "hex(%u):", &type) == 1) {
		char *p = strchr(data, ':') + 1;
		unsigned char *b = malloc(strlen(p) / 2 + 1);
		uint32_t n = 0;
		while (*p) {
			char *end;
			unsigned long byte = strtoul(p, &end, 16);
			if (end == p)
				break;
			b[n++] = (unsigned char)byte;
			p = *end == ',' ? end + 1 : end;
		}
		set_value(r, key, name, type, b, n);
		free(b);
	}
}

static void load(registry *r)
{
	char line[8192];
	int key = -1;
	FILE *f = fopen(registry_file(), "r");
	memset(r, 0, sizeof *r);
	if (!f)
		return;
	while (fgets(line, sizeof line, f)) {
		line[strcspn(line, "\r\n")] = 0;
		if (line[0] == '[' && line[strlen(line) - 1] == ']') {
			line[strlen(line) - 1] = 0;
			key = add_key(r, line + 1);
		} else if (line[0] != 0 && line[0] != ';') {
			parse_value(r, key, line);
		}
	}
	fclose(f);
}

static void save(registry *r)
{
	FILE *f = fopen(registry_file(), "w");
	if (!f)
		return;
	for (int k = 0; k < r->nkeys; k++) {
		fprintf(f, "[%s]\n", r->keys[k]);
		for (int i = 0; i < r->nvalues; i++) {
			value *v = &r->values[i];
			if (v->key != k)
				continue;
			fprintf(f, "%s=", v->name[0] ? v->name : "@");
			if (v->type == REG_SZ) {
				fputs("sz:", f);
				write_utf16(f, v->data, v->size);
			} else if (v->type == REG_DWORD && v->size == 4) {
				fprintf(f, "dword:%08x", v->data[0] | (v->data[1] << 8) | (v->data[2] << 16) | ((uint32_t)v->data[3] << 24));
			} else {
				fprintf(f, "hex(%u):", v->type);
				for (uint32_t j = 0; j < v->size; j++)
					fprintf(f, j ? ",%02x" : "%02x", v->data[j]);
			}
			fputc('\n', f);
		}
		fputc('\n', f);
	}
	fclose(f);
}

static void release(registry *r)
{
	for (int i = 0; i < r->nkeys; i++)
		free(r->keys[i]);
	for (int i = 0; i < r->nvalues; i++) {
		free(r->values[i].name);
		free(r->values[i].data);
	}
	free(r->keys);
	free(r->values);
}

static uint32_t new_handle(char *path)
{
	for (int i = 0; i < nhandles; i++)
		if (!handles[i]) {
			handles[i] = path;
			return i + 1;
		}
	handles = realloc(handles, (nhandles + 1) * sizeof *handles);
	handles[nhandles++] = path;
	return nhandles;
}

int RegOpenKeyEx(uint32_t hKey, const char *lpSubKey, int ulOptions, int samDesired, uint32_t *phkResult)
{
	registry r;
	const char *parent = handle_path(hKey);
	char *path;
	int found;
	*phkResult = 0;
	if (!parent)
		return ERROR_INVALID_HANDLE;
	path = join_path(parent, lpSubKey);
	load(&r);
	found = key_exists(&r, path);
	release(&r);
	if (!found) {
		free(path);
		return ERROR_FILE_NOT_FOUND;
	}
	*phkResult = new_handle(path);
	return ERROR_SUCCESS;
}

int RegCreateKeyEx(uint32_t hKey, const char *lpSubKey, int Reserved, const char *lpClass, int dwOptions,
	int samDesired, void *lpSecurityAttributes, uint32_t *phkResult, uint32_t *lpdwDisposition)
{
	registry r;
	const char *parent = handle_path(hKey);
	char *path;
	*phkResult = 0;
	if (!parent)
		return ERROR_INVALID_HANDLE;
	path = join_path(parent, lpSubKey);
	load(&r);
	*lpdwDisposition = key_exists(&r, path) ? 2 : 1;
	if (find_key(&r, path) < 0) {
		add_key(&r, path);
		save(&r);
	}
	release(&r);
	*phkResult = new_handle(path);
	return ERROR_SUCCESS;
}

int RegCloseKey(uint32_t hKey)
{
	if (hKey < 1 || hKey > (uint32_t)nhandles || !handles[hKey - 1])
		return ERROR_INVALID_HANDLE;
	free(handles[hKey - 1]);
	handles[hKey - 1] = NULL;
	return ERROR_SUCCESS;
}

int RegQueryValueEx(uint32_t hKey, const char *lpValueName, int lpReserved, int *lpType, unsigned char *lpData, int *lpcbData)
{
	registry r;
	const char *path = handle_path(hKey);
	value *v;
	int rc = ERROR_SUCCESS;
	if (!path)
		return ERROR_INVALID_HANDLE;
	load(&r);
	v = find_value(&r, find_key(&r, path), lpValueName ? lpValueName : "");
	if (!v) {
		*lpcbData = 0;
		rc = ERROR_FILE_NOT_FOUND;
	} else {
		if (lpType)
			*lpType = v->type;
		if (lpData && (uint32_t)*lpcbData < v->size)
			rc = ERROR_MORE_DATA;
		else if (lpData)
			memcpy(lpData, v->data, v->size);
		*lpcbData = v->size;
	}
	release(&r);
	return rc;
}

int RegSetValueExW(uint32_t hKey, const char *lpValueName, int Reserved, uint32_t dwType, const unsigned char *lpData, int cbData)
{
	registry r;
	const char *path = handle_path(hKey);
	if (!path)
		return ERROR_INVALID_HANDLE;
	load(&r);
	set_value(&r, add_key(&r, path), lpValueName ? lpValueName : "", dwType, lpData, cbData);
	save(&r);
	release(&r);
	return ERROR_SUCCESS;
}

/*
 * Attributes of a file or folder: the in-ROM bit 0x40 for one on a read-only file system,
 * which is what ROM is here; 0xFFFFFFFF where it cannot be read. Backslashes stand for '/'.
 */
uint32_t GetFileAttributes(const char *lpFileName)
{
	struct stat st;
	struct statvfs vfs;
	uint32_t attributes = 0;
	char *path = strdup(lpFileName);
	for (char *p = path; *p; p++)
		if (*p == '\\')
			*p = '/';
	if (stat(path, &st) != 0 || statvfs(path, &vfs) != 0) {
		free(path);
		return 0xFFFFFFFFu;
	}
	free(path);
	if (S_ISDIR(st.st_mode))
		attributes |= 0x10;
	if (vfs.f_flag & ST_RDONLY)
		attributes |= 0x40;
	return attributes ? attributes : 0x80;
}
