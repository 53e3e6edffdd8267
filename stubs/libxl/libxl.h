/* Stand-in for the commercial LibXL (www.libxl.com), which no package registry serves: W-2 / W-3 Software's own
   small replacement holding only the LibXL C functions that W2HaruPdf calls. It reads .xlsx workbooks through
   libzip and expat (sheet names, shared and inline strings, numbers, booleans). It is not LibXL. */
#ifndef LIBXL_STANDIN_H
#define LIBXL_STANDIN_H

typedef struct Book *BookHandle;
typedef struct Sheet *SheetHandle;
typedef void *FormatHandle;
enum CellType { CELLTYPE_EMPTY, CELLTYPE_NUMBER, CELLTYPE_STRING, CELLTYPE_BOOLEAN, CELLTYPE_BLANK, CELLTYPE_ERROR };

BookHandle xlCreateXMLBookCA(void);
int xlBookLoadA(BookHandle book, const char *filename);
int xlBookSheetCountA(BookHandle book);
SheetHandle xlBookGetSheetA(BookHandle book, int index);
const char *xlBookErrorMessageA(BookHandle book);
void xlBookReleaseA(BookHandle book);
const char *xlSheetNameA(SheetHandle sheet);
int xlSheetLastRowA(SheetHandle sheet);
int xlSheetLastColA(SheetHandle sheet);
int xlSheetCellTypeA(SheetHandle sheet, int row, int col);
const char *xlSheetReadStrA(SheetHandle sheet, int row, int col, FormatHandle *format);
double xlSheetReadNumA(SheetHandle sheet, int row, int col, FormatHandle *format);
int xlSheetReadBoolA(SheetHandle sheet, int row, int col, FormatHandle *format);

#endif
