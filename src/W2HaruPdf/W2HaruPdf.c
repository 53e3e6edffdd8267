/* W2HaruPdf: W-2 / W-3 Software's native library. Prints W-2 copies B, C and 2 with libharu and reads W-2 records
   from Excel workbooks with LibXL. Strings from and to the program are UTF-16 (CharSet.Unicode). */
#include <hpdf.h>
#include <math.h>
#include <stdarg.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include "libxl.h"

#ifdef _WIN32
#define W2API __declspec(dllexport) int __stdcall
#else
#define W2API int
#endif
#define FIELDS 41

typedef uint16_t u16;

static char *utf8(const u16 *s)
{
 size_t n = 0; while (s && s[n]) n++;
 char *out = malloc(n * 3 + 1), *o = out;
 for (size_t i = 0; i < n; i++) {
  uint32_t c = s[i];
  if (c >= 0xD800 && c < 0xDC00 && i + 1 < n && s[i + 1] >= 0xDC00 && s[i + 1] < 0xE000) c = 0x10000 + ((c - 0xD800) << 10) + (s[++i] - 0xDC00);
  if (c < 0x80) *o++ = (char)c;
  else if (c < 0x800) { *o++ = 0xC0 | c >> 6; *o++ = 0x80 | (c & 63); }
  else if (c < 0x10000) { *o++ = 0xE0 | c >> 12; *o++ = 0x80 | (c >> 6 & 63); *o++ = 0x80 | (c & 63); }
  else { *o++ = 0xF0 | c >> 18; *o++ = 0x80 | (c >> 12 & 63); *o++ = 0x80 | (c >> 6 & 63); *o++ = 0x80 | (c & 63); }
 }
 *o = 0;
 return out;
}
/* Reads one code point of UTF-8 text and moves past it. */
static uint32_t next_char(const unsigned char **p)
{
 const unsigned char *s = *p; uint32_t c = *s++;
 int more = c >= 0xF0 ? 3 : c >= 0xE0 ? 2 : c >= 0xC0 ? 1 : 0;
 if (more) c &= 0x3F >> more;
 while (more-- && (*s & 0xC0) == 0x80) c = c << 6 | (*s++ & 63);
 *p = s;
 return c;
}
static void put_utf16(u16 *out, int units, const char *text)
{
 const unsigned char *s = (const unsigned char *)text; int n = 0;
 if (!out || units <= 0) return;
 while (*s && n < units - 1) {
  uint32_t c = next_char(&s);
  if (c >= 0x10000) { if (n + 2 > units - 1) break; out[n++] = 0xD800 + ((c - 0x10000) >> 10); c = 0xDC00 + (c & 0x3FF); }
  out[n++] = (u16)c;
 }
 out[n] = 0;
}
static void fail(u16 *error, int units, const char *format, ...)
{
 char text[2048]; va_list args;
 va_start(args, format); vsnprintf(text, sizeof text, format, args); va_end(args);
 put_utf16(error, units, text);
}

/* ---- W-2 PDF ---- */
static const char *ART[3] = { "W2-CopyB.bmp", "W2-CopyC.bmp", "W2-Copy2.bmp" };
#define COPY_HEIGHT 264
/* Where each packed field prints inside one copy: x from the left edge, baseline from the copy's top edge. */
static const short BOX[FIELDS][2] = {
 {24,46}, {24,70}, {24,80}, {24,90}, {24,100}, {150,100}, {175,100}, {24,124},                  /* b EIN, c employer, d control */
 {24,22}, {24,150}, {110,150}, {240,150}, {24,162}, {24,174}, {150,174}, {175,174},             /* a SSN, e employee, f address */
 {320,46}, {455,46}, {320,70}, {455,70}, {320,94}, {455,94}, {320,118}, {455,118}, {455,142},   /* boxes 1-8, 10 */
 {320,166}, {455,166}, {455,190}, {455,214}, {455,238},                                        /* box 11, boxes 12a-12d */
 {322,190}, {360,190}, {398,190}, {320,214},                                                   /* box 13 checks, box 14 */
 {24,254}, {50,254}, {170,254}, {260,254}, {340,254}, {430,254}, {510,254}                     /* boxes 15-20 */
};

static void on_hpdf_error(HPDF_STATUS error, HPDF_STATUS detail, void *data) { if (!*(HPDF_STATUS *)data) *(HPDF_STATUS *)data = error; }

