/*
 * winapi.c - stand-in for the few Windows API functions that the desktop
 * code path of SSM Matrix Rail calls through P/Invoke, so that it runs under
 * Mono on Linux.  Mono's dllmap (LorvoRa.dll.config, VelroVan.dll.config and
 * "SSM Matrix Rail.exe.config") sends these DLL names here:
 *
 *   Advapi32.dll  RegCreateKeyExA, RegOpenKeyExA, RegCloseKey, RegDeleteKeyA,
 *                 RegQueryValueExA, RegSetValueExA, RegDeleteValueA,
 *                 RegEnumKeyExA, RegEnumValueA   (LorvoRa BaseRegistry)
 *   Kernel32.dll  QueryPerformanceCounter, QueryPerformanceFrequency
 *                 (LorvoRa.Time.Ticker), GetWindowsDirectoryA,
 *                 GetLogicalDriveStringsA (TrackerLoggingForm, OpenSaveDialog)
 *   msvcrt.dll    _spawnl (TrackerLoggingForm: the log opened in Notepad)
 *   wininet.dll   InternetGetConnectedState (HomepageForm: crash reports)
 *
 * With LD_PRELOAD it also stands in for a COM port's modem lines on a pty
 * (see ioctl below), so that the serial link can run over socat.
 *
 * The signatures follow the DllImport declarations of the project, not the
 * Windows headers (unused pointers are passed as int).  Registry handles are
 * pointer-sized, as on Windows; the stand-in's handles and the root keys fit
 * in their low 32 bits, which is all it reads of hKey.
 *
 * The registry is kept in one text file, ~/.ssm-winapi-registry:
 *   [HKEY_CURRENT_USER\Software\Key]     one line per key
 *   name=type:hexdata                    its values (1 REG_SZ, 3 REG_BINARY, 4 REG_DWORD)
 * It is read again at every call and written back after every change.
 * The performance counter reads clock_gettime in 100 ns units (10 MHz, the
 * frequency Windows reports).  The machine
 * counts as offline.  The Windows directory is the directory of this library,
 * where the build puts Notepad.exe, a stand-in that shows a text file.
 *
 * Build: gcc -shared -fPIC -o libwinapi.so winapi.c
 */

#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <limits.h>
#include <pthread.h>
#include <pwd.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <stdarg.h>
#include <sys/ioctl.h>
#include <sys/wait.h>
#include <time.h>
#include <unistd.h>

#define ERROR_SUCCESS 0
#define ERROR_FILE_NOT_FOUND 2
#define ERROR_ACCESS_DENIED 5
#define ERROR_INVALID_HANDLE 6
#define ERROR_MORE_DATA 234
#define ERROR_NO_MORE_ITEMS 259

#define REG_SZ 1
#define REG_CREATED_NEW_KEY 1
#define REG_OPENED_EXISTING_KEY 2

struct value
{
	char *key;
	char *name;
	uint32_t type;
	uint32_t size;
	unsigned char *data;
};

static const char *_roots[] =
{
	"HKEY_CLASSES_ROOT", "HKEY_CURRENT_USER", "HKEY_LOCAL_MACHINE", "HKEY_USERS",
	"HKEY_PERFORMANCE_DATA", "HKEY_CURRENT_CONFIG", "HKEY_DYN_DATA"
};

static pthread_mutex_t _lock = PTHREAD_MUTEX_INITIALIZER;
static char **_keys;		/* full paths of the keys, roots excluded */
static int _keyCount;
static struct value *_values;
static int _valueCount;
static char **_handles;		/* open handle n is _handles[n - 1], the key's path */
static int _handleCount;

/* ---------------------------------------------------------------- store */

static const char *store_path(void)
{
	static char path[4096];
	const char *home = getenv("HOME");
	if (home == NULL || *home == '\0')
		home = getpwuid(getuid())->pw_dir;
	snprintf(path, sizeof(path), "%s/.ssm-winapi-registry", home);
	return path;
}

static void clear_store(void)
{
	int i;
	for (i = 0; i < _keyCount; i++)
		free(_keys[i]);
	for (i = 0; i < _valueCount; i++)
	{
		free(_values[i].key);
		free(_values[i].name);
		free(_values[i].data);
	}
	free(_keys);
	free(_values);
	_keys = NULL;
	_values = NULL;
	_keyCount = 0;
	_valueCount = 0;
}

static int find_key(const char *path)
{
	int i;
	for (i = 0; i < _keyCount; i++)
		if (strcasecmp(_keys[i], path) == 0)
			return i;
	return -1;
}

