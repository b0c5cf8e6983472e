/* Stand-in for the native MIME library's charset functions: charset names, and the best charset
 * for a text, with iconv (through GLib) deciding what each candidate charset can encode. */
#include <stdlib.h>
#include <string.h>
#include <glib.h>

typedef struct { unsigned int mask, level; } GMimeCharset;

/* Candidates for a text, in order of preference. */
static const char *candidates[] = {
	"iso-8859-1", "iso-8859-2", "iso-8859-15", "windows-1252", "windows-1250",
	"koi8-r", "iso-8859-5", "windows-1251", "iso-8859-7",
	"iso-2022-jp", "euc-jp", "shift_jis", "euc-kr", "gb2312", "big5",
};
#define N_CANDIDATES G_N_ELEMENTS (candidates)

/* Pairs of an alias and the canonical name. */
static const char *alias_pairs[] = {
	"latin1", "iso-8859-1", "latin2", "iso-8859-2", "latin9", "iso-8859-15",
	"utf8", "utf-8", "ascii", "us-ascii", "ansi_x3.4-1968", "us-ascii",
	"sjis", "shift_jis", "x-sjis", "shift_jis", "x-euc-jp", "euc-jp", "x-gbk", "gbk",
};

/* Canonical names that iconv doesn't open, and a name that it does for the same charset. */
static const char *iconv_pairs[] = {
	"ks_c_5601-1987", "cp949", "iso-8859-8-i", "iso-8859-8", "unicode-1-1-utf-7", "utf-7",
};

/* ISO 8859 parts and the Windows code pages that extend them. */
static const char *windows_pairs[] = {
	"iso-8859-1", "windows-1252", "iso-8859-2", "windows-1250", "iso-8859-4", "windows-1257",
	"iso-8859-5", "windows-1251", "iso-8859-6", "windows-1256", "iso-8859-7", "windows-1253",
	"iso-8859-8", "windows-1255", "iso-8859-9", "windows-1254", "iso-8859-13", "windows-1257",
	"iso-8859-15", "windows-1252",
};

/* Charsets tied to one language. */
static const char *language_pairs[] = {
	"iso-2022-jp", "ja", "euc-jp", "ja", "shift_jis", "ja", "euc-kr", "ko", "ks_c_5601-1987", "ko",
	"gb2312", "zh", "gbk", "zh", "gb18030", "zh", "big5", "zh", "koi8-r", "ru", "koi8-u", "uk",
	"iso-8859-7", "el", "iso-8859-8", "he", "tis-620", "th",
};

static const char *lookup (const char **pairs, gsize n, const char *key)
{
	gsize i;
	for (i = 0; i < n; i += 2)
		if (!strcmp (pairs[i], key))
			return pairs[i + 1];
	return NULL;
}
#define LOOKUP(pairs, key) lookup (pairs, G_N_ELEMENTS (pairs), key)

static GHashTable *aliases;

void g_mime_charset_map_init (void)
{
	gsize i;
	if (aliases)
		return;
	aliases = g_hash_table_new (g_str_hash, g_str_equal);
	for (i = 0; i < G_N_ELEMENTS (alias_pairs); i += 2)
		g_hash_table_insert (aliases, (char *) alias_pairs[i], (char *) alias_pairs[i + 1]);
}

void g_mime_charset_map_shutdown (void)
{
	if (aliases)
		g_hash_table_destroy (aliases);
	aliases = NULL;
}

const char *g_mime_charset_canon_name (const char *charset)
{
	char *lower = g_ascii_strdown (charset, -1), *canon;
	const char *alias, *part, *ret;
	g_mime_charset_map_init ();
	if ((alias = g_hash_table_lookup (aliases, lower)))
		canon = g_strdup (alias);
	else if (g_str_has_prefix (lower, "iso") && (part = strstr (lower, "8859"))
		 && part - lower <= 4 && part[4] && strchr ("-_", part[4]) && g_ascii_isdigit (part[5]))
		canon = g_strdup_printf ("iso-8859-%d", atoi (part + 5));
	else if (g_str_has_prefix (lower, "cp125"))
		canon = g_strconcat ("windows-", lower + 2, NULL);
	else
		canon = g_strdup (lower);
	ret = g_intern_string (canon);
	g_free (lower);
	g_free (canon);
	return ret;
}

const char *g_mime_charset_iconv_name (const char *charset)
{
	const char *canon = g_mime_charset_canon_name (charset), *name = LOOKUP (iconv_pairs, canon);
	return name ? name : canon;
}

const char *g_mime_charset_name (const char *charset)
{
	return g_mime_charset_iconv_name (charset);
}

const char *g_mime_charset_iso_to_windows (const char *isocharset)
{
	const char *windows = LOOKUP (windows_pairs, g_mime_charset_canon_name (isocharset));
	return windows ? windows : g_intern_string (isocharset);
}

const char *g_mime_charset_language (const char *charset)
{
	return LOOKUP (language_pairs, g_mime_charset_canon_name (charset));
}

const char *g_mime_charset_locale_name (void)
{
	const char *codeset;
	g_get_charset (&codeset);
	return g_mime_charset_canon_name (codeset);
}

/* TRUE when iconv converts the UTF-8 text into the charset (an iconv name) without a loss. */
static gboolean converts (const char *text, gssize len, const char *iconv_name)
{
	char *out = g_convert (text, len, iconv_name, "UTF-8", NULL, NULL, NULL);
	g_free (out);
	return out != NULL;
}

void g_mime_charset_init (GMimeCharset *state)
{
	state->mask = (1u << N_CANDIDATES) - 1;
	state->level = 0;
}

void g_mime_charset_step (GMimeCharset *state, const char *inbuf, unsigned int inlen)
{
	const char *p = inbuf, *end = inbuf + inlen;
	gsize i;
	for (; p < end; p = g_utf8_next_char (p)) {
		gunichar c = g_utf8_get_char_validated (p, end - p);
		if (c < 0x80)
			continue;
		state->level = MAX (state->level, c <= 0xff ? 1u : 2u);
		for (i = 0; i < N_CANDIDATES; i++)
			if ((state->mask & (1u << i)) && !converts (p, g_utf8_next_char (p) - p, candidates[i]))
				state->mask &= ~(1u << i);
	}
}

const char *g_mime_charset_best_name (GMimeCharset *state)
{
	gsize i;
	if (state->level == 0)
		return "us-ascii";
	for (i = 0; i < N_CANDIDATES; i++)
		if (state->mask & (1u << i))
			return candidates[i];
	return "utf-8";
}

const char *g_mime_charset_best (const char *inbuf, unsigned int inlen)
{
	GMimeCharset state;
	g_mime_charset_init (&state);
	g_mime_charset_step (&state, inbuf, inlen);
	return g_mime_charset_best_name (&state);
}

gboolean g_mime_charset_can_encode (GMimeCharset *state, const char *charset, const char *text, unsigned int len)
{
	const char *canon = g_mime_charset_canon_name (charset);
	gsize i;
	g_mime_charset_init (state);
	g_mime_charset_step (state, text, len);
	if (state->level == 0)
		return TRUE;
	for (i = 0; i < N_CANDIDATES; i++)
		if (!strcmp (canon, candidates[i]))
			return (state->mask & (1u << i)) != 0;
	return converts (text, len, g_mime_charset_iconv_name (charset));
}
