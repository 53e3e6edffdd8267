/* Stand-in for the commercial LibXL (see libxl.h): W-2 / W-3 Software's own replacement with only the functions
   that W2HaruPdf calls. It reads .xlsx workbooks for real: the zip through libzip, the XML parts through expat. */
#include "libxl.h"
#include <expat.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <zip.h>

struct Cell { int type; char *str; double num; };
struct Sheet { char *name, *part; int rows, cols; struct Cell *grid; };
struct Book { char error[512]; int count; struct Sheet *sheets; char **strings; int nstrings; };
enum { WORKBOOK, RELATIONSHIPS, SHARED_STRINGS, WORKSHEET };
struct Placed { int row, col; struct Cell cell; };
struct Reader {
 struct Book *book; int mode, intext, phonetic, row, col; char type[16];
 char *text; size_t len, cap; struct Placed *placed; int nplaced, capplaced; int rows, cols;
};

static const char *local(const char *name) { const char *c = strrchr(name, ':'); return c ? c + 1 : name; }
static const char *attr(const char **a, const char *name)
{
 for (; *a; a += 2) if (!strcmp(local(a[0]), name)) return a[1];
 return NULL;
}
static void on_text(void *data, const char *s, int n)
{
 struct Reader *r = data;
 if (!r->intext || r->phonetic) return;
 if (r->len + n + 1 > r->cap) { r->cap = (r->len + n + 1) * 2; r->text = realloc(r->text, r->cap); }
 memcpy(r->text + r->len, s, n); r->len += n; r->text[r->len] = 0;
}
static void on_start(void *data, const char *element, const char **a)
{
 struct Reader *r = data; struct Book *b = r->book; const char *name = local(element), *v;
 if (r->mode == WORKBOOK && !strcmp(name, "sheet")) {
  b->sheets = realloc(b->sheets, sizeof *b->sheets * (b->count + 1));
  memset(&b->sheets[b->count], 0, sizeof *b->sheets);
  b->sheets[b->count].name = strdup((v = attr(a, "name")) ? v : "");
  b->sheets[b->count++].part = strdup((v = attr(a, "id")) ? v : "");
 } else if (r->mode == RELATIONSHIPS && !strcmp(name, "Relationship")) {
  const char *id = attr(a, "Id"), *target = attr(a, "Target");
  for (int i = 0; id && target && i < b->count; i++)
   if (!strcmp(b->sheets[i].part, id)) {
    free(b->sheets[i].part); b->sheets[i].part = malloc(strlen(target) + 4);
    if (*target == '/') strcpy(b->sheets[i].part, target + 1); else sprintf(b->sheets[i].part, "xl/%s", target);
   }
 } else if (!strcmp(name, "si") || !strcmp(name, "c")) {
  r->len = 0; if (r->text) *r->text = 0;
  if (*name == 'c') {
   const char *ref = attr(a, "r"); snprintf(r->type, sizeof r->type, "%s", (v = attr(a, "t")) ? v : "n");
   if (!ref) { r->col++; return; }
   for (r->col = 0; *ref >= 'A' && *ref <= 'Z'; ref++) r->col = r->col * 26 + (*ref - 'A' + 1);
   r->col--; r->row = atoi(ref) - 1;
  }
 } else if (!strcmp(name, "row")) { r->row = (v = attr(a, "r")) ? atoi(v) - 1 : r->row + 1; r->col = -1; }
 else if (!strcmp(name, "t") || !strcmp(name, "v")) r->intext = 1;
 else if (!strcmp(name, "rPh")) r->phonetic = 1;
}
static void on_end(void *data, const char *element)
{
 struct Reader *r = data; struct Book *b = r->book; const char *name = local(element), *text = r->len ? r->text : "";
 if (!strcmp(name, "t") || !strcmp(name, "v")) r->intext = 0;
 else if (!strcmp(name, "rPh")) r->phonetic = 0;
 else if (r->mode == SHARED_STRINGS && !strcmp(name, "si")) {
  b->strings = realloc(b->strings, sizeof(char *) * (b->nstrings + 1)); b->strings[b->nstrings++] = strdup(text);
 } else if (r->mode == WORKSHEET && !strcmp(name, "c") && r->row >= 0 && r->col >= 0) {
  struct Cell c = { CELLTYPE_BLANK, NULL, 0 };
  if (!strcmp(r->type, "s")) {
   int i = atoi(text); c.type = CELLTYPE_STRING; c.str = strdup(i >= 0 && i < b->nstrings ? b->strings[i] : "");
  } else if (!strcmp(r->type, "inlineStr") || !strcmp(r->type, "str") || !strcmp(r->type, "d")) {
   c.type = CELLTYPE_STRING; c.str = strdup(text);
  } else if (!strcmp(r->type, "b")) { c.type = CELLTYPE_BOOLEAN; c.num = atoi(text); }
  else if (!strcmp(r->type, "e")) c.type = CELLTYPE_ERROR;
  else if (r->len) { c.type = CELLTYPE_NUMBER; c.num = strtod(text, NULL); }
  if (r->nplaced == r->capplaced) r->placed = realloc(r->placed, sizeof *r->placed * (r->capplaced = r->capplaced * 2 + 64));
  r->placed[r->nplaced++] = (struct Placed){ r->row, r->col, c };
  if (r->row >= r->rows) r->rows = r->row + 1;
  if (r->col >= r->cols) r->cols = r->col + 1;
 }
}
/* Reads one part of the workbook's zip through expat; 0 when the part is missing or is not well-formed XML. */
static int read_part(zip_t *zip, const char *part, struct Reader *r, int mode)
{
 zip_stat_t st; zip_file_t *f; int ok = 0;
 if (zip_stat(zip, part, 0, &st) || !(f = zip_fopen(zip, part, 0))) return 0;
 char *buf = malloc(st.size + 1);
 if (zip_fread(f, buf, st.size) == (zip_int64_t)st.size) {
  XML_Parser p = XML_ParserCreate(NULL);
  r->mode = mode; XML_SetUserData(p, r); XML_SetElementHandler(p, on_start, on_end); XML_SetCharacterDataHandler(p, on_text);
  ok = XML_Parse(p, buf, (int)st.size, 1) == XML_STATUS_OK;
  XML_ParserFree(p);
 }
 zip_fclose(f); free(buf);
 return ok;
}