static int is_root(const char *path)
{
	size_t i;
	for (i = 0; i < sizeof(_roots) / sizeof(_roots[0]); i++)
		if (strcasecmp(_roots[i], path) == 0)
			return 1;
	return 0;
}

static int key_exists(const char *path)
{
	return is_root(path) || find_key(path) >= 0;
}

static int find_value(const char *key, const char *name)
{
	int i;
	for (i = 0; i < _valueCount; i++)
		if (strcasecmp(_values[i].key, key) == 0 && strcasecmp(_values[i].name, name) == 0)
			return i;
	return -1;
}

static void add_key(const char *path)
{
	_keys = realloc(_keys, (_keyCount + 1) * sizeof(char *));
	_keys[_keyCount++] = strdup(path);
}

static void set_value(const char *key, const char *name, uint32_t type, const unsigned char *data, uint32_t size)
{
	int i = find_value(key, name);
	if (i < 0)
	{
		_values = realloc(_values, (_valueCount + 1) * sizeof(struct value));
		i = _valueCount++;
		_values[i].key = strdup(key);
		_values[i].name = strdup(name);
	}
	else
		free(_values[i].data);
	_values[i].type = type;
	_values[i].size = size;
	_values[i].data = malloc(size + 1);
	if (size > 0)
		memcpy(_values[i].data, data, size);
}

static void load_store(void)
{
	FILE *f;
	char *line = NULL;
	size_t cap = 0;
	ssize_t len;
	char *key = NULL;

	clear_store();
	f = fopen(store_path(), "r");
	if (f == NULL)
		return;
	while ((len = getline(&line, &cap, f)) > 0)
	{
		if (line[len - 1] == '\n')
			line[--len] = '\0';
		if (len >= 2 && line[0] == '[' && line[len - 1] == ']')
		{
			line[len - 1] = '\0';
			free(key);
			key = strdup(line + 1);
			if (!is_root(key))
				add_key(key);
		}
		else if (key != NULL && strrchr(line, '=') != NULL)
		{
			char *eq = strrchr(line, '=');
			char *hex = strchr(eq, ':');
			uint32_t size, j;
			unsigned char *data;
			unsigned int byte;
			*eq = '\0';
			if (hex == NULL)
				continue;
			size = strlen(hex + 1) / 2;
			data = malloc(size + 1);
			for (j = 0; j < size; j++)
			{
				sscanf(hex + 1 + 2 * j, "%2x", &byte);
				data[j] = (unsigned char)byte;
			}
			set_value(key, line, (uint32_t)strtoul(eq + 1, NULL, 10), data, size);
			free(data);
		}
	}
	free(key);
	free(line);
	fclose(f);
}

static void save_key(FILE *f, const char *key)
{
	int i;
	uint32_t j;
	fprintf(f, "[%s]\n", key);
	for (i = 0; i < _valueCount; i++)
	{
		if (strcasecmp(_values[i].key, key) != 0)
			continue;
		fprintf(f, "%s=%u:", _values[i].name, _values[i].type);
		for (j = 0; j < _values[i].size; j++)
			fprintf(f, "%02x", _values[i].data[j]);
		fprintf(f, "\n");
	}
}

static void save_store(void)
{
	char tmp[4200];
	FILE *f;
	size_t i;
	int k;

	snprintf(tmp, sizeof(tmp), "%s.%d", store_path(), (int)getpid());
	f = fopen(tmp, "w");
	if (f == NULL)
		return;
	for (i = 0; i < sizeof(_roots) / sizeof(_roots[0]); i++)
		for (k = 0; k < _valueCount; k++)
			if (strcasecmp(_values[k].key, _roots[i]) == 0)
			{
				save_key(f, _roots[i]);
				break;
			}
	for (k = 0; k < _keyCount; k++)
		save_key(f, _keys[k]);
	fclose(f);
	rename(tmp, store_path());
}

/* -------------------------------------------------------------- handles */

/* The path of an open key (root or handle), or NULL for an invalid handle. */
static const char *handle_path(uint32_t hKey)
{
	if (hKey >= 0x80000000u && hKey <= 0x80000006u)
		return _roots[hKey - 0x80000000u];
	if (hKey >= 1 && (int)hKey <= _handleCount)
		return _handles[hKey - 1];
	return NULL;
}

static uint32_t new_handle(const char *path)
{
	int i;
	for (i = 0; i < _handleCount; i++)
		if (_handles[i] == NULL)
			break;
	if (i == _handleCount)
		_handles = realloc(_handles, ++_handleCount * sizeof(char *));
	_handles[i] = strdup(path);
	return (uint32_t)i + 1;
}

