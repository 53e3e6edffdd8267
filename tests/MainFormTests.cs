/*
 * Drives MainForm through its menus and modal dialogs under xUnit. The Answering method answers,
 * in order, each modal window that an action opens, using a timer. Reflection helpers read
 * non-public dialog fields and press buttons. Each test checks the message text, the status bar,
 * the saved JSON or the stored settings. The tests use the real SettingsStore and the native
 * importer and PDF code, with fixtures from NativeTests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Web.Script.Serialization;
using System.Windows.Forms;
using Xunit;

namespace W2W3Windows.Tests
{
 public class MainFormTests : IDisposable
 {
  readonly MainForm form;
  readonly List<string> messages = new List<string>();

  public MainFormTests()
  {
   // Exceptions thrown inside event handlers during the tests are raised again instead of going to
   // the WinForms error dialog, so they fail the test.
   Application.SetUnhandledExceptionMode(UnhandledExceptionMode.ThrowException);
   form = new MainForm();
   form.Show();
  }
  public void Dispose() { form.Dispose(); }

  // Answers the modal windows that the action opens, in order; a window beyond the answers is closed and fails the test.
  void Answering(Action action, params Action<Form>[] answers)
  {
   // seen stops one dialog from being answered twice across ticks; next counts the answers used so
   // far.
   var seen = new HashSet<Form>(); var unexpected = new List<string>(); int next = 0;
   // A WinForms timer ticks on the UI thread, and ShowDialog pumps messages, so ticks still arrive
   // while the action is blocked inside a modal window.
   using var timer = new Timer { Interval = 100 };
   timer.Tick += (s, e) =>
   {
    // Picks the newest modal form not yet handled, so a dialog opened from another dialog is
    // answered before the window beneath it.
    var window = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal && !seen.Contains(f));
    if (window == null) return;
    seen.Add(window);
    if (next < answers.Length) answers[next++](window); else { unexpected.Add(window.Text); window.Close(); }
   };
   timer.Start();
   action();
   timer.Stop();
   Assert.Empty(unexpected);
   // Also fails when the action ends before every expected window has appeared.
   Assert.Equal(answers.Length, next);
  }
  void Message(Form box)
  {
   // Reads the text from the message box form's non-public msgbox_text field by reflection, so
   // this depends on the runtime's message box form having that field.
   messages.Add((string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box));
   box.Close();
  }
  static T Field<T>(Form dialog, string name) { return (T)dialog.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(dialog); }
  static IEnumerable<Control> All(Control parent) { return parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c))); }
  /// <summary>
  /// Single throws if no button, or more than one, has the text, which catches renamed or
  /// duplicated buttons.
  /// </summary>
  static void Press(Form dialog, string text) { All(dialog).OfType<Button>().Single(b => b.Text == text).PerformClick(); }
  /// <summary>
  /// Searches only the direct drop-down items of each top-level menu; separators are skipped by
  /// OfType.
  /// </summary>
  void Menu(string text) { form.MainMenuStrip.Items.Cast<ToolStripMenuItem>().SelectMany(m => m.DropDownItems.OfType<ToolStripMenuItem>()).Single(i => i.Text == text).PerformClick(); }
  string Status { get { return form.Controls.OfType<StatusStrip>().Single().Items[0].Text; } }
  void OpenEmployers(params string[] names)
  {
   var path = Path.GetTempFileName();
   var data = new W2DataFile();
   // The employer key for index i is "12-00000"+i+"0", so i=1 gives "12-0000010", and the delivery
   // address is "1 Main Street".
   for (int i = 0; i < names.Length; i++) data.Records.Add(new[] { "12-00000" + i + "0", names[i], i + " Main Street", "", "Portland", "OR", "97201" });
   File.WriteAllText(path, new JavaScriptSerializer().Serialize(data));
   form.OpenData(path);
  }

  [Fact]
  public void StartShowsTheTrialAndTheWebView2Notice()
  {
   Assert.StartsWith("Unregistered trial", Status);
   Assert.EndsWith("W-2 records: 0", Status);
   // Expects a machine without the WebView2 runtime, where the fallback label is shown.
   Assert.Contains(form.Controls.OfType<Label>(), l => l.Text.Contains("WebView2 Runtime was not found"));
  }

  [Fact]
  public void ImportAppendsTheGoodRowsAndAnErrorLeavesTheData()
  {
   Answering(() => form.ImportExcel(NativeTests.Workbook), sheet => sheet.DialogResult = DialogResult.OK, Message);
   Assert.Equal("Imported 2 W-2 records. Skipped 1 rows.", messages[0]);
   Assert.EndsWith("W-2 records: 2", Status);
   // A non-workbook fails at the sheet-name step, so the only window is the error box and the two
   // records already imported stay.
   Answering(() => form.ImportExcel(NativeTests.NotAWorkbook()), Message);
   Assert.Contains("The Excel workbook could not be opened", messages[1]);
   Assert.EndsWith("W-2 records: 2", Status);
  }

  [Fact]
  public void CreatePdfStopsAtTheArtCheck()
  {
   Answering(() => Menu("&Create W-2 PDF..."), Message);
   Assert.Contains("not the verified 2026 release (W2-CopyB.bmp)", messages[0]);
  }

  [Fact]
  public void SaveThenOpenKeepsEveryMember()
  {
   var data = new W2DataFile { TaxYear = 2025 };
   data.Records.Add(new[] { "123456789", "Acme" });
   data.W3Fields[51] = "W3";
   data.W2CRecords.Add(new[] { "corrected" });
   data.W3CFields[0] = "W3C";
   var first = Path.GetTempFileName(); var second = Path.GetTempFileName();
   File.WriteAllText(first, new JavaScriptSerializer().Serialize(data));
   form.OpenData(first);
   Menu("&Mask SSN on employee copies");
   form.SaveData(second);
   data.MaskSsn = false;
   // Toggling the mask menu changes the loaded flag, and the saved file must equal the original
   // with MaskSsn false, so every other member must survive the round trip.
   Assert.Equal(new JavaScriptSerializer().Serialize(data), File.ReadAllText(second));
   Assert.EndsWith(Path.GetFileName(second), form.Text);
  }

  [Fact]
  public void RegisterRefusesAnEmptyNameAndAWrongCode()
  {
   var feedback = new List<string>();
   Answering(() => Menu("&Register Software..."), dialog =>
   {
    Field<TextBox>(dialog, "nameBox").Text = "";
    ((IButtonControl)dialog.AcceptButton).PerformClick();
    feedback.Add(Field<Label>(dialog, "feedback").Text);
    Field<TextBox>(dialog, "nameBox").Text = "Jane Doe";
    Field<TextBox>(dialog, "codeBox").Text = "ACA-1234-5678-9012";
    ((IButtonControl)dialog.AcceptButton).PerformClick();
    feedback.Add(Field<Label>(dialog, "feedback").Text);
    dialog.Close();
   });
   Assert.Equal(new[] { "Enter the customer name before activating.", "This registration code does not match the computer. Verify the code and try again." }, feedback);
   Assert.StartsWith("Unregistered trial", Status);
   // Reads the settings from disk again to show that refused activations stored nothing.
   Assert.False(SettingsStore.Load().Registration.IsRegistered);
  }

  [Fact]
  public void SsaSettingsTakeTheOnlyEmployer()
  {
   OpenEmployers("Acme Tools Inc");
   string company = null;
   Answering(() => Menu("SSA &Filing Settings..."), dialog =>
   {
    Press(dialog, "Use Employer Info for Company");
    company = Field<TextBox>(dialog, "companyName").Text;
    dialog.Close();
   });
   Assert.Equal("Acme Tools Inc", company);
  }

  [Fact]
  public void SsaSettingsAskWhichEmployerAndSaveAValidSet()
  {
   OpenEmployers("Acme Tools Inc", "Brightline LLC");
   var choices = new List<string>();
   Answering(() => Menu("SSA &Filing Settings..."), picker =>
   {
    var combo = picker.Controls.OfType<ComboBox>().Single();
    choices.AddRange(combo.Items.Cast<string>());
    combo.SelectedIndex = 1;
    picker.DialogResult = DialogResult.OK;
   }, dialog =>
   {
    Press(dialog, "Use Employer Info for Company");
    Field<TextBox>(dialog, "ein").Text = "";
    // The second press must refill the cleared EIN, since the saved submitter key is checked
    // below.
    Press(dialog, "Use Employer Info for Company");
    Field<TextBox>(dialog, "bso").Text = "ABCD1234";
    Field<TextBox>(dialog, "vendor").Text = "1234";
    Field<TextBox>(dialog, "contactName").Text = "Ann Lee";
    Field<TextBox>(dialog, "contactEmail").Text = "pay@brightline.test";
    Field<TextBox>(dialog, "contactPhone").Text = "503-555-1234";
    Press(dialog, "Copy Company to Submitter");
    Press(dialog, "Save Settings && Continue");
   });
   Assert.Equal(new[] { "12-0000000  Acme Tools Inc", "12-0000010  Brightline LLC" }, choices);
   var saved = SettingsStore.Load();
   Assert.Equal("Brightline LLC", saved.Ssa.CompanyName);
   Assert.Equal("Brightline LLC", saved.Ssa.SubmitterName);
   Assert.Equal("12-0000010", saved.Ssa.SubmitterEin);
   Assert.Equal("1 Main Street", saved.Ssa.CompanyDelivery);
   Assert.Equal("97201", saved.Ssa.CompanyZip);
   // The area code is expected to come from the first part of the dashed phone number.
   Assert.Equal("503", saved.Contact.PhoneArea);
  }
 }
}