/* Loads an uncompressed 24-bit BMP as raw RGB; NULL when it is missing or not such a file. */
static HPDF_Image load_art(HPDF_Doc pdf, const char *dir, const char *name)
{
 char path[4096]; unsigned char h[54]; HPDF_Image image = NULL;
 snprintf(path, sizeof path, "%s/%s", dir, name);
 FILE *f = fopen(path, "rb");
 if (!f) return NULL;
 if (fread(h, 1, 54, f) == 54 && h[0] == 'B' && h[1] == 'M' && h[28] == 24 && !(h[30] | h[31] | h[32] | h[33])) {
  int32_t offset = h[10] | h[11] << 8 | h[12] << 16 | h[13] << 24, width = h[18] | h[19] << 8 | h[20] << 16 | h[21] << 24;
  int32_t height = h[22] | h[23] << 8 | h[24] << 16 | h[25] << 24, rows = abs(height), stride = (width * 3 + 3) & ~3;
  unsigned char *bmp = width > 0 && rows > 0 ? malloc((size_t)stride * rows) : NULL, *rgb = bmp ? malloc((size_t)width * rows * 3) : NULL;
  if (rgb && !fseek(f, offset, SEEK_SET) && fread(bmp, stride, rows, f) == (size_t)rows) {
   for (int y = 0; y < rows; y++)
    for (int x = 0; x < width; x++) {
     unsigned char *from = bmp + (size_t)(height > 0 ? rows - 1 - y : y) * stride + x * 3, *to = rgb + ((size_t)y * width + x) * 3;
     to[0] = from[2]; to[1] = from[1]; to[2] = from[0];
    }
   image = HPDF_LoadRawImageFromMem(pdf, rgb, width, rows, HPDF_CS_DEVICE_RGB, 8);
  }
  free(bmp); free(rgb);
 }
 fclose(f);
 return image;
}
/* Helvetica with WinAnsiEncoding: Latin-1 letters print as they are, any other character as '?'. */
static void text_out(HPDF_Page page, float x, float y, const char *text)
{
 char latin[1024]; size_t n = 0; const unsigned char *s = (const unsigned char *)text;
 while (*s && n < sizeof latin - 1) { uint32_t c = next_char(&s); latin[n++] = c < 256 ? (char)c : '?'; }
 latin[n] = 0;
 HPDF_Page_TextOut(page, x, y, latin);
}

W2API W2CreatePdf(const u16 *outputPath, const u16 *assetsDir, const u16 *packedRecords, int maskSsn, int demoWatermark, u16 *errorBuffer, int errorChars)
{
 HPDF_STATUS status = 0; HPDF_Image art[3]; int pages = 0, rc = 0;
 char *out = utf8(outputPath), *dir = utf8(assetsDir), *packed = utf8(packedRecords), *line, *rest = packed;
 HPDF_Doc pdf = HPDF_New(on_hpdf_error, &status);
 HPDF_SetCompressionMode(pdf, HPDF_COMP_ALL);
 HPDF_Font font = HPDF_GetFont(pdf, "Helvetica", "WinAnsiEncoding");
 for (int i = 0; i < 3 && !rc; i++)
  if (!(art[i] = load_art(pdf, dir, ART[i]))) { fail(errorBuffer, errorChars, "The W-2 art %s is missing or is not an uncompressed 24-bit BMP in %s.", ART[i], dir); rc = 2; }
 while (!rc && (line = strsep(&rest, "\n"))) {
  char *field[FIELDS], *f = line, ssn[32];
  line[strcspn(line, "\r")] = 0;
  if (!*line) continue;
  for (int i = 0; i < FIELDS; i++) field[i] = f ? strsep(&f, "\t") : "";
  if (maskSsn) {
   char digits[32]; int n = 0;
   for (const char *c = field[8]; *c && n < 31; c++) if (*c >= '0' && *c <= '9') digits[n++] = *c;
   digits[n] = 0; snprintf(ssn, sizeof ssn, "XXX-XX-%s", n > 4 ? digits + n - 4 : digits); field[8] = ssn;
  }
  HPDF_Page page = HPDF_AddPage(pdf); pages++;
  HPDF_Page_SetSize(page, HPDF_PAGE_SIZE_LETTER, HPDF_PAGE_PORTRAIT);
  for (int copy = 0; copy < 3; copy++) {
   float top = HPDF_Page_GetHeight(page) - copy * COPY_HEIGHT;
   HPDF_Page_DrawImage(page, art[copy], 0, top - COPY_HEIGHT, HPDF_Page_GetWidth(page), COPY_HEIGHT);
   HPDF_Page_BeginText(page); HPDF_Page_SetFontAndSize(page, font, 8);
   for (int i = 0; i < FIELDS; i++) text_out(page, BOX[i][0], top - BOX[i][1], field[i]);
   HPDF_Page_EndText(page);
  }
  if (demoWatermark) {
   const char *mark = "DEMO - UNREGISTERED"; float angle = 0.9f, c = cosf(angle), s = sinf(angle), width;
   HPDF_Page_SetGrayFill(page, 0.6f); HPDF_Page_BeginText(page); HPDF_Page_SetFontAndSize(page, font, 60);
   width = HPDF_Page_TextWidth(page, mark);
   HPDF_Page_SetTextMatrix(page, c, s, -s, c, 306 - c * width / 2, 396 - s * width / 2);
   HPDF_Page_ShowText(page, mark); HPDF_Page_EndText(page);
  }
 }
 if (!rc && !pages) { fail(errorBuffer, errorChars, "There are no W-2 records to print."); rc = 3; }
 if (!rc && !status && HPDF_SaveToFile(pdf, out) != HPDF_OK) { fail(errorBuffer, errorChars, "The PDF could not be written to %s.", out); rc = 4; }
 if (!rc && status) { fail(errorBuffer, errorChars, "libharu error 0x%04X while making the PDF.", (unsigned)status); rc = 5; }
 HPDF_Free(pdf); free(out); free(dir); free(packed);
 return rc;
}

