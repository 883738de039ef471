/*
 * Replacement for the two Windows profile functions that IniFile imports from kernel32
 * (GetPrivateProfileString, WritePrivateProfileString), for Mono on Linux. Written here from how
 * IniFile calls them: "[Section]" lines and "Key=Value" lines, names matched without regard to
 * case; the file path may use backslashes.
 */
#include <ctype.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

static char *unix_path(const char *path)
{
	char *copy = strdup(path);
	for (char *p = copy; *p; p++)
		if (*p == '\\') *p = '/';
	return copy;
}

static char *trim(char *s)
{
	while (isspace((unsigned char)*s)) s++;
	char *end = s + strlen(s);
	while (end > s && isspace((unsigned char)end[-1])) *--end = 0;
	return s;
}

/* The whole file as lines; *count receives their number. */
static char **read_lines(const char *path, int *count)
{
	*count = 0;
	FILE *f = fopen(path, "r");
	if (!f) return NULL;
	char **lines = NULL;
	char buffer[4096];
	while (fgets(buffer, sizeof buffer, f)) {
		buffer[strcspn(buffer, "\r\n")] = 0;
		lines = realloc(lines, sizeof(char *) * (*count + 1));
		lines[(*count)++] = strdup(buffer);
	}
	fclose(f);
	return lines;
}

/* Index of the "[section]" line, or -1. */
static int find_section(char **lines, int count, const char *section)
{
	for (int i = 0; i < count; i++) {
		char *line = trim(lines[i]);
		size_t n = strlen(line);
		if (n >= 2 && line[0] == '[' && line[n - 1] == ']' && n - 2 == strlen(section) && strncasecmp(line + 1, section, n - 2) == 0)
			return i;
	}
	return -1;
}

/* Index of the "key=" line in the section starting at start, or -1; *end receives the section's end. */
static int find_key(char **lines, int count, int start, const char *key, int *end)
{
	int i;
	for (i = start + 1; i < count && trim(lines[i])[0] != '['; i++) {
		char *eq = strchr(lines[i], '=');
		if (!eq) continue;
		char name[4096];
		size_t n = (size_t)(eq - lines[i]);
		if (n >= sizeof name) continue;
		memcpy(name, lines[i], n);
		name[n] = 0;
		if (strcasecmp(trim(name), key) == 0) { *end = i; return i; }
	}
	*end = i;
	return -1;
}

static void free_lines(char **lines, int count)
{
	for (int i = 0; i < count; i++) free(lines[i]);
	free(lines);
}

/* Copies the key's value (or the default) into buffer, cut to size - 1; returns the length copied. */
int GetPrivateProfileString(const char *section, const char *key, const char *def, char *buffer, int size, const char *file)
{
	if (!buffer || size <= 0) return 0;
	char *path = unix_path(file);
	int count, end;
	char **lines = read_lines(path, &count);
	const char *value = def ? def : "";
	int s = lines ? find_section(lines, count, section) : -1;
	int k = s >= 0 ? find_key(lines, count, s, key, &end) : -1;
	if (k >= 0) value = trim(strchr(lines[k], '=') + 1);
	strncpy(buffer, value, (size_t)size - 1);
	buffer[size - 1] = 0;
	int length = (int)strlen(buffer);
	if (lines) free_lines(lines, count);
	free(path);
	return length;
}

/* Sets the key in the section, adding either when missing; returns nonzero on success. */
long long WritePrivateProfileString(const char *section, const char *key, const char *value, const char *file)
{
	char *path = unix_path(file);
	int count, end = 0;
	char **lines = read_lines(path, &count);
	int s = lines ? find_section(lines, count, section) : -1;
	int k = s >= 0 ? find_key(lines, count, s, key, &end) : -1;
	FILE *f = fopen(path, "w");
	if (!f) { if (lines) free_lines(lines, count); free(path); return 0; }
	for (int i = 0; i < count; i++) {
		if (i == k) { fprintf(f, "%s=%s\n", key, value); continue; }
		if (s >= 0 && k < 0 && i == end) fprintf(f, "%s=%s\n", key, value);
		fprintf(f, "%s\n", lines[i]);
	}
	if (s >= 0 && k < 0 && end == count) fprintf(f, "%s=%s\n", key, value);
	if (s < 0) fprintf(f, "[%s]\n%s=%s\n", section, key, value);
	fclose(f);
	if (lines) free_lines(lines, count);
	free(path);
	return 1;
}
