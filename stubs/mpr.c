/* Stand-in for Windows' mpr.dll: WNetAddConnection2 and WNetCancelConnection2 as CNet declares them.
   Connecting maps the drive name (here an absolute path) to the share (here a folder of this
   machine) as a symbolic link, replacing an older one; cancelling removes the link.
   Sign-in is not rebuilt: user and password are not checked. */
#include <sys/stat.h>
#include <unistd.h>

#define ERROR_ALREADY_ASSIGNED 85
#define ERROR_BAD_NET_NAME     67
#define ERROR_NOT_CONNECTED    2250

typedef struct
{
    int scope, type, display, usage;
    const char *local, *remote, *comment, *provider;
} NETRESOURCE;

int WNetAddConnection2(NETRESOURCE *res, const char *password, const char *user, int flags)
{
    struct stat st;

    if (stat(res->remote, &st) != 0 || !S_ISDIR(st.st_mode))
        return ERROR_BAD_NET_NAME;
    if (lstat(res->local, &st) == 0 && S_ISLNK(st.st_mode))
        unlink(res->local);
    return symlink(res->remote, res->local) == 0 ? 0 : ERROR_ALREADY_ASSIGNED;
}

int WNetCancelConnection2(const char *local, unsigned flags, int force)
{
    struct stat st;

    if (lstat(local, &st) != 0 || !S_ISLNK(st.st_mode))
        return ERROR_NOT_CONNECTED;
    return unlink(local) == 0 ? 0 : ERROR_NOT_CONNECTED;
}
