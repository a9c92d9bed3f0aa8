/* Stand-ins. As a library: Windows' session and drive calls; the drive is the folder USB_DRIVE while it exists.
   As a program: the music player and update tool, writing its arguments to <its path>.args. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

int WTSRegisterSessionNotification()
{
    return 1;
}

int GetLogicalDriveStrings(int size, char *buffer)
{
    const char *drive = getenv("USB_DRIVE");
    if (!drive || access(drive, F_OK))
        return 0;
    memset(buffer, 0, size);
    return strlen(strcpy(buffer, drive)) + 1;
}

void *CreateFile()
{
    return (void *)1;
}

int CloseHandle()
{
    return 1;
}

int DeviceIoControl(void *device, int code, void *in, int in_size, char *out, int out_size)
{
    memset(out, 0, out_size);
    out[12] = 20;
    out[16] = 100;
    strncpy(out + 20, getenv("USB_VENDOR") ?: "", 79);
    strncpy(out + 100, getenv("USB_PRODUCT") ?: "", 99);
    return 1;
}

int main(int argc, char **argv)
{
    char path[4096];
    snprintf(path, sizeof path, "%s.args", argv[0]);
    FILE *file = fopen(path, "w");
    for (int i = 1; i < argc; i++)
        fprintf(file, "%s\n", argv[i]);
    fclose(file);
    fclose(stdout);
    fclose(stderr);
    sleep(60);
    return 0;
}
