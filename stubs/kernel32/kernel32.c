/*
 * Stand-in for the three kernel32 INI calls that ConfigManager imports, which Mono lacks:
 * GetPrivateProfileString, GetPrivateProfileInt and WritePrivateProfileString, working on a
 * Windows-style INI file ("[section]" and "key=value" lines). Built into libkernel32.so so that
 * [DllImport("kernel32")] finds it beside MposApi.dll.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <ctype.h>

#define LINE_MAX_LEN 1024

static void unix_path(const char *path, char *out, size_t size)
{
    size_t i;
    for (i = 0; path[i] != '\0' && i + 1 < size; i++)
        out[i] = path[i] == '\\' ? '/' : path[i];
    out[i] = '\0';
}

static char *trim(char *s)
{
    char *end;
    while (isspace((unsigned char)*s))
        s++;
    end = s + strlen(s);
    while (end > s && isspace((unsigned char)end[-1]))
        *--end = '\0';
    return s;
}

/* Returns 1 and the section name in name when line is "[name]". */
static int section_of(char *line, char **name)
{
    char *s = trim(line);
    char *close = strchr(s, ']');
    if (s[0] != '[' || close == NULL)
        return 0;
    *close = '\0';
    *name = trim(s + 1);
    return 1;
}

/* Returns 1 and the value in value when line is "key=value" for this key. */
static int value_of(char *line, const char *key, char **value)
{
    char *eq = strchr(line, '=');
    if (eq == NULL)
        return 0;
    *eq = '\0';
    if (strcasecmp(trim(line), key) != 0)
        return 0;
    *value = trim(eq + 1);
    return 1;
}

static int read_value(const char *section, const char *key, const char *path, char *out, size_t size)
{
    char file[LINE_MAX_LEN], line[LINE_MAX_LEN], *name, *value;
    int in_section = 0, found = 0;
    FILE *f;

    unix_path(path, file, sizeof file);
    f = fopen(file, "r");
    if (f == NULL)
        return 0;
    while (!found && fgets(line, sizeof line, f) != NULL) {
        if (section_of(line, &name))
            in_section = strcasecmp(name, section) == 0;
        else if (in_section && value_of(line, key, &value)) {
            snprintf(out, size, "%s", value);
            found = 1;
        }
    }
    fclose(f);
    return found;
}

int GetPrivateProfileString(const char *section, const char *key, const char *def,
                            char *retVal, int size, const char *filePath)
{
    if (size <= 0)
        return 0;
    if (!read_value(section, key, filePath, retVal, size))
        snprintf(retVal, size, "%s", def == NULL ? "" : def);
    return (int)strlen(retVal);
}

int GetPrivateProfileInt(const char *section, const char *key, int def, const char *filePath)
{
    char value[LINE_MAX_LEN];
    if (!read_value(section, key, filePath, value, sizeof value))
        return def;
    return atoi(value);
}

long WritePrivateProfileString(const char *section, const char *key, const char *val,
                               const char *filePath)
{
    char file[LINE_MAX_LEN], line[LINE_MAX_LEN], copy[LINE_MAX_LEN], *name, *value;
    char *text = NULL;
    size_t len = 0;
    int in_section = 0, section_seen = 0, written = 0;
    FILE *f, *out;

    unix_path(filePath, file, sizeof file);
    out = open_memstream(&text, &len);
    if (out == NULL)
        return 0;
    f = fopen(file, "r");
    while (f != NULL && fgets(line, sizeof line, f) != NULL) {
        strcpy(copy, line);
        if (section_of(copy, &name)) {
            if (in_section && !written) {
                fprintf(out, "%s=%s\n", key, val);
                written = 1;
            }
            in_section = strcasecmp(name, section) == 0;
            section_seen |= in_section;
        } else if (in_section && !written && value_of(copy, key, &value)) {
            fprintf(out, "%s=%s\n", key, val);
            written = 1;
            continue;
        }
        fputs(line, out);
        if (line[strlen(line) - 1] != '\n')
            fputc('\n', out);
    }
    if (f != NULL)
        fclose(f);
    if (!written) {
        if (!section_seen)
            fprintf(out, "[%s]\n", section);
        fprintf(out, "%s=%s\n", key, val);
    }
    fclose(out);

    f = fopen(file, "w");
    if (f == NULL) {
        free(text);
        return 0;
    }
    fwrite(text, 1, len, f);
    fclose(f);
    free(text);
    return 1;
}
