/*
 * Stand-in for Windows' kernel32, which Mono on Linux lacks. It holds only the functions the
 * program calls: INI reading and writing for IniFile, and a plain stand-in for the machine's first
 * physical disk for MachineIdentity.GetPhysicalDriveSerial, whose serial number is this machine's
 * identity from /etc/machine-id. The build on Linux compiles it into libkernel32.so.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <fcntl.h>
#include <unistd.h>

#define STORAGE_QUERY_PROPERTY 0x2D1400

/* Laid out as MachineIdentity.NativeMethods.StorageDescriptor reads it. */
typedef struct
{
    uint32_t Version, Size;
    char Reserved1, Reserved2;
    uint8_t Flags1, Flags2;
    uint32_t VendorOffset, ProductOffset, RevisionOffset, SerialNumberOffset;
    int32_t PropertyType;
    uint32_t Reserved3;
    void *Buffer;
} StorageDescriptor;

/* Reads the whole file; an absent file reads as empty. */
static char *read_file(const char *path)
{
    FILE *file = fopen(path, "rb");
    long size = 0;
    char *text;
    if (file != NULL)
    {
        fseek(file, 0, SEEK_END);
        size = ftell(file);
        fseek(file, 0, SEEK_SET);
    }
    text = calloc(size + 1, 1);
    if (file != NULL)
    {
        size = (long)fread(text, 1, size, file);
        text[size] = '\0';
        fclose(file);
    }
    return text;
}

/* Copies the line's text between from and to, spaces and line breaks trimmed, into out. */
static void trimmed(const char *from, const char *to, char *out, size_t size)
{
    size_t length;
    while (from < to && (*from == ' ' || *from == '\t'))
    {
        from++;
    }
    while (to > from && (to[-1] == ' ' || to[-1] == '\t' || to[-1] == '\r' || to[-1] == '\n'))
    {
        to--;
    }
    length = (size_t)(to - from) < size - 1 ? (size_t)(to - from) : size - 1;
    memcpy(out, from, length);
    out[length] = '\0';
}

/*
 * Finds key in section. Sets *section_end to where the section's last line ends (NULL when the
 * section is absent), and, when the key is there, *line and *line_end to its line.
 */
static int find_key(const char *text, const char *section, const char *key, const char **section_end,
                    const char **line, const char **line_end)
{
    char name[1024];
    const char *cursor = text;
    int inside = 0;
    *section_end = NULL;
    while (*cursor != '\0')
    {
        const char *next = strchr(cursor, '\n');
        const char *equals;
        next = next != NULL ? next + 1 : cursor + strlen(cursor);
        trimmed(cursor, next, name, sizeof name);
        if (name[0] == '[')
        {
            char *close = strchr(name, ']');
            if (close != NULL)
            {
                *close = '\0';
            }
            inside = strcasecmp(name + 1, section) == 0;
            if (inside)
            {
                *section_end = next;
            }
        }
        else if (inside)
        {
            *section_end = next;
            equals = memchr(cursor, '=', (size_t)(next - cursor));
            if (equals != NULL)
            {
                trimmed(cursor, equals, name, sizeof name);
                if (strcasecmp(name, key) == 0)
                {
                    *line = cursor;
                    *line_end = next;
                    return 1;
                }
            }
        }
        cursor = next;
    }
    return 0;
}

int GetPrivateProfileString(const char *section, const char *key, const char *defaultValue, char *result,
                            int size, const char *filePath)
{
    char *text = read_file(filePath);
    const char *section_end, *line, *line_end;
    if (find_key(text, section, key, &section_end, &line, &line_end))
    {
        trimmed(memchr(line, '=', (size_t)(line_end - line)) + 1, line_end, result, (size_t)size);
    }
    else
    {
        trimmed(defaultValue, defaultValue + strlen(defaultValue), result, (size_t)size);
    }
    free(text);
    return (int)strlen(result);
}

/* Declared long (64 bits) by IniFile; 1 on success. */
int64_t WritePrivateProfileString(const char *section, const char *key, const char *value, const char *filePath)
{
    char *text = read_file(filePath);
    const char *section_end, *line, *line_end;
    FILE *file;
    if (find_key(text, section, key, &section_end, &line, &line_end))
    {
        section_end = line_end;
    }
    else
    {
        line = line_end = section_end;
    }
    file = fopen(filePath, "wb");
    if (file == NULL)
    {
        free(text);
        return 0;
    }
    if (section_end == NULL)
    {
        /* No such section: append it, after a line break that the file may lack. */
        fputs(text, file);
        fprintf(file, "%s[%s]\n%s=%s\n", text[0] != '\0' && text[strlen(text) - 1] != '\n' ? "\n" : "",
                section, key, value);
    }
    else
    {
        /* Replaces the key's line, or adds it after the section's last line. */
        fwrite(text, 1, (size_t)(line - text), file);
        if (line > text && line[-1] != '\n')
        {
            fputc('\n', file);
        }
        fprintf(file, "%s=%s\n", key, value);
        fputs(line_end, file);
    }
    fclose(file);
    free(text);
    return 1;
}

/* Opens the stand-in for the machine's first physical disk, whatever the path names. */
uint32_t CreateFile(const char *fileName, uint32_t desiredAccess, uint32_t shareMode, int securityAttributes,
                    uint32_t creationDisposition, uint32_t flagsAndAttributes, int templateFile)
{
    int handle = open("/etc/machine-id", O_RDONLY);
    return handle < 0 ? UINT32_MAX : (uint32_t)handle;
}

/* Answers the storage property query with a descriptor whose serial number is the machine's identity. */
int DeviceIoControl(uint32_t device, uint32_t ioControlCode, void *inBuffer, int inBufferSize, void *outBuffer,
                    int outBufferSize, uint32_t *bytesReturned, int overlapped)
{
    char serial[256];
    ssize_t length;
    StorageDescriptor descriptor = {0};
    if (ioControlCode != STORAGE_QUERY_PROPERTY)
    {
        return 0;
    }
    length = pread((int)device, serial, sizeof serial - 1, 0);
    if (length < 0)
    {
        return 0;
    }
    serial[length] = '\0';
    serial[strcspn(serial, "\r\n")] = '\0';
    descriptor.SerialNumberOffset = sizeof descriptor;
    descriptor.Version = descriptor.Size = (uint32_t)(sizeof descriptor + strlen(serial) + 1);
    if (outBufferSize < (int)descriptor.Size)
    {
        return 0;
    }
    memcpy(outBuffer, &descriptor, sizeof descriptor);
    strcpy((char *)outBuffer + sizeof descriptor, serial);
    *bytesReturned = descriptor.Size;
    return 1;
}

int CloseHandle(intptr_t handle)
{
    return close((int)handle) == 0;
}
