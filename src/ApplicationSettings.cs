/*
 * Stores the program's settings as one JSON file in the user's local application data folder. The
 * contact, SSA and registration groups travel together in one object. Load deserializes the file,
 * then replaces null groups and blank key values with defaults so callers can use every group
 * without null checks. Save writes the whole object back in full. Registration status is not read
 * from the file: it is computed on each access through RegistrationService.
 */
using System;
using System.IO;
using System.Text;

namespace W2W3Windows;

public sealed class RegistrationSettings
{
    public string ProductPrefix { get; set; } = "ACA";
    public string LicenseKey { get; set; } = "";
    public string RegisteredTo { get; set; } = "";
    public string Organization { get; set; } = "";
    public string MachineId { get; set; } = "";
    public DateTime RegisteredOnUtc { get; set; } = DateTime.MinValue;

    /// <summary>
    /// Computed on every read by passing this instance to RegistrationService.IsActivated; because
    /// it has no setter, deserialization cannot assign it.
    /// </summary>
    public bool IsRegistered => RegistrationService.IsActivated(this);
}

public sealed class ApplicationSettings
{
    public ContactSettings Contact { get; set; } = new();
    public SsaSettings Ssa { get; set; } = new();
    public RegistrationSettings Registration { get; set; } = new();
}

public static class SettingsStore
{
    /// <summary>
    /// Each access rebuilds the path and creates the folder if it is absent, so Load and Save need
    /// no setup; CreateDirectory does nothing when the folder already exists.
    /// </summary>
    private static string SettingsPath
    {
        get
        {
            string folder = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "LANRERIA Incorporated",
                "W2 W3 Software");
            Directory.CreateDirectory(folder);
            return Path.Combine(folder, "settings.json");
        }
    }

    public static ApplicationSettings Load()
    {
        try
        {
            if (!File.Exists(SettingsPath))
            {
                return new ApplicationSettings();
            }

            System.Web.Script.Serialization.JavaScriptSerializer serializer = new();
            // A file containing the JSON literal null yields null, hence the fallback; groups
            // written as null in the file are repaired by the lines below.
            ApplicationSettings settings = serializer.Deserialize<ApplicationSettings>(File.ReadAllText(SettingsPath, System.Text.Encoding.UTF8))
                ?? new ApplicationSettings();
            settings.Contact ??= new ContactSettings();
            settings.Ssa ??= new SsaSettings();
            settings.Registration ??= new RegistrationSettings();
            // A blank value saved in the file would override the initializer, so it is reset to
            // the same default here.
            if (string.IsNullOrWhiteSpace(settings.Registration.ProductPrefix))
            {
                settings.Registration.ProductPrefix = "ACA";
            }
            if (string.IsNullOrWhiteSpace(settings.Ssa.PreparerCode))
            {
                settings.Ssa.PreparerCode = "O";
            }
            return settings;
        }
        catch
        {
            // Any failure, such as unreadable or malformed JSON, gives default settings for this
            // session; the file on disk is left as it was.
            return new ApplicationSettings();
        }
    }

    public static void Save(ApplicationSettings settings)
    {
        System.Web.Script.Serialization.JavaScriptSerializer serializer = new();
        // A null argument is saved as default settings, and UTF8Encoding(false) writes the text
        // without a byte-order mark.
        File.WriteAllText(SettingsPath, serializer.Serialize(settings ?? new ApplicationSettings()), new UTF8Encoding(false));
    }
}
