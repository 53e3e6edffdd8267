/*
 * Tests the native pieces directly: the Excel importer, the PDF writer, and the executable's
 * self-test run under mono. Generated PDFs are read with pdftohtml to check their text. The
 * workbook path and NotAWorkbook are shared with MainFormTests.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace W2W3Windows.Tests
{
 public class NativeTests
 {
  internal static readonly string Dir = AppDomain.CurrentDomain.BaseDirectory;
  internal static readonly string Workbook = Path.Combine(Dir, "W2-Test.xlsx");
  static readonly string Assets = Path.Combine(Dir, "pdf-assets");
  /// <summary>
  /// A full 41-field record with an SSN at index 8 and "F"+index in the other fields, so masking
  /// and the last field can both be checked.
  /// </summary>
  static readonly string Record = string.Join("\t", Enumerable.Range(0, 41).Select(i => i == 8 ? "123-45-6789" : "F" + i));

  internal static string NotAWorkbook()
  {
   var path = Path.GetTempFileName();
   File.WriteAllText(path, "not a workbook");
   return path;
  }
  static string Run(string program, string arguments, out int exitCode)
  {
   using var process = Process.Start(new ProcessStartInfo(program, arguments) { UseShellExecute = false, RedirectStandardOutput = true });
   // The output is read to the end before waiting, so a child process with a full output pipe
   // cannot block the wait.
   var output = process.StandardOutput.ReadToEnd();
   process.WaitForExit();
   exitCode = process.ExitCode;
   return output;
  }

  // pdftohtml keeps the diagonal watermark that pdftotext leaves out.
  static string PdfText(string pdf) { return Run("pdftohtml", $"-stdout -i -xml \"{pdf}\"", out _); }

  [Fact]
  public void SelfTestRefusesThePlaceholderArt()
  {
   var report = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".txt");
   Run("mono", $"\"{Path.Combine(Dir, "W2W3Windows.exe")}\" --self-test \"{report}\"", out var exitCode);
   // An exit code of 2 together with the report text shows the self-test found the art files
   // unverified.
   Assert.Equal(2, exitCode);
   var text = File.ReadAllText(report);
   Assert.StartsWith("SELF-TEST FAIL", text);
   Assert.Contains("not the verified 2026 release (W2-CopyB.bmp)", text);
  }

  [Fact]
  public void ImportPacksTheGoodRowsInColumnOrder()
  {
   Assert.Equal(new[] { "Employees 2026", "Notes" }, NativeExcelImport.GetSheetNames(Workbook));
   var lines = NativeExcelImport.Import(Workbook, 0, out var imported, out var skipped).Split('\n').Where(l => l.Length > 0).Select(l => l.Split('\t')).ToList();
   Assert.Equal(2, imported);
   Assert.Equal(1, skipped);
   Assert.Equal(2, lines.Count);
   // Every packed row has exactly 41 fields, whatever the sheet holds.
   Assert.All(lines, fields => Assert.Equal(41, fields.Length));
   Assert.Equal(new[] { "12-3456789", "Acme Tools Inc", "400 Main Street", "Suite 100", "Springfield", "IL", "62701", "C-1", "123-45-6789", "Jane Q", "Doe" }, lines[0].Take(11));
   Assert.Equal(new[] { "62701", "52000.50", "6100.00", "52000.50", "3224.03" }, lines[0].Skip(15).Take(5));
   Assert.Equal(new[] { "D 1500.00", "", "", "", "", "X" }, lines[0].Skip(26).Take(6));
   Assert.Equal(new[] { "IL", "12345678", "52000.50", "2574.02", "0.00" }, lines[0].Skip(34).Take(5));
   Assert.Equal("234567890", lines[1][8]);
  }

  [Fact]
  public void ANonWorkbookGivesTheLibraryMessage()
  {
   var error = Assert.Throws<InvalidOperationException>(() => NativeExcelImport.GetSheetNames(NotAWorkbook()));
   Assert.Contains("The Excel workbook could not be opened", error.Message);
  }

  [Fact]
  public void PdfPrintsAPagePerRecordMaskedOrFullWithTheWatermarkWhenAsked()
  {
   var pdf = Path.GetTempFileName();
   Assert.True(NativePdf.Create(pdf, Assets, Record + "\n" + Record, true, true, out var error), error);
   var text = PdfText(pdf);
   // pdftohtml writes one <page element per page, so splitting on it gives pages plus one piece;
   // two records must give two pages.
   Assert.Equal(2, text.Split(new[] { "<page " }, StringSplitOptions.None).Length - 1);
   Assert.Contains("XXX-XX-6789", text);
   Assert.DoesNotContain("123-45-6789", text);
   Assert.Contains("DEMO - UNREGISTERED", text);
   Assert.Contains("F40", text);
   Assert.True(NativePdf.Create(pdf, Assets, Record, false, false, out error), error);
   text = PdfText(pdf);
   Assert.Contains("123-45-6789", text);
   Assert.DoesNotContain("DEMO", text);
  }

  [Fact]
  public void PdfRefusesMissingArtNoRecordsAndAnUnwritableFile()
  {
   var pdf = Path.GetTempFileName();
   Assert.False(NativePdf.Create(pdf, Path.Combine(Dir, "no-art"), Record, true, true, out var error));
   Assert.Contains("W2-CopyB.bmp", error);
   Assert.False(NativePdf.Create(pdf, Assets, "", true, true, out error));
   Assert.Contains("no W-2 records", error);
   // A path inside a folder that does not exist cannot be created, which exercises the
   // write-failure message.
   Assert.False(NativePdf.Create(Path.Combine(Dir, "no-folder", "w2.pdf"), Assets, Record, true, true, out error));
   Assert.Contains("could not be written", error);
  }
 }
}