/* hKey's path joined with subKey (NULL or "" for the key itself); empty
   parts are skipped, so a trailing backslash is allowed. */
static char *join_path(const char *parent, const char *subKey)
{
	char *path = malloc(strlen(parent) + (subKey ? strlen(subKey) : 0) + 2);
	char *out;
	strcpy(path, parent);
	out = path + strlen(path);
	while (subKey != NULL && *subKey != '\0')
	{
		if (*subKey == '\\')
		{
			subKey++;
			continue;
		}
		*out++ = '\\';
		while (*subKey != '\0' && *subKey != '\\')
			*out++ = *subKey++;
	}
	*out = '\0';
	return path;
}

/* The direct subkeys of path, in alphabetical order: the index-th one. */
static const char *child_key(const char *path, int index)
{
	size_t len = strlen(path);
	const char *best = NULL, *last = NULL;
	int i, n;
	for (n = 0; n <= index; n++)
	{
		best = NULL;
		for (i = 0; i < _keyCount; i++)
		{
			const char *name = _keys[i] + len + 1;
			if (strncasecmp(_keys[i], path, len) != 0 || _keys[i][len] != '\\' || strchr(name, '\\') != NULL)
				continue;
			if ((last == NULL || strcasecmp(name, last) > 0) && (best == NULL || strcasecmp(name, best) < 0))
				best = name;
		}
		if (best == NULL)
			return NULL;
		last = best;
	}
	return best;
}

/* ------------------------------------------------------------- Advapi32 */

int RegCreateKeyExA(uint32_t hKey, const char *lpSubKey, int reserved, char *keyClass, int ulOptions,
	int samDesired, void *securityAttributes, uintptr_t *phkResult, uint32_t *disposition)
{
	const char *parent;
	char *path, *p;
	int ret = ERROR_INVALID_HANDLE;

	pthread_mutex_lock(&_lock);
	load_store();
	parent = handle_path(hKey);
	if (parent != NULL && key_exists(parent))
	{
		path = join_path(parent, lpSubKey);
		if (disposition != NULL)
			*disposition = key_exists(path) ? REG_OPENED_EXISTING_KEY : REG_CREATED_NEW_KEY;
		/* every missing key on the way is created as well */
		p = path[strlen(parent)] != '\0' ? path + strlen(parent) : NULL;
		while (p != NULL)
		{
			p = strchr(p + 1, '\\');
			if (p != NULL)
				*p = '\0';
			if (!key_exists(path))
				add_key(path);
			if (p != NULL)
				*p = '\\';
		}
		save_store();
		*phkResult = new_handle(path);
		free(path);
		ret = ERROR_SUCCESS;
	}
	pthread_mutex_unlock(&_lock);
	return ret;
}

int RegOpenKeyExA(uint32_t hKey, const char *lpSubKey, int ulOptions, int samDesired, uintptr_t *phkResult)
{
	const char *parent;
	char *path;
	int ret = ERROR_INVALID_HANDLE;

	pthread_mutex_lock(&_lock);
	load_store();
	parent = handle_path(hKey);
	if (parent != NULL)
	{
		path = join_path(parent, lpSubKey);
		ret = ERROR_FILE_NOT_FOUND;
		if (key_exists(path))
		{
			*phkResult = new_handle(path);
			ret = ERROR_SUCCESS;
		}
		free(path);
	}
	pthread_mutex_unlock(&_lock);
	return ret;
}

int RegCloseKey(uint32_t hKey)
{
	int ret = ERROR_INVALID_HANDLE;

	pthread_mutex_lock(&_lock);
	if (hKey >= 0x80000000u && hKey <= 0x80000006u)
		ret = ERROR_SUCCESS;
	else if (handle_path(hKey) != NULL)
	{
		free(_handles[hKey - 1]);
		_handles[hKey - 1] = NULL;
		ret = ERROR_SUCCESS;
	}
	pthread_mutex_unlock(&_lock);
	return ret;
}

