/*
 * Runs the main window of a W-2 desktop program. It holds one in-memory W2DataFile that is filled
 * from JSON files or Excel imports and then saved, turned into a PDF, or used to prefill the SSA
 * filing dialog. Every change to the data or to the registration ends in RefreshView. RefreshView
 * updates the title, the mask check mark and the status bar, and it moves the WebView2 dashboard
 * to the right page. The dashboard gets the data as JSON after each navigation. Without the
 * WebView2 runtime a notice label takes its place, and only the menu commands remain.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Web.Script.Serialization;
using System.Windows.Forms;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;

namespace W2W3Windows
{
 sealed class MainForm:Form
 {
  /// <summary>
  /// Loaded once when the form is built; EditSsaSettings passes this same object to its dialog, and
  /// Register changes it in place and saves it.
  /// </summary>
  readonly ApplicationSettings settings=SettingsStore.Load();
  /// <summary>
  /// Replaced by OpenData and appended to by ImportExcel; each record is a string array whose
  /// column 0 is read as the employer key and columns 1 to 6 as the employer details.
  /// </summary>
  W2DataFile data=new W2DataFile();
  /// <summary>
  /// Stays null until a file has been opened or saved, and the title shows a file name only once it
  /// is set.
  /// </summary>
  string dataPath;
  readonly ToolStripStatusLabel status=new ToolStripStatusLabel();
  readonly ToolStripMenuItem maskItem=new ToolStripMenuItem("&Mask SSN on employee copies"){CheckOnClick=true};
  readonly WebView2 web;
  static readonly string programDirectory=AppDomain.CurrentDomain.BaseDirectory;
  public MainForm()
  {
   ClientSize=new Size(1000,680);StartPosition=FormStartPosition.CenterScreen;Font=new Font("Segoe UI",9F);
   string runtime=null;
   // The runtime probe may throw when WebView2 is absent; any failure leaves runtime null, so the
   // fallback label is shown instead.
   try{runtime=CoreWebView2Environment.GetAvailableBrowserVersionString(null,null);}catch{}
   if(!string.IsNullOrWhiteSpace(runtime))
   {
    web=new WebView2{Dock=DockStyle.Fill};
    // Runs after every navigation, so each page that RefreshView loads gets the data as it is at
    // that moment.
    web.NavigationCompleted+=(s,e)=>web.CoreWebView2.PostWebMessageAsJson(new JavaScriptSerializer().Serialize(data));
    Controls.Add(web);
   }
   else Controls.Add(new Label{Dock=DockStyle.Fill,TextAlign=ContentAlignment.MiddleCenter,ForeColor=Color.FromArgb(72,89,106),Font=new Font("Segoe UI",11F),
    Text="The Microsoft Edge WebView2 Runtime was not found.\nThe dashboard needs it; the menu commands work without it."});
   var menu=new MenuStrip();
   var file=new ToolStripMenuItem("&File");
   file.DropDownItems.Add("&Open Data File...",null,(s,e)=>{using(var d=new OpenFileDialog{Filter="W-2 data file (*.json)|*.json|All files (*.*)|*.*"})if(d.ShowDialog(this)==DialogResult.OK)Try("Open Data File",()=>OpenData(d.FileName));});
   file.DropDownItems.Add("&Save Data File...",null,(s,e)=>{using(var d=new SaveFileDialog{Filter="W-2 data file (*.json)|*.json",FileName=dataPath??"W2-Data.json"})if(d.ShowDialog(this)==DialogResult.OK)Try("Save Data File",()=>SaveData(d.FileName));});
   file.DropDownItems.Add(new ToolStripSeparator());
   file.DropDownItems.Add("&Import Excel Workbook...",null,(s,e)=>{using(var d=new OpenFileDialog{Filter="Excel workbook (*.xlsx)|*.xlsx"})if(d.ShowDialog(this)==DialogResult.OK)ImportExcel(d.FileName);});
   file.DropDownItems.Add("&Create W-2 PDF...",null,(s,e)=>CreatePdf());
   // The check mark and data.MaskSsn are kept in step in both directions: a click writes the flag,
   // and RefreshView copies the flag back after a load.
   file.DropDownItems.Add(maskItem);maskItem.Click+=(s,e)=>{data.MaskSsn=maskItem.Checked;RefreshView();};
   file.DropDownItems.Add(new ToolStripSeparator());
   file.DropDownItems.Add("E&xit",null,(s,e)=>Close());
   var tools=new ToolStripMenuItem("&Tools");
   tools.DropDownItems.Add("SSA &Filing Settings...",null,(s,e)=>EditSsaSettings());
   tools.DropDownItems.Add("&Register Software...",null,(s,e)=>Register());
   menu.Items.AddRange(new ToolStripItem[]{file,tools});
   var strip=new StatusStrip();strip.Items.Add(status);
   Controls.Add(menu);Controls.Add(strip);MainMenuStrip=menu;
   RefreshView();
  }
  void RefreshView()
  {
   Text="W-2 / W-3 Software - LANRERIA Incorporated"+(dataPath==null?"":" - "+Path.GetFileName(dataPath));
   maskItem.Checked=data.MaskSsn;
   var r=settings.Registration;
   status.Text=(r.IsRegistered?"Registered to "+r.RegisteredTo+" ("+RegistrationService.MaskCode(r.LicenseKey)+")":"Unregistered trial: W-2 PDFs carry a DEMO watermark")+"   |   W-2 records: "+data.Records.Count;
   if(web==null)return;
   // An empty record list shows index.html and any records show dashboard.html; both pages are
   // read from the app folder beside the executable.
   var page=new Uri(Path.Combine(programDirectory,"app",data.Records.Count==0?"index.html":"dashboard.html"));
   // Before the core is initialised, setting Source starts initialisation and loads the page;
   // after that, Navigate is called directly.
   if(web.CoreWebView2!=null)web.CoreWebView2.Navigate(page.AbsoluteUri);else web.Source=page;
  }
  /// <summary>
  /// Turns any exception from the action into an error box titled after the command, so a failed
  /// open or save leaves the previous data and path in place.
  /// </summary>
  void Try(string title,Action action){try{action();}catch(Exception ex){MessageBox.Show(this,ex.Message,title,MessageBoxButtons.OK,MessageBoxIcon.Error);}}
  /// <summary>
  /// Gives "" for a null record, an index past the end, or a null cell; for example,
  /// Field(new[]{"a"},3) gives "".
  /// </summary>
  static string Field(string[] record,int index){return record!=null && index<record.Length?record[index]??"":"";}
  internal void OpenData(string path)
  {
   // A file that deserialises to null becomes an empty data set rather than a null reference.
   data=new JavaScriptSerializer().Deserialize<W2DataFile>(File.ReadAllText(path))??new W2DataFile();
   dataPath=path;RefreshView();
  }
  internal void SaveData(string path)
  {
   File.WriteAllText(path,new JavaScriptSerializer().Serialize(data));
   dataPath=path;RefreshView();
  }
  internal void ImportExcel(string path)
  {
   Try("Import Excel Workbook",()=>{
    int sheet,imported,skipped;
    // Cancelling the sheet picker returns before anything is imported; the sheet names are read
    // first, so a file that is not a workbook fails here with no dialog.
    using(var dlg=new ExcelSheetDialog(NativeExcelImport.GetSheetNames(path))){if(dlg.ShowDialog(this)!=DialogResult.OK)return;sheet=dlg.SelectedSheetIndex;}
    var packed=NativeExcelImport.Import(path,sheet,out imported,out skipped);
    // The importer returns one record per '\n' line with fields split on '\t'; blank lines are
    // dropped, and the records are added only after Import returns without error.
    data.Records.AddRange(packed.Split(new[]{'\n'},StringSplitOptions.RemoveEmptyEntries).Select(line=>line.Split('\t')));
    RefreshView();
    MessageBox.Show(this,"Imported "+imported+" W-2 records. Skipped "+skipped+" rows.","Import Excel Workbook",MessageBoxButtons.OK,MessageBoxIcon.Information);
   });
  }
  void CreatePdf()
  {
   var assetsDir=Path.Combine(programDirectory,"pdf-assets");
   // The form art is checked before the save dialog opens, so a missing or wrong asset set stops
   // the command at once.
   try{Program.VerifyW2PrintAssets(assetsDir);}
   catch(Exception ex){MessageBox.Show(this,ex.Message,"Create W-2 PDF",MessageBoxButtons.OK,MessageBoxIcon.Error);return;}
   using(var d=new SaveFileDialog{Filter="PDF file (*.pdf)|*.pdf",FileName="W2-"+data.TaxYear+".pdf"})
   {
    if(d.ShowDialog(this)!=DialogResult.OK)return;
    string error;
    // The records go back into the same tab and newline packing that the importer produces; the
    // watermark flag is the opposite of registration, so unregistered copies are stamped.
    if(NativePdf.Create(d.FileName,assetsDir,string.Join("\n",data.Records.Select(r=>string.Join("\t",r))),data.MaskSsn,!settings.Registration.IsRegistered,out error))
     MessageBox.Show(this,"W-2 PDF created:\n"+d.FileName,"Create W-2 PDF",MessageBoxButtons.OK,MessageBoxIcon.Information);
    else MessageBox.Show(this,error,"Create W-2 PDF",MessageBoxButtons.OK,MessageBoxIcon.Error);
   }
  }
  void EditSsaSettings()
  {
   // Groups records by column 0 and keeps the first record of each group, so each distinct
   // employer key appears once.
   var employers=data.Records.GroupBy(r=>Field(r,0)).Select(g=>g.First()).ToList();
   // With no records, employer stays null and every Field call below gives "", so the dialog opens
   // empty.
   var employer=employers.Count==1?employers[0]:null;
   if(employers.Count>1)
    using(var pick=new EmployerPickerDialog("Choose Employer",employers.Select(r=>Field(r,0)+"  "+Field(r,1)).ToList()))
    {if(pick.ShowDialog(this)!=DialogResult.OK)return;employer=employers[pick.SelectedIndex];}
   using(var dlg=new SsaSettingsDialog(settings,Field(employer,1),Field(employer,2),Field(employer,3),Field(employer,4),Field(employer,5),Field(employer,6),Field(employer,0),"SSA Filing Settings"))
    dlg.ShowDialog(this);
  }
  void Register()
  {
   using(var dlg=new RegistrationDialog(settings.Registration))
   {
    if(dlg.ShowDialog(this)!=DialogResult.OK)return;
    var r=settings.Registration;
    // The time stamp is in UTC, and the settings are saved only after the dialog returns OK.
    r.LicenseKey=dlg.LicenseKey;r.RegisteredTo=dlg.RegisteredTo;r.Organization=dlg.Organization;r.MachineId=dlg.MachineId;r.RegisteredOnUtc=DateTime.UtcNow;
    SettingsStore.Save(settings);RefreshView();
   }
  }
 }
}
