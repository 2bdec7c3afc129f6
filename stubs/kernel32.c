/*
 * Stand-in for kernel32's GetPrivateProfileString, which Windows has and this machine lacks.
 * Build: gcc -shared -fPIC -o stubs/libkernel32.so stubs/kernel32.c
 * Run the program with LD_PRELOAD pointing at the built library.
 * Reads "key=value" in "[section]" of an INI file, both names matched case-insensitively; other
 * lines are passed over. Copies the trimmed value, or the default when the file, section or key
 * is missing, into at most size-1 characters and a terminating NUL, and returns the count copied.
 */
#define _GNU_SOURCE
#include <ctype.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

static char *trim(char *s)
{
	char *end;
	while (isspace((unsigned char)*s))
	{
		++s;
	}
	end = s + strlen(s);
	while (end > s && isspace((unsigned char)end[-1]))
	{
		--end;
	}
	*end = '\0';
	return s;
}

static int copy(const char *value, char *buf, int size)
{
	int count = (int)strlen(value);
	if (size <= 0)
	{
		return 0;
	}
	if (count > size - 1)
	{
		count = size - 1;
	}
	memcpy(buf, value, count);
	buf[count] = '\0';
	return count;
}

int GetPrivateProfileString(const char *section, const char *key, const char *def, char *buf, int size, const char *file)
{
	FILE *f = fopen(file, "r");
	char *line = NULL;
	size_t cap = 0;
	int inSection = 0;
	int count = -1;
	if (f == NULL)
	{
		return copy(def ? def : "", buf, size);
	}
	while (count < 0 && getline(&line, &cap, f) != -1)
	{
		char *t = trim(line);
		char *eq;
		if (*t == '[')
		{
			char *close = strchr(t, ']');
			if (close != NULL)
			{
				*close = '\0';
				inSection = strcasecmp(trim(t + 1), section) == 0;
			}
		}
		else if (inSection && (eq = strchr(t, '=')) != NULL)
		{
			*eq = '\0';
			if (strcasecmp(trim(t), key) == 0)
			{
				count = copy(trim(eq + 1), buf, size);
			}
		}
	}
	free(line);
	fclose(f);
	return count < 0 ? copy(def ? def : "", buf, size) : count;
}
