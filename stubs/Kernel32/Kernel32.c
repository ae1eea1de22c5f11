/* Stand-in for the two Kernel32 calls that IniFile makes, GetPrivateProfileString and
   WritePrivateProfileString, on a plain INI file. Built into libKernel32.so for Mono. */
#include <ctype.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

typedef struct { char *sect, *line, *lineEnd, *val, *valEnd; } Hit;

static void trim(char **s, char **e)
{
	while (*s < *e && isspace((unsigned char)**s)) (*s)++;
	while (*e > *s && isspace((unsigned char)(*e)[-1])) (*e)--;
}

static int same(char *s, char *e, const char *name)
{
	char *n = (char *)name, *ne = n + strlen(name);
	trim(&s, &e);
	trim(&n, &ne);
	return e - s == ne - n && strncasecmp(s, n, e - s) == 0;
}

/* Reads the file ('\' is the path separator, as on Windows); a missing file reads as empty. */
static char *load(const char *file, char *path, long *len)
{
	FILE *f;
	char *buf;
	snprintf(path, 4096, "%s", file);
	for (char *p = path; *p; p++)
		if (*p == '\\') *p = '/';
	*len = 0;
	if ((f = fopen(path, "rb")) && fseek(f, 0, SEEK_END) == 0) *len = ftell(f), rewind(f);
	buf = malloc(*len + 1);
	if (f) *len = fread(buf, 1, *len, f), fclose(f);
	buf[*len] = 0;
	return buf;
}

/* Finds the key's line and value, and the section's end (NULL without the section). */
static void find(char *buf, const char *sect, const char *key, Hit *h)
{
	int in = 0;
	memset(h, 0, sizeof *h);
	for (char *p = buf, *e; *p; p = *e ? e + 1 : e) {
		char *s = p, *t, *q;
		if (!(e = strchr(p, '\n'))) e = p + strlen(p);
		t = e;
		trim(&s, &t);
		q = memchr(s, *s == '[' ? ']' : '=', t - s);
		if (*s == '[')
			in = q && same(s + 1, q, sect);
		else if (in && q && !h->line && same(s, q, key)) {
			h->line = p, h->lineEnd = e, h->val = q + 1, h->valEnd = t;
			trim(&h->val, &h->valEnd);
		}
		if (in) h->sect = *e ? e + 1 : e;
	}
}

int GetPrivateProfileString(const char *sect, const char *key, const char *def, char *out, int size, const char *file)
{
	char path[4096], *buf, *o = out;
	const char *v, *ve;
	long len;
	int n = 0;
	Hit h;
	find(buf = load(file, path, &len), sect, key, &h);
	v = h.line ? h.val : def;
	ve = h.line ? h.valEnd : def + strlen(def);
	/* size counts characters; a UTF-8 character is copied whole */
	for (; v < ve && n < size - 1; n++)
		do *o++ = *v++; while (v < ve && (*v & 0xC0) == 0x80);
	*o = 0;
	free(buf);
	return n;
}

int WritePrivateProfileString(const char *sect, const char *key, const char *value, const char *file)
{
	char path[4096], *buf, *cut, *rest;
	long len;
	Hit h;
	FILE *f;
	int ok;
	find(buf = load(file, path, &len), sect, key, &h);
	cut = h.line ? h.line : h.sect ? h.sect : buf + len;
	rest = h.line ? h.lineEnd : cut;
	if ((ok = (f = fopen(path, "wb")) != NULL)) {
		fwrite(buf, 1, cut - buf, f);
		if (cut > buf && cut[-1] != '\n') fputc('\n', f);
		if (!h.sect) fprintf(f, "[%s]\n", sect);
		fprintf(f, "%s=%s%s%s", key, value, h.line ? "" : "\n", rest);
		fclose(f);
	}
	free(buf);
	return ok;
}
