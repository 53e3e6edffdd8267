/*
 * Plain mutable data classes holding contact details and SSA wage-filing settings, where every
 * string starts empty rather than null and PreparerCode starts at "O", a default
 * SettingsStore.Load also restores when the loaded value is blank.
 */
namespace W2W3Windows;

public sealed class ContactSettings
{
    public string Name { get; set; } = "";
    public string Email { get; set; } = "";
    /// <summary>
    /// Phone and fax are each split into area code and number, with an extension for phone only,
    /// all as separate strings; nothing here checks their format or length.
    /// </summary>
    public string PhoneArea { get; set; } = "";
    public string Phone { get; set; } = "";
    public string PhoneExtension { get; set; } = "";
    public string FaxArea { get; set; } = "";
    public string Fax { get; set; } = "";
}

public sealed class SsaSettings
{
    /// <summary>
    /// Defaults to false, so a new settings object describes an original filing unless this is set.
    /// </summary>
    public bool Resubmission { get; set; }
    public string BsoUserId { get; set; } = "";
    public string SubmitterEin { get; set; } = "";
    public string VendorCode { get; set; } = "";
    public string PreparerCode { get; set; } = "O";
    public string WageFileIdentifier { get; set; } = "";
    public string CompanyName { get; set; } = "";
    public string CompanyLocation { get; set; } = "";
    public string CompanyDelivery { get; set; } = "";
    public string CompanyCity { get; set; } = "";
    public string CompanyState { get; set; } = "";
    public string CompanyZip { get; set; } = "";
    /// <summary>
    /// Company and submitter addresses hold the same set of fields but are stored separately, so
    /// changing one never updates the other.
    /// </summary>
    public string CompanyZipExt { get; set; } = "";
    public string SubmitterName { get; set; } = "";
    public string SubmitterLocation { get; set; } = "";
    public string SubmitterDelivery { get; set; } = "";
    public string SubmitterCity { get; set; } = "";
    public string SubmitterState { get; set; } = "";
    public string SubmitterZip { get; set; } = "";
    public string SubmitterZipExt { get; set; } = "";
}
