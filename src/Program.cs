/*
 * Starts the WinForms program, or runs a self-test without UI when the first argument is
 * --self-test. The self-test checks required files, the SHA-256 digests of the print artwork and
 * the WebView2 runtime, then reports through its exit code and an optional report file.
 * Registration derives a 12-hex-character machine ID from the registry MachineGuid and checks a
 * 12-digit code computed from that ID by a keyed hash. RegistrationDialog shows the ID and
 * validates the entered code through RegistrationService. When it closes with OK, it exposes the
 * normalized key, the name and the organization.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Windows.Forms;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;
using Microsoft.Win32;

namespace W2W3Windows
{
 static class Program
 {
  [STAThread]
  static int Main(string[] args)
  {
   // The optional second argument is the report path. Exit codes are 0 for pass, 2 for fail, and 3
   // when the report cannot be written.
   if(args!=null && args.Length>=1 && string.Equals(args[0],"--self-test",StringComparison.OrdinalIgnoreCase))
    return RunSelfTest(args.Length>=2?args[1]:null);
   try
   {
    Application.EnableVisualStyles();
    Application.SetCompatibleTextRenderingDefault(false);
    Application.Run(new MainForm());
    return 0;
   }
   catch(Exception ex)
   {
    // The log write sits in its own empty catch, so a failure to log cannot stop the error dialog
    // from showing. Main then returns 1.
    var log=Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),"LANRERIA","W2-W3-Software","startup-error.txt");
    try{Directory.CreateDirectory(Path.GetDirectoryName(log));File.WriteAllText(log,DateTime.Now.ToString("u")+Environment.NewLine+ex);}catch{}
    MessageBox.Show("W-2 / W-3 Software could not start.\n\n"+ex.Message+"\n\nIf available, send this log to technical support:\n"+log,
     "W-2 / W-3 Startup Error",MessageBoxButtons.OK,MessageBoxIcon.Error);
    return 1;
   }
  }
  /// <summary>
  /// Throws FileNotFoundException for a missing image and InvalidOperationException for a digest
  /// mismatch. It returns normally only when all three images match.
  /// </summary>
  internal static void VerifyW2PrintAssets(string assetsDir)
  {
   // Verify the accepted 2026 W-2 background artwork before printing.
   var expected=new[,]{
    {"W2-CopyB.bmp","77c63241c253383137dbc0dd3e7f0da26273646feb899b2a6ba2f3935459fd99"},
    {"W2-CopyC.bmp","082620b87baceafe4c9b0cdd33db4431d753061b7b123a806d6d52540b3ead3e"},
    {"W2-Copy2.bmp","b596d5c6ecbaf8d3a579ba92d5b482597723be4f183a775cdd807413c4d14304"}};
   for(int i=0;i<expected.GetLength(0);i++){
    var path=Path.Combine(assetsDir,expected[i,0]);
    if(!File.Exists(path))throw new FileNotFoundException("Missing 2026 W-2 print asset: "+expected[i,0],path);
    string actual;
    // BitConverter produces dash-separated uppercase pairs, so dashes are removed and the text
    // lowercased to form a plain 64-character hex digest.
    using(var fs=File.OpenRead(path))using(var sha=SHA256.Create())actual=BitConverter.ToString(sha.ComputeHash(fs)).Replace("-","").ToLowerInvariant();
    if(!string.Equals(actual,expected[i,1],StringComparison.OrdinalIgnoreCase))
     throw new InvalidOperationException("The installed W-2 print artwork is not the verified 2026 release ("+expected[i,0]+"). Rebuild and reinstall version 1.23, including its pdf-assets folder.");
   }
  }
  static int RunSelfTest(string reportPath)
  {
   string report;
   int exitCode=0;
   try
   {
    var programDirectory=AppDomain.CurrentDomain.BaseDirectory;
    // These paths are relative to the executable folder, and the three pdf-assets images are also
    // hash-checked right after.
    string[] required={"W2HaruPdf.dll","libxl.dll","Microsoft.Web.WebView2.Core.dll",
     Path.Combine("app","index.html"),Path.Combine("app","dashboard.html"),
     Path.Combine("samples","W2-Import-Template.xlsx"),Path.Combine("pdf-assets","W2-CopyB.bmp"),
     Path.Combine("pdf-assets","W2-CopyC.bmp"),Path.Combine("pdf-assets","W2-Copy2.bmp")};
    foreach(var relative in required)
    {
     var path=Path.Combine(programDirectory,relative);
     if(!File.Exists(path))throw new FileNotFoundException("Required program file missing: "+relative,path);
    }
    VerifyW2PrintAssets(Path.Combine(programDirectory,"pdf-assets"));
    // An empty version string counts as a missing runtime, and any exception thrown here also
    // lands in the FAIL branch.
    var runtime=CoreWebView2Environment.GetAvailableBrowserVersionString(null,null);
    if(string.IsNullOrWhiteSpace(runtime))throw new InvalidOperationException("Microsoft Edge WebView2 Runtime was not found.");
    report="SELF-TEST PASS"+Environment.NewLine+
     "Desktop program started successfully."+Environment.NewLine+
     "WebView2 Runtime: "+runtime+Environment.NewLine+
     "Executable folder: "+programDirectory;
   }
   catch(Exception ex)
   {
    exitCode=2;
    report="SELF-TEST FAIL"+Environment.NewLine+ex;
   }
   // The report is written only when a path was given, and its parent folder is created first. A
   // write failure overrides the result with exit code 3, even after a pass.
   if(!string.IsNullOrWhiteSpace(reportPath))
   {
    try
    {
     var parent=Path.GetDirectoryName(Path.GetFullPath(reportPath));
     if(!string.IsNullOrEmpty(parent))Directory.CreateDirectory(parent);
     File.WriteAllText(reportPath,report+Environment.NewLine);
    }
    catch{exitCode=3;}
   }
   return exitCode;
  }
 }
 /// <summary>
 /// Modal dialog that reads the properties below only after a successful ActivateCode sets
 /// DialogResult.OK. On Cancel they stay null.
 /// </summary>
 sealed class RegistrationDialog:Form
 {
  public string RegisteredTo{get;private set;}
  public string Organization{get;private set;}
  public string LicenseKey{get;private set;}
  public string MachineId{get{return machineId;}}
  readonly TextBox nameBox=new TextBox(), organizationBox=new TextBox(), codeBox=new TextBox();
  readonly Label feedback=new Label();
  /// <summary>
  /// The machine ID is computed once per dialog and used for display, for copying and for
  /// validation.
  /// </summary>
  readonly string machineId=RegistrationService.GetMachineId();
  public RegistrationDialog(RegistrationSettings current)
  {
   Text="Register Software - LANRERIA W-2 / W-3"; StartPosition=FormStartPosition.CenterParent;
   FormBorderStyle=FormBorderStyle.FixedDialog; MinimizeBox=false; MaximizeBox=false;ShowInTaskbar=false;
   ClientSize=new Size(618,526);Font=new System.Drawing.Font("Segoe UI",10F);BackColor=System.Drawing.Color.FromArgb(248,250,253);
   var header=new Panel{Dock=DockStyle.Top,Height=110,BackColor=System.Drawing.Color.FromArgb(23,59,93)};Controls.Add(header);
   header.Controls.Add(new Label{Text="Register W-2 / W-3 Software",ForeColor=System.Drawing.Color.White,Font=new System.Drawing.Font("Segoe UI Semibold",18F,System.Drawing.FontStyle.Bold),AutoSize=false,Left=25,Top=18,Width=562,Height=42});
   header.Controls.Add(new Label{Text="LANRERIA Incorporated  •  Tax Year 2026  •  Software Registration",ForeColor=System.Drawing.Color.FromArgb(211,230,247),Font=new System.Drawing.Font("Segoe UI",10F),Left=27,Top=65,Width=560,Height=28});
   var intro=new Label{Text="To register this software, provide the Machine ID shown below and enter the registration code you receive.",Left=25,Top=132,Width=568,Height=58,ForeColor=System.Drawing.Color.FromArgb(72,89,106)};
   Controls.Add(intro);
   AddCaption("Computer Machine ID",25,195);
   var machineBox=new TextBox{Left=25,Top=222,Width=405,Height=33,Text=machineId,ReadOnly=true,Font=new System.Drawing.Font("Consolas",13F,System.Drawing.FontStyle.Bold),BackColor=System.Drawing.Color.White,BorderStyle=BorderStyle.FixedSingle};
   Controls.Add(machineBox);
   var copy=AddButton("Copy Machine ID",444,220,150,System.Drawing.Color.FromArgb(232,240,249),System.Drawing.Color.FromArgb(23,59,93));
   copy.Click+=(s,e)=>{try{Clipboard.SetText(machineId);feedback.Text="Machine ID copied.";feedback.ForeColor=System.Drawing.Color.FromArgb(29,100,71);}catch(Exception ex){feedback.Text="Clipboard error: "+ex.Message;feedback.ForeColor=System.Drawing.Color.Maroon;}};
   AddCaption("Registered To",25,275);nameBox.SetBounds(25,301,270,32);nameBox.Text=current==null?"":(current.RegisteredTo??"");Controls.Add(nameBox);
   AddCaption("Organization (optional)",315,275);organizationBox.SetBounds(315,301,279,32);organizationBox.Text=current==null?"":(current.Organization??"");Controls.Add(organizationBox);
   // The box uppercases input and caps it at 21 characters, which fits a dashed code with some
   // spacing.
   AddCaption("Registration Code",25,348);codeBox.SetBounds(25,374,569,36);codeBox.Font=new System.Drawing.Font("Consolas",13F,System.Drawing.FontStyle.Bold);codeBox.CharacterCasing=CharacterCasing.Upper;codeBox.MaxLength=21;
   // A stored key is prefilled only if it still validates on this computer. Otherwise the box
   // starts with the product prefix.
   codeBox.Text=current!=null && RegistrationService.IsActivated(current)?current.LicenseKey:"ACA-";Controls.Add(codeBox);
   feedback.Left=25;feedback.Top=423;feedback.Width=570;feedback.Height=43;feedback.ForeColor=System.Drawing.Color.FromArgb(75,95,112);
   feedback.Text=current!=null && RegistrationService.IsActivated(current)?"Registered and Activated on this computer.":"Unregistered trial. Example format: ACA-1234-5678-9012";
   Controls.Add(feedback);
   var activate=AddButton("Activate Software",300,477,158,System.Drawing.Color.FromArgb(31,97,162),System.Drawing.Color.White);
   activate.Font=new System.Drawing.Font("Segoe UI Semibold",10F,System.Drawing.FontStyle.Bold);activate.Click+=(s,e)=>ActivateCode();
   var cancel=AddButton("Cancel",467,477,127,System.Drawing.Color.FromArgb(227,232,237),System.Drawing.Color.FromArgb(39,61,80));cancel.DialogResult=DialogResult.Cancel;
   AcceptButton=activate;CancelButton=cancel;
  }
  void ActivateCode()
  {
   var name=(nameBox.Text??"").Trim();var code=(codeBox.Text??"").Trim().ToUpperInvariant();
   if(String.IsNullOrWhiteSpace(name)){feedback.ForeColor=System.Drawing.Color.Maroon;feedback.Text="Enter the customer name before activating.";nameBox.Focus();return;}
   if(!RegistrationService.Validate(machineId,code)){feedback.ForeColor=System.Drawing.Color.Maroon;feedback.Text="This registration code does not match the computer. Verify the code and try again.";codeBox.Focus();return;}
   // After Validate passes, the input holds exactly 12 digits, because the prefix letters contain
   // none, so the substrings below cannot fail. For example, "aca 1234-5678-9012" becomes
   // "123456789012" and then "ACA-1234-5678-9012".
   var compact=new string(new string(code.ToCharArray()).Where(char.IsDigit).ToArray());
   LicenseKey="ACA-"+compact.Substring(0,4)+"-"+compact.Substring(4,4)+"-"+compact.Substring(8,4);
   RegisteredTo=name;Organization=(organizationBox.Text??"").Trim();
   DialogResult=DialogResult.OK;Close();
  }
  void AddCaption(string text,int x,int y){Controls.Add(new Label{Text=text,Font=new System.Drawing.Font("Segoe UI Semibold",9.5F,System.Drawing.FontStyle.Bold),ForeColor=System.Drawing.Color.FromArgb(29,58,84),Left=x,Top=y,Width=278,Height=24});}
  Button AddButton(string text,int x,int y,int w,System.Drawing.Color back,System.Drawing.Color fore){var b=new Button{Text=text,Left=x,Top=y,Width=w,Height=34,BackColor=back,ForeColor=fore,FlatStyle=FlatStyle.Flat};b.FlatAppearance.BorderColor=System.Drawing.Color.FromArgb(194,205,216);Controls.Add(b);return b;}
 }
 /// <summary>
 /// Offline scheme: the machine ID is a truncated SHA-256 of a registry GUID, and the expected code
 /// is a 64-bit multiply-XOR hash of that ID plus VendorKey, reduced to 12 decimal digits.
 /// </summary>
 static class RegistrationService
 {
  public const string ProductPrefix="ACA";
  static readonly string VendorKey="VENDOR-KEY-PLACEHOLDER";
  /// <summary>
  /// Reads MachineGuid from the 64-bit registry view, then from the 32-bit view, and finally falls
  /// back to machine name plus domain. Lookup errors are swallowed so that the fallback still
  /// applies.
  /// </summary>
  public static string GetMachineId()
  {
   string serial=null;
   try{using(var hklm=RegistryKey.OpenBaseKey(RegistryHive.LocalMachine,RegistryView.Registry64))using(var key=hklm.OpenSubKey(@"SOFTWARE\Microsoft\Cryptography")){serial=Convert.ToString(key==null?null:key.GetValue("MachineGuid"));}}catch{}
   if(string.IsNullOrWhiteSpace(serial))try{using(var hklm=RegistryKey.OpenBaseKey(RegistryHive.LocalMachine,RegistryView.Registry32))using(var key=hklm.OpenSubKey(@"SOFTWARE\Microsoft\Cryptography")){serial=Convert.ToString(key==null?null:key.GetValue("MachineGuid"));}}catch{}
   if(string.IsNullOrWhiteSpace(serial))serial=Environment.MachineName+"|"+Environment.UserDomainName;
   // The value is trimmed and uppercased before hashing, so differences in case or surrounding
   // spaces give the same ID.
   byte[] hash;using(var sha=SHA256.Create())hash=sha.ComputeHash(System.Text.Encoding.UTF8.GetBytes("W2-W3-ACA|"+serial.Trim().ToUpperInvariant()));
   // The first 6 hash bytes become 12 uppercase hex characters, the exact length
   // ExpectedCodeForMachine requires.
   return string.Concat(hash.Take(6).Select(b=>b.ToString("X2")));
  }
  /// <summary>
  /// Uppercases the text and drops every character that is not a letter or digit, so "ab-12"
  /// becomes "AB12". A null input gives an empty string.
  /// </summary>
  public static string NormalizeMachine(string machineId){return new string((machineId??"").ToUpperInvariant().Where(char.IsLetterOrDigit).ToArray());}
  // Offline licensing check: binds the registration code to this computer.
  static string ExpectedCodeForMachine(string machineId)
  {
   // An empty result makes Validate reject every code for a malformed ID.
   var machine=NormalizeMachine(machineId);if(machine.Length!=12)return "";
   // Each character contributes only its low byte. The multiplication wraps modulo 2^64 in the
   // default unchecked context.
   var text=machine+"|"+VendorKey;ulong hash=1469598103934665603;foreach(char ch in text){hash^=(byte)ch;hash*=1099511628211;}
   // XOR-ing in the high half mixes it into the low bits before the remainder by 10^12. D12
   // zero-pads, so a remainder of 42 becomes "000000000042" and the code "ACA-0000-0000-0042".
   hash^=(hash>>32);var digits=(hash%1000000000000).ToString("D12");
   return ProductPrefix+"-"+digits.Substring(0,4)+"-"+digits.Substring(4,4)+"-"+digits.Substring(8,4);
  }
  public static bool Validate(string machineId,string code)
  {
   var expected=ExpectedCodeForMachine(machineId);
   var incoming=new string((code??"").ToUpperInvariant().Where(char.IsLetterOrDigit).ToArray());
   // Separators and case are ignored, so "aca123456789012" and "ACA-1234-5678-9012" are both 15
   // characters. A 15-character input with letters after the prefix passes this check but cannot
   // match the expected digits.
   if(expected.Length==0 || incoming.Length!=15 || !incoming.StartsWith(ProductPrefix,StringComparison.Ordinal))return false;
   // Dashes are reinserted so the input compares directly with the expected format.
   var formatted=ProductPrefix+"-"+incoming.Substring(3,4)+"-"+incoming.Substring(7,4)+"-"+incoming.Substring(11,4);
   return String.Equals(expected,formatted,StringComparison.Ordinal);
  }
  public static bool IsActivated(RegistrationSettings settings)
  {
   if(settings==null||String.IsNullOrWhiteSpace(settings.LicenseKey))return false;
   // The stored machine ID must match this computer's current ID. A key saved under a different ID
   // is rejected even before its digits are checked.
   var machine=GetMachineId();if(!String.Equals(machine,NormalizeMachine(settings.MachineId),StringComparison.OrdinalIgnoreCase))return false;
   return Validate(machine,settings.LicenseKey);
  }
  public static string MaskCode(string code)
  {
   // Only the last four digits are shown, so "ACA-1234-5678-9012" becomes "ACA-••••-••••-9012".
   // Any input without exactly 12 digits is fully masked.
   var c=new string((code??"").Where(char.IsDigit).ToArray());if(c.Length!=12)return ProductPrefix+"-••••-••••-••••";
   return ProductPrefix+"-••••-••••-"+c.Substring(8,4);
  }
 }
}
