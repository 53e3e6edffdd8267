/*
 * Holds the saved W-2/W-3 data model and calls a native DLL that writes the PDF. NativePdf.Create
 * passes already-packed record text, the output and asset paths, and two flags to W2CreatePdf. It
 * turns the native integer result, the text in a shared error buffer, or any failure to load the
 * DLL into a bool and an error message.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;
using System.Web.Script.Serialization;
using System.Windows.Forms;

namespace W2W3Windows
{
 public sealed class W2DataFile
 {
  public int Version { get; set; } = 2;
  public int TaxYear { get; set; } = 2026;
  public bool MaskSsn { get; set; } = true;
  /// <summary>
  /// Each array in the record lists is one record's field values. The two W-3 arrays start at fixed
  /// lengths of 52 and 73 slots, all null.
  /// </summary>
  public List<string[]> Records { get; set; } = new List<string[]>();
  public string[] W3Fields { get; set; } = new string[52];
  public List<string[]> W2CRecords { get; set; } = new List<string[]>();
  public string[] W3CFields { get; set; } = new string[73];
 }
 static class NativePdf
 {
  [System.Runtime.InteropServices.DllImport("W2HaruPdf.dll", ExactSpelling = true, CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
  static extern int W2CreatePdf(string outputPath,string assetsDir,string packedRecords,int maskSsn,int demoWatermark,
   System.Text.StringBuilder errorBuffer,int errorChars);

  internal static bool Create(string outputPath,string assetsDir,string packedRecords,bool maskSsn,bool demo,out string error)
  {
   var buffer=new System.Text.StringBuilder(2048);
   try
   {
    // The bools cross the native boundary as 1 or 0, and the buffer's capacity of 2048 tells the
    // native side how many characters it may write.
    var rc=W2CreatePdf(outputPath,assetsDir,packedRecords,maskSsn?1:0,demo?1:0,buffer,buffer.Capacity);
    error=buffer.ToString();
    if(rc==0)return true;
    // A nonzero result with an empty buffer still yields a message that carries the numeric code.
    if(string.IsNullOrWhiteSpace(error))error="LibHaru PDF generation failed with code "+rc+".";
    return false;
   }
   catch(DllNotFoundException)
   {
    // Load failures only appear at the first call, so they are caught here and turned into
    // readable messages instead of propagating.
    error="W2HaruPdf.dll was not found beside the W-2/W-3 program.";
    return false;
   }
   catch(BadImageFormatException)
   {
    error="W2HaruPdf.dll and the W-2/W-3 program are not the same Windows architecture. This project builds both as x86.";
    return false;
   }
   catch(Exception ex)
   {
    error=ex.Message;
    return false;
   }
  }
 }
}
