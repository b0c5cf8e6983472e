/* Stand-in for the native MIME library's content types, dispositions and parameter lists: a small
 * GObject replacement, built into libgmime.so, with only the functions that src/ imports. */
#include <string.h>
#include <glib-object.h>

typedef struct _Param { struct _Param *next; char *name; char *value; } Param;

typedef struct { GObject parent; char *type, *subtype; Param *params; } GMimeContentType;
typedef struct { GObjectClass parent_class; } GMimeContentTypeClass;
typedef struct { GObject parent; char *disposition; Param *params; } GMimeContentDisposition;
typedef struct { GObjectClass parent_class; } GMimeContentDispositionClass;

G_DEFINE_TYPE (GMimeContentType, g_mime_content_type, G_TYPE_OBJECT)
G_DEFINE_TYPE (GMimeContentDisposition, g_mime_content_disposition, G_TYPE_OBJECT)

/* Parameter lists */

static void params_free (Param *p)
{
	while (p) {
		Param *next = p->next;
		g_free (p->name);
		g_free (p->value);
		g_free (p);
		p = next;
	}
}

static Param *params_copy (const Param *p)
{
	Param *head = NULL, **tail = &head;
	for (; p; p = p->next, tail = &(*tail)->next) {
		*tail = g_new0 (Param, 1);
		(*tail)->name = g_strdup (p->name);
		(*tail)->value = g_strdup (p->value);
	}
	return head;
}

static void params_replace (Param **list, const Param *params)
{
	Param *copy = params_copy (params);
	params_free (*list);
	*list = copy;
}

static const char *params_get (const Param *p, const char *name)
{
	for (; p; p = p->next)
		if (!g_ascii_strcasecmp (p->name, name))
			return p->value;
	return NULL;
}

static void params_set (Param **list, const char *name, const char *value)
{
	for (; *list; list = &(*list)->next)
		if (!g_ascii_strcasecmp ((*list)->name, name)) {
			g_free ((*list)->value);
			(*list)->value = g_strdup (value);
			return;
		}
	*list = g_new0 (Param, 1);
	(*list)->name = g_strdup (name);
	(*list)->value = g_strdup (value);
}

/* Parsing, RFC 2045 section 5.1 */

static gboolean is_tchar (char c)
{
	return c > ' ' && c < 127 && !strchr ("()<>@,;:\\\"/[]?=", c);
}

static const char *skip_ws (const char *s)
{
	while (g_ascii_isspace (*s))
		s++;
	return s;
}

/* Reads a token at *s into a new string, or NULL when there is none. */
static char *token (const char **s)
{
	const char *start = *s = skip_ws (*s);
	while (is_tchar (**s))
		(*s)++;
	return *s > start ? g_strndup (start, *s - start) : NULL;
}

static char *quoted_string (const char **s)
{
	GString *out = g_string_new (NULL);
	const char *p = *s + 1;
	for (; *p && *p != '"'; p++) {
		if (*p == '\\' && p[1])
			p++;
		g_string_append_c (out, *p);
	}
	*s = *p ? p + 1 : p;
	return g_string_free (out, FALSE);
}

/* Reads "; name=value" pairs; a malformed pair is skipped up to the next ';'. */
static void parse_params (Param **list, const char *s)
{
	while ((s = strchr (s, ';'))) {
		char *name, *value = NULL;
		s++;
		if (!(name = token (&s)))
			continue;
		s = skip_ws (s);
		if (*s == '=') {
			s = skip_ws (s + 1);
			value = *s == '"' ? quoted_string (&s) : token (&s);
		}
		if (value)
			params_set (list, name, value);
		g_free (name);
		g_free (value);
	}
}

/* Content types */

static void g_mime_content_type_init (GMimeContentType *ct)
{
	ct->type = g_strdup ("text");
	ct->subtype = g_strdup ("plain");
}

static void g_mime_content_type_finalize (GObject *object)
{
	GMimeContentType *ct = (GMimeContentType *) object;
	g_free (ct->type);
	g_free (ct->subtype);
	params_free (ct->params);
	G_OBJECT_CLASS (g_mime_content_type_parent_class)->finalize (object);
}

static void g_mime_content_type_class_init (GMimeContentTypeClass *klass)
{
	G_OBJECT_CLASS (klass)->finalize = g_mime_content_type_finalize;
}

GMimeContentType *g_mime_content_type_new (const char *type, const char *subtype)
{
	GMimeContentType *ct = g_object_new (g_mime_content_type_get_type (), NULL);
	g_free (ct->type);
	g_free (ct->subtype);
	ct->type = g_strdup (type);
	ct->subtype = g_strdup (subtype);
	return ct;
}

GMimeContentType *g_mime_content_type_new_from_string (const char *str)
{
	GMimeContentType *ct = g_object_new (g_mime_content_type_get_type (), NULL);
	const char *s = str;
	char *type = token (&s), *subtype = NULL;
	if (type && *(s = skip_ws (s)) == '/') {
		s++;
		subtype = token (&s);
	}
	if (subtype) {
		g_free (ct->type);
		g_free (ct->subtype);
		ct->type = type;
		ct->subtype = subtype;
	} else
		g_free (type);
	parse_params (&ct->params, s);
	return ct;
}