BookHandle xlCreateXMLBookCA(void) { return calloc(1, sizeof(struct Book)); }
int xlBookLoadA(BookHandle b, const char *filename)
{
 int err = 0, ok = 1; zip_t *zip = zip_open(filename, ZIP_RDONLY, &err);
 struct Reader r = { b };
 if (!zip) { snprintf(b->error, sizeof b->error, "can't open %s: it is missing or not an .xlsx workbook", filename); return 0; }
 if (!read_part(zip, "xl/workbook.xml", &r, WORKBOOK) || !read_part(zip, "xl/_rels/workbook.xml.rels", &r, RELATIONSHIPS)) {
  snprintf(b->error, sizeof b->error, "%s is not an .xlsx workbook: its workbook part can't be read", filename); ok = 0;
 }
 read_part(zip, "xl/sharedStrings.xml", &r, SHARED_STRINGS);
 for (int i = 0; ok && i < b->count; i++) {
  struct Sheet *s = &b->sheets[i];
  r.nplaced = r.rows = r.cols = 0; r.row = -1;
  if (!read_part(zip, s->part, &r, WORKSHEET)) {
   snprintf(b->error, sizeof b->error, "the worksheet %s can't be read", s->name); ok = 0; break;
  }
  s->rows = r.rows; s->cols = r.cols; s->grid = calloc((size_t)r.rows * r.cols + 1, sizeof *s->grid);
  for (int j = 0; j < r.nplaced; j++) s->grid[(size_t)r.placed[j].row * r.cols + r.placed[j].col] = r.placed[j].cell;
 }
 zip_close(zip); free(r.text); free(r.placed);
 return ok;
}
int xlBookSheetCountA(BookHandle b) { return b->count; }
SheetHandle xlBookGetSheetA(BookHandle b, int index) { return index >= 0 && index < b->count ? &b->sheets[index] : NULL; }
const char *xlBookErrorMessageA(BookHandle b) { return b->error; }
void xlBookReleaseA(BookHandle b)
{
 for (int i = 0; i < b->count; i++) {
  for (int j = 0; b->sheets[i].grid && j < b->sheets[i].rows * b->sheets[i].cols; j++) free(b->sheets[i].grid[j].str);
  free(b->sheets[i].name); free(b->sheets[i].part); free(b->sheets[i].grid);
 }
 for (int i = 0; i < b->nstrings; i++) free(b->strings[i]);
 free(b->sheets); free(b->strings); free(b);
}
const char *xlSheetNameA(SheetHandle s) { return s->name; }
int xlSheetLastRowA(SheetHandle s) { return s->rows; }
int xlSheetLastColA(SheetHandle s) { return s->cols; }
static struct Cell *cell(SheetHandle s, int row, int col)
{
 static struct Cell empty = { CELLTYPE_EMPTY, NULL, 0 };
 return row >= 0 && col >= 0 && row < s->rows && col < s->cols && s->grid[(size_t)row * s->cols + col].type ? &s->grid[(size_t)row * s->cols + col] : &empty;
}
int xlSheetCellTypeA(SheetHandle s, int row, int col) { return cell(s, row, col)->type; }
const char *xlSheetReadStrA(SheetHandle s, int row, int col, FormatHandle *format) { return cell(s, row, col)->str; }
double xlSheetReadNumA(SheetHandle s, int row, int col, FormatHandle *format) { return cell(s, row, col)->num; }
int xlSheetReadBoolA(SheetHandle s, int row, int col, FormatHandle *format) { return cell(s, row, col)->num != 0; }
