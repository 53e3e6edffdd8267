/*
 * Lists worksheet names and imports one worksheet from an Excel workbook through exports of
 * W2HaruPdf.dll, returning the imported data as text. GetSheetNames yields names in zero-based
 * order, matching the sheet index that Import expects. Import has the native side write a packed
 * file to a unique temp path, then reads it back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace W2W3Windows
{
    internal static class NativeExcelImport
    {
        /// <summary>
        /// Returns a negative count on failure, with any message written to errorBuffer, whose
        /// capacity is passed as its character limit.
        /// </summary>
        [DllImport("W2HaruPdf.dll", CharSet=CharSet.Unicode, CallingConvention=CallingConvention.StdCall)] private static extern int W2ExcelSheetCount(string inputPath, StringBuilder errorBuffer, int errorChars);
        [DllImport("W2HaruPdf.dll", CharSet=CharSet.Unicode, CallingConvention=CallingConvention.StdCall)] private static extern int W2ExcelSheetName(string inputPath, int sheetIndex, StringBuilder nameBuffer, int nameChars, StringBuilder errorBuffer, int errorChars);
        [DllImport("W2HaruPdf.dll", CharSet=CharSet.Unicode, CallingConvention=CallingConvention.StdCall)] private static extern int W2ExcelImportToPackedFile(string inputPath, int sheetIndex, string outputPath, out int importedRows, out int skippedRows, StringBuilder errorBuffer, int errorChars);
        public static List<string> GetSheetNames(string path)
        {
            StringBuilder error=new StringBuilder(2048); int count=W2ExcelSheetCount(path,error,error.Capacity);
            if(count<0) throw new InvalidOperationException(error.Length>0?error.ToString():"The Excel workbook could not be opened.");
            List<string> names=new List<string>();
            // Each name call returns 0 on failure; the error buffer is cleared first so an earlier
            // message is not reported again. A blank name at index 2 becomes "Sheet 3".
            for(int i=0;i<count;i++){ StringBuilder b=new StringBuilder(512); error.Clear(); if(W2ExcelSheetName(path,i,b,b.Capacity,error,error.Capacity)==0) throw new InvalidOperationException(error.Length>0?error.ToString():"A worksheet name could not be read."); names.Add(string.IsNullOrWhiteSpace(b.ToString())?"Sheet "+(i+1):b.ToString()); }
            return names;
        }
        public static string Import(string path, int sheetIndex, out int importedRows, out int skippedRows)
        {
            // A GUID in the name keeps concurrent imports from sharing one temp file.
            string temp=Path.Combine(Path.GetTempPath(),"W2W3-ExcelImport-"+Guid.NewGuid().ToString("N")+".dat"); StringBuilder error=new StringBuilder(4096);
            // The finally block deletes the temp file whether the import succeeds or throws, and
            // ignores delete errors so they cannot replace the result or the original exception.
            try
            {
                if(W2ExcelImportToPackedFile(path,sheetIndex,temp,out importedRows,out skippedRows,error,error.Capacity)==0) throw new InvalidOperationException(error.Length>0?error.ToString():"The Excel workbook could not be imported.");
                return File.ReadAllText(temp,new UTF8Encoding(false));
            }
            finally { try { if(File.Exists(temp)) File.Delete(temp); } catch {} }
        }
    }
}