/* ---- Excel import through LibXL ---- */
static BookHandle open_book(const u16 *inputPath, u16 *errorBuffer, int errorChars)
{
 char *path = utf8(inputPath); BookHandle book = xlCreateXMLBookCA();
 if (!xlBookLoadA(book, path)) {
  fail(errorBuffer, errorChars, "The Excel workbook could not be opened: %s", xlBookErrorMessageA(book));
  xlBookReleaseA(book); book = NULL;
 }
 free(path);
 return book;
}
W2API W2ExcelSheetCount(const u16 *inputPath, u16 *errorBuffer, int errorChars)
{
 BookHandle book = open_book(inputPath, errorBuffer, errorChars);
 if (!book) return -1;
 int count = xlBookSheetCountA(book);
 xlBookReleaseA(book);
 return count;
}
W2API W2ExcelSheetName(const u16 *inputPath, int sheetIndex, u16 *nameBuffer, int nameChars, u16 *errorBuffer, int errorChars)
{
 BookHandle book = open_book(inputPath, errorBuffer, errorChars); SheetHandle sheet;
 if (!book) return 0;
 if ((sheet = xlBookGetSheetA(book, sheetIndex))) put_utf16(nameBuffer, nameChars, xlSheetNameA(sheet));
 else fail(errorBuffer, errorChars, "The workbook has no worksheet %d.", sheetIndex + 1);
 xlBookReleaseA(book);
 return sheet != NULL;
}
static int digit_count(const char *s) { int n = 0; for (; *s; s++) n += *s >= '0' && *s <= '9'; return n; }
/* A cell as packed text: amounts (boxes 1-11, 16-19) with two decimals, other numbers whole; TAB, CR and LF become spaces. */
static void cell_text(SheetHandle sheet, int row, int col, char *text, size_t size)
{
 int amount = (col >= 16 && col <= 25) || (col >= 36 && col <= 39);
 switch (xlSheetCellTypeA(sheet, row, col)) {
 case CELLTYPE_STRING: snprintf(text, size, "%s", xlSheetReadStrA(sheet, row, col, NULL)); break;
 case CELLTYPE_NUMBER: snprintf(text, size, amount ? "%.2f" : "%.0f", xlSheetReadNumA(sheet, row, col, NULL)); break;
 case CELLTYPE_BOOLEAN: snprintf(text, size, "%s", xlSheetReadBoolA(sheet, row, col, NULL) ? "TRUE" : "FALSE"); break;
 default: *text = 0;
 }
 for (char *c = text; *c; c++) if (*c == '\t' || *c == '\r' || *c == '\n') *c = ' ';
}
W2API W2ExcelImportToPackedFile(const u16 *inputPath, int sheetIndex, const u16 *outputPath, int *importedRows, int *skippedRows, u16 *errorBuffer, int errorChars)
{
 static char field[FIELDS][1024];
 BookHandle book = open_book(inputPath, errorBuffer, errorChars); SheetHandle sheet = NULL; FILE *out = NULL;
 char *path = utf8(outputPath);
 *importedRows = *skippedRows = 0;
 if (book && !(sheet = xlBookGetSheetA(book, sheetIndex))) fail(errorBuffer, errorChars, "The workbook has no worksheet %d.", sheetIndex + 1);
 if (sheet && !(out = fopen(path, "wb"))) fail(errorBuffer, errorChars, "The import file %s could not be written.", path);
 for (int row = 1; out && row < xlSheetLastRowA(sheet); row++) {
  int any = 0;
  for (int col = 0; col < FIELDS; col++) { cell_text(sheet, row, col, field[col], sizeof field[col]); any |= *field[col] != 0; }
  if (!any) continue;
  if (digit_count(field[0]) != 9 || digit_count(field[8]) != 9 || !*field[10]) { ++*skippedRows; continue; }
  for (int col = 0; col < FIELDS; col++) fprintf(out, "%s%c", field[col], col < FIELDS - 1 ? '\t' : '\n');
  ++*importedRows;
 }
 if (out) fclose(out);
 if (book) xlBookReleaseA(book);
 free(path);
 return out != NULL;
}