int RegDeleteKeyA(uint32_t hKey, const char *subKeyName)
{
	const char *parent;
	char *path;
	int i, ret = ERROR_INVALID_HANDLE;

	pthread_mutex_lock(&_lock);
	load_store();
	parent = handle_path(hKey);
	if (parent != NULL)
	{
		path = join_path(parent, subKeyName);
		i = find_key(path);
		if (i < 0)
			ret = is_root(path) ? ERROR_ACCESS_DENIED : ERROR_FILE_NOT_FOUND;
		else if (child_key(path, 0) != NULL)
			ret = ERROR_ACCESS_DENIED;	/* as on Windows: only a key without subkeys */
		else
		{
			int v;
			free(_keys[i]);
			_keys[i] = _keys[--_keyCount];
			for (v = _valueCount - 1; v >= 0; v--)
				if (strcasecmp(_values[v].key, path) == 0)
				{
					free(_values[v].key);
					free(_values[v].name);
					free(_values[v].data);
					memmove(&_values[v], &_values[v + 1], (_valueCount - v - 1) * sizeof(struct value));
					_valueCount--;
				}
			save_store();
			ret = ERROR_SUCCESS;
		}
		free(path);
	}
	pthread_mutex_unlock(&_lock);
	return ret;
}

/* REG_SZ data that was stored without its terminating null is read back
   with one, as the ANSI registry functions do. */
int RegQueryValueExA(uint32_t hKey, const char *lpValueName, int lpReserved, int *lpType,
	unsigned char *lpData, int *lpcbData)
{
	const char *key;
	int i, ret = ERROR_INVALID_HANDLE;

	pthread_mutex_lock(&_lock);
	load_store();
	key = handle_path(hKey);
	if (key != NULL)
	{
		i = find_value(key, lpValueName ? lpValueName : "");
		ret = ERROR_FILE_NOT_FOUND;
		if (i >= 0)
		{
			struct value *v = &_values[i];
			uint32_t size = v->size;
			if (v->type == REG_SZ && (size == 0 || v->data[size - 1] != '\0'))
				v->data[size++] = '\0';
			if (lpType != NULL)
				*lpType = (int)v->type;
			ret = ERROR_SUCCESS;
			if (lpData != NULL && lpcbData != NULL && (uint32_t)*lpcbData < size)
				ret = ERROR_MORE_DATA;
			else if (lpData != NULL)
				memcpy(lpData, v->data, size);
			if (lpcbData != NULL)
				*lpcbData = (int)size;
		}
	}
	pthread_mutex_unlock(&_lock);
	return ret;
}

int RegSetValueExA(uint32_t hKey, const char *lpValueName, uint32_t reserved, uint32_t dwType,
	const unsigned char *lpData, uint32_t cbData)
{
	const char *key;
	int ret = ERROR_INVALID_HANDLE;

	pthread_mutex_lock(&_lock);
	load_store();
	key = handle_path(hKey);
	if (key != NULL)
	{
		ret = ERROR_FILE_NOT_FOUND;
		if (key_exists(key))
		{
			set_value(key, lpValueName ? lpValueName : "", dwType, lpData, lpData ? cbData : 0);
			save_store();
			ret = ERROR_SUCCESS;
		}
	}
	pthread_mutex_unlock(&_lock);
	return ret;
}

int RegDeleteValueA(uint32_t hKey, const char *valueName)
{
	const char *key;
	int i, ret = ERROR_INVALID_HANDLE;

	pthread_mutex_lock(&_lock);
	load_store();
	key = handle_path(hKey);
	if (key != NULL)
	{
		i = find_value(key, valueName ? valueName : "");
		ret = ERROR_FILE_NOT_FOUND;
		if (i >= 0)
		{
			free(_values[i].key);
			free(_values[i].name);
			free(_values[i].data);
			memmove(&_values[i], &_values[i + 1], (_valueCount - i - 1) * sizeof(struct value));
			_valueCount--;
			save_store();
			ret = ERROR_SUCCESS;
		}
	}
	pthread_mutex_unlock(&_lock);
	return ret;
}

/* lpcName: the buffer size in characters; on return the name's length. */
static int copy_name(const char *name, char *lpName, int *lpcName)
{
	int len = (int)strlen(name);
	if (*lpcName <= len)
		return ERROR_MORE_DATA;
	memcpy(lpName, name, len + 1);
	*lpcName = len;
	return ERROR_SUCCESS;
}

int RegEnumKeyExA(uint32_t hKey, int dwIndex, char *lpName, int *lpcName, int lpReserved,
	int lpClass, int lpcbClass, int lpftLastWriteTime)
{
	const char *key, *name;
	int ret = ERROR_INVALID_HANDLE;

	pthread_mutex_lock(&_lock);
	load_store();
	key = handle_path(hKey);
	if (key != NULL)
	{
		name = dwIndex >= 0 ? child_key(key, dwIndex) : NULL;
		ret = name != NULL ? copy_name(name, lpName, lpcName) : ERROR_NO_MORE_ITEMS;
	}
	pthread_mutex_unlock(&_lock);
	return ret;
}

