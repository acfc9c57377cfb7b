/*
 * Stand-in for the native PeerMediaWrapper.dll. SystemAppRunningCount counts the running
 * processes of one application: id 3, the desktop streamer, is a process whose
 * /proc/<pid>/comm is DesktopStreamer; other ids count 0.
 */
#include <ctype.h>
#include <dirent.h>
#include <stdio.h>
#include <string.h>

#define ID_APP_DESKTOP_STREAMER 3

int SystemAppRunningCount(int iAppID)
{
    char path[300];
    char comm[64];
    int count = 0;
    struct dirent *entry;
    DIR *proc;

    if (iAppID != ID_APP_DESKTOP_STREAMER || (proc = opendir("/proc")) == NULL)
        return 0;
    while ((entry = readdir(proc)) != NULL) {
        if (!isdigit((unsigned char)entry->d_name[0]))
            continue;
        snprintf(path, sizeof(path), "/proc/%s/comm", entry->d_name);
        FILE *file = fopen(path, "r");
        if (file == NULL)
            continue;
        if (fgets(comm, sizeof(comm), file) != NULL && strcmp(comm, "DesktopStreamer\n") == 0)
            count++;
        fclose(file);
    }
    closedir(proc);
    return count;
}