const char *g_mime_content_type_get_media_type (GMimeContentType *ct) { return ct->type; }
const char *g_mime_content_type_get_media_subtype (GMimeContentType *ct) { return ct->subtype; }

void g_mime_content_type_set_media_type (GMimeContentType *ct, const char *type)
{
	g_free (ct->type);
	ct->type = g_strdup (type);
}

void g_mime_content_type_set_media_subtype (GMimeContentType *ct, const char *subtype)
{
	g_free (ct->subtype);
	ct->subtype = g_strdup (subtype);
}

const char *g_mime_content_type_get_parameter (GMimeContentType *ct, const char *name)
{
	return params_get (ct->params, name);
}

void g_mime_content_type_set_parameter (GMimeContentType *ct, const char *name, const char *value)
{
	params_set (&ct->params, name, value);
}

Param *g_mime_content_type_get_params (GMimeContentType *ct) { return ct->params; }

void g_mime_content_type_set_params (GMimeContentType *ct, const Param *params)
{
	params_replace (&ct->params, params);
}

gboolean g_mime_content_type_is_type (GMimeContentType *ct, const char *type, const char *subtype)
{
	return (!strcmp (type, "*") || !g_ascii_strcasecmp (ct->type, type))
		&& (!strcmp (subtype, "*") || !g_ascii_strcasecmp (ct->subtype, subtype));
}

char *g_mime_content_type_to_string (GMimeContentType *ct)
{
	return g_strdup_printf ("%s/%s", ct->type, ct->subtype);
}

/* Content dispositions, RFC 2183 */

static void g_mime_content_disposition_init (GMimeContentDisposition *cd)
{
	cd->disposition = g_strdup ("attachment");
}

static void g_mime_content_disposition_finalize (GObject *object)
{
	GMimeContentDisposition *cd = (GMimeContentDisposition *) object;
	g_free (cd->disposition);
	params_free (cd->params);
	G_OBJECT_CLASS (g_mime_content_disposition_parent_class)->finalize (object);
}

static void g_mime_content_disposition_class_init (GMimeContentDispositionClass *klass)
{
	G_OBJECT_CLASS (klass)->finalize = g_mime_content_disposition_finalize;
}

GMimeContentDisposition *g_mime_content_disposition_new (void)
{
	return g_object_new (g_mime_content_disposition_get_type (), NULL);
}

GMimeContentDisposition *g_mime_content_disposition_new_from_string (const char *str)
{
	GMimeContentDisposition *cd = g_mime_content_disposition_new ();
	const char *s = str;
	char *value = token (&s);
	if (value) {
		g_free (cd->disposition);
		cd->disposition = value;
	}
	parse_params (&cd->params, s);
	return cd;
}

const char *g_mime_content_disposition_get_disposition (GMimeContentDisposition *cd)
{
	return cd->disposition;
}

void g_mime_content_disposition_set_disposition (GMimeContentDisposition *cd, const char *value)
{
	g_free (cd->disposition);
	cd->disposition = g_strdup (value);
}

gboolean g_mime_content_disposition_is_attachment (GMimeContentDisposition *cd)
{
	return !g_ascii_strcasecmp (cd->disposition, "attachment");
}

const char *g_mime_content_disposition_get_parameter (GMimeContentDisposition *cd, const char *name)
{
	return params_get (cd->params, name);
}

void g_mime_content_disposition_set_parameter (GMimeContentDisposition *cd, const char *name, const char *value)
{
	params_set (&cd->params, name, value);
}

Param *g_mime_content_disposition_get_params (GMimeContentDisposition *cd) { return cd->params; }

void g_mime_content_disposition_set_params (GMimeContentDisposition *cd, const Param *params)
{
	params_replace (&cd->params, params);
}

/* "value; name=value; ..."; folded, no line passes 78 columns counting "Content-Disposition: ". */
char *g_mime_content_disposition_to_string (GMimeContentDisposition *cd, gboolean fold)
{
	GString *out = g_string_new (cd->disposition);
	gsize line_start = 0, col = strlen ("Content-Disposition: ");
	const Param *p;
	for (p = cd->params; p; p = p->next) {
		GString *item = g_string_new (p->name);
		const char *v;
		gboolean quote = !*p->value;
		for (v = p->value; *v; v++)
			quote |= !is_tchar (*v);
		g_string_append_c (item, '=');
		if (quote) {
			g_string_append_c (item, '"');
			for (v = p->value; *v; v++) {
				if (*v == '"' || *v == '\\')
					g_string_append_c (item, '\\');
				g_string_append_c (item, *v);
			}
			g_string_append_c (item, '"');
		} else
			g_string_append (item, p->value);
		if (fold && col + out->len - line_start + 2 + item->len + 1 > 78) {
			g_string_append (out, ";\n\t");
			line_start = out->len - 1;
			col = 0;
		} else
			g_string_append (out, "; ");
		g_string_append_len (out, item->str, item->len);
		g_string_free (item, TRUE);
	}
	return g_string_free (out, FALSE);
}
