/*
 * Stand-in for rapi.dll, the desktop side of ActiveSync through which the wait dialogs reach the
 * Windows CE handheld. Mono loads it as librapi.so from beside the program.
 *
 * The handheld's storage is the folder named by the environment variable RAPI_DEVICE: the device
 * file \FlashDisk\Application Data\devicedemo\Inventory.db is
 * $RAPI_DEVICE/FlashDisk/Application Data/devicedemo/Inventory.db. When the variable is unset or
 * the folder does not exist, the device is not connected. Only the calls that the dialogs make
 * are here, with the signatures that they declare; a handle is a file descriptor, -1 is the
 * invalid handle. A session runs from CeRapiInit to CeRapiUninit; CeRapiInit within a session
 * fails with CERAPI_E_ALREADYINITIALIZED.
 */
#include <fcntl.h>
#include <iconv.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <unistd.h>

#define GENERIC_READ 0x80000000u
#define GENERIC_WRITE 0x40000000u
#define CREATE_NEW 1
#define OPEN_EXISTING 3
#define E_FAIL ((int)0x80004005)
#define CERAPI_E_ALREADYINITIALIZED ((int)0x80041001)
#define INVALID_HANDLE ((intptr_t)-1)

/* The device's folder, or NULL when no device is connected. */
static const char *device_root(void)
{
    const char *root = getenv("RAPI_DEVICE");
    struct stat st;
    return root != NULL && stat(root, &st) == 0 && S_ISDIR(st.st_mode) ? root : NULL;
}

/* Writes the host path of a device file name (UTF-16) into out; 0 when there is none. */
static int host_path(const uint16_t *name, char *out, size_t size)
{
    const char *root = device_root();
    size_t root_len, in_left = 0, out_left, r;
    char *in = (char *)name, *p;
    iconv_t cd;
    if (root == NULL || (root_len = strlen(root)) >= size)
        return 0;
    while (name[in_left] != 0)
        in_left++;
    in_left *= 2;
    memcpy(out, root, root_len);
    p = out + root_len;
    out_left = size - root_len - 1;
    cd = iconv_open("UTF-8", "UTF-16LE");
    r = iconv(cd, &in, &in_left, &p, &out_left);
    iconv_close(cd);
    if (r == (size_t)-1)
        return 0;
    *p = 0;
    for (p = out + root_len; *p != 0; p++)
        if (*p == '\\')
            *p = '/';
    return 1;
}

/* Whether a session is open. */
static int initialized;

int CeRapiInit(void)
{
    if (device_root() == NULL)
        return E_FAIL;
    if (initialized)
        return CERAPI_E_ALREADYINITIALIZED;
    initialized = 1;
    return 0;
}

unsigned int CeRapiUninit(void)
{
    if (!initialized)
        return E_FAIL;
    initialized = 0;
    return 0;
}

intptr_t CeCreateFile(const uint16_t *name, unsigned int access, int share, int security, int disposition, int flags, int template_file)
{
    char path[4096];
    int mode = (access & GENERIC_READ) && (access & GENERIC_WRITE) ? O_RDWR : (access & GENERIC_WRITE) ? O_WRONLY : O_RDONLY;
    if (disposition == CREATE_NEW)
        mode |= O_CREAT | O_EXCL;
    else if (disposition != OPEN_EXISTING)
        return INVALID_HANDLE;
    if (!host_path(name, path, sizeof path))
        return INVALID_HANDLE;
    return open(path, mode, 0644);
}

int CeGetFileSize(int handle, int size_high)
{
    struct stat st;
    return fstat(handle, &st) == 0 ? (int)st.st_size : -1;
}

int CeReadFile(int handle, void *buffer, int to_read, int *read_count, int overlapped)
{
    ssize_t n = 0, r = 1;
    while (n < to_read && (r = read(handle, (char *)buffer + n, to_read - n)) > 0)
        n += r;
    *read_count = (int)n;
    return r >= 0;
}

int CeWriteFile(intptr_t handle, const void *buffer, int to_write, int *written, int overlapped)
{
    ssize_t n = 0, r = 0;
    while (n < to_write && (r = write((int)handle, (const char *)buffer + n, to_write - n)) > 0)
        n += r;
    *written = (int)n;
    return n == to_write;
}

int CeCloseHandle(intptr_t handle)
{
    return close((int)handle) == 0;
}

/* Tells whether the file is there; the found data is left as it is, since the dialogs read only
   the handle. */
int CeFindFirstFile(const uint16_t *name, void *find_data)
{
    char path[4096];
    struct stat st;
    return host_path(name, path, sizeof path) && stat(path, &st) == 0 ? 1 : -1;
}

int CeDeleteFile(const uint16_t *name)
{
    char path[4096];
    return host_path(name, path, sizeof path) && unlink(path) == 0;
}