/* lpData and lpcbData are declared by value (always 0): the data is not returned. */
int RegEnumValueA(uint32_t hKey, int dwIndex, char *lpValueName, int *lpcbValueName, int lpReserved,
	int *lpType, unsigned char lpData, int lpcbData)
{
	const char *key;
	int i, n = 0, ret = ERROR_INVALID_HANDLE;

	pthread_mutex_lock(&_lock);
	load_store();
	key = handle_path(hKey);
	if (key != NULL)
	{
		ret = ERROR_NO_MORE_ITEMS;
		for (i = 0; i < _valueCount; i++)
		{
			if (strcasecmp(_values[i].key, key) != 0)
				continue;
			if (n++ == dwIndex)
			{
				if (lpType != NULL)
					*lpType = (int)_values[i].type;
				ret = copy_name(_values[i].name, lpValueName, lpcbValueName);
				break;
			}
		}
	}
	pthread_mutex_unlock(&_lock);
	return ret;
}

/* ------------------------------------------------------------- Kernel32 */

int QueryPerformanceCounter(int64_t *lpPerformanceCount)
{
	struct timespec ts;
	clock_gettime(CLOCK_MONOTONIC, &ts);
	*lpPerformanceCount = (int64_t)ts.tv_sec * 10000000 + ts.tv_nsec / 100;
	return 1;
}

int QueryPerformanceFrequency(int64_t *lpFrequency)
{
	*lpFrequency = 10000000;
	return 1;
}

/* The directory of this library. */
int GetWindowsDirectoryA(char *sb, int maxSize)
{
	Dl_info info;
	char dir[4096] = ".";
	char full[PATH_MAX];
	int len;
	if (dladdr((void *)GetWindowsDirectoryA, &info) && info.dli_fname != NULL && strrchr(info.dli_fname, '/') != NULL)
	{
		snprintf(dir, sizeof(dir), "%s", info.dli_fname);
		*strrchr(dir, '/') = '\0';
		if (realpath(dir, full) != NULL)
			strcpy(dir, full);
	}
	len = (int)strlen(dir);
	if (len >= maxSize)
		return len + 1;
	memcpy(sb, dir, len + 1);
	return len;
}

/* One drive, the root: "/\0\0". */
int GetLogicalDriveStringsA(int nBufferLength, char *lpBuffer)
{
	if (nBufferLength < 3)
		return 3;
	memcpy(lpBuffer, "/\0", 3);
	return 2;
}

/* --------------------------------------------------------------- msvcrt */

/* mode 0 (_P_WAIT) returns the exit code, any other mode the process id.
   Backslashes in cmdname are taken as path separators. */
int _spawnl(int mode, const char *cmdname, const char *app, const char *arg1, const char *none)
{
	char *path = strdup(cmdname);
	char *p;
	pid_t pid;
	int status;

	for (p = path; *p != '\0'; p++)
		if (*p == '\\')
			*p = '/';
	if (access(path, X_OK) != 0)
	{
		free(path);
		return -1;
	}
	pid = fork();
	if (pid == 0)
	{
		execl(path, app, arg1, (char *)NULL);
		_exit(127);
	}
	free(path);
	if (pid < 0)
		return -1;
	if (mode == 0)
	{
		if (waitpid(pid, &status, 0) < 0)
			return -1;
		return WEXITSTATUS(status);
	}
	return (int)pid;
}

/* -------------------------------------------------------------- wininet */

/* This machine has no internet. */
int InternetGetConnectedState(int *lpdwFlags, int dwReserved)
{
	*lpdwFlags = 0;
	return 0;
}

/* ------------------------------------------------------------- COM port */

/* A COM port here is a pty (socat) bridged to the sensor stand-in.  Mono's
   SerialPort sets the DTR and RTS lines when it opens a port, which a pty
   refuses; with this library in LD_PRELOAD a pty takes the modem-line calls
   as a COM port without those lines would. */
int ioctl(int fd, unsigned long request, ...)
{
	static int (*real_ioctl)(int, unsigned long, void *);
	va_list ap;
	void *arg;
	int rc;

	va_start(ap, request);
	arg = va_arg(ap, void *);
	va_end(ap);
	if (real_ioctl == NULL)
		real_ioctl = (int (*)(int, unsigned long, void *))dlsym(RTLD_NEXT, "ioctl");
	rc = real_ioctl(fd, request, arg);
	if (rc < 0 && errno == ENOTTY && (request == TIOCMGET || request == TIOCMSET || request == TIOCMBIS || request == TIOCMBIC))
	{
		if (request == TIOCMGET)
			*(int *)arg = 0;
		return 0;
	}
	return rc;
}
