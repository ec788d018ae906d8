/*
 * Holds the program's settings and its UI texts as string properties with defaults, with one
 * shared instance read through BaseConfig<AppConfig>.Current. Property names matter: AxGrid looks
 * up column names among these properties, so a text whose name equals a data property becomes that
 * column's header. The other two classes are small helpers: SERT returns its input, and a Split
 * overload takes one string separator.
 */
using System;
using Sunny.UI;

/// <summary>
/// The program's texts and settings, one instance through BaseConfig&lt;AppConfig&gt;.Current.
/// </summary>
public class AppConfig : BaseConfig<AppConfig>
{
    // Settings
    public string SQLiteQur { get; set; } = AppDomain.CurrentDomain.BaseDirectory + "Obsalin.db";
    /// <summary>
    /// Kept only as a default here; nothing in this code reads it.
    /// </summary>
    public string ObsaLinApiPath { get; set; } = "/obsalin-api/";
    /// <summary>
    /// Written as Code into every schedule that FrmInputToList adds.
    /// </summary>
    public string ToolCode { get; set; } = "xcpgc";
    /// <summary>
    /// The list at the list service that holds the schedules: it is read, added to and used for new
    /// Ids by name, and it fills each schedule's TlName.
    /// </summary>
    public string TlOwnSch { get; set; } = "CarpagesCaSchedules";
    public string ObsaLinListEdHdgCarpagesCa { get; set; } = "CarpagesCaData";
    public string CpCaAccountCookies { get; set; } = "CpCaAccountCookies";

    // Texts
    public string StopByUser { get; set; } = "Stopped by user";
    /// <summary>
    /// Also the header of any grid column named Category, through AxGrid.Translate.
    /// </summary>
    public string Category { get; set; } = "Category";
    public string LimitResults { get; set; } = "Limit results";
    public string Data { get; set; } = "Data";
    public string SaveToList { get; set; } = "Save to list";
    public string Options { get; set; } = "Options";
    public string IsDebug { get; set; } = "Debug";
    public string IsLoadImages { get; set; } = "Load images";
    public string Start { get; set; } = "Start";
    public string Continue { get; set; } = "Continue";
    public string ExportToExcel { get; set; } = "Export to Excel";
    public string OtherOptions { get; set; } = "Other options";
    public string Actions { get; set; } = "Actions";
    public string ClearCache { get; set; } = "Clear cache";
    public string Test { get; set; } = "Test";
    public string Search { get; set; } = "Search";
    public string Process { get; set; } = "Process";
    public string Results { get; set; } = "Results";
    public string Logs { get; set; } = "Logs";
    public string Stop { get; set; } = "Stop";
    public string ReadyToStart { get; set; } = "Ready to start";
    /// <summary>
    /// Shown as a question, so its wording should still read as a yes or no choice.
    /// </summary>
    public string SessionNotCompleted { get; set; } = "The last session of the tool was not completed. Continue it?";
    public string GetList { get; set; } = "Get list";
    public string GetDetail { get; set; } = "Get detail";
    public string DuplicateData { get; set; } = "duplicate data, skipped";
    public string Completed { get; set; } = "The tool has completed its work.";
    /// <summary>
    /// Passed to string.Format with the step as {0} and the error as {1}; a translation must keep
    /// both placeholders.
    /// </summary>
    public string ErrorScraping { get; set; } = "Error while collecting at step {0}: {1}";
    public string SelectListBeforeStart { get; set; } = "Select a list to save to before you start.";
    public string Starting { get; set; } = "Starting";
    public string Successfully { get; set; } = "Done successfully";
    public string Filters { get; set; } = "Filters";
    public string Login { get; set; } = "Login";
    public string Username { get; set; } = "Username";
    public string Password { get; set; } = "Password";
    /// <summary>
    /// Paired with PhoneInitial below; both are texts only and do no filtering themselves.
    /// </summary>
    public string IsSaveOnlyHasPhone { get; set; } = "Save only results with a phone";
    public string Interval { get; set; } = "Interval";
    public string NextPage { get; set; } = "Next page";
    public string Seconds { get; set; } = "seconds";
    public string FilterBlockedUrls { get; set; } = "Blocked URLs (wildcards *)";
    public string ResetDefault { get; set; } = "Reset to default";
    public string PhoneInitial { get; set; } = "phone initials kept";
}

public static class Module1
{
    /// <summary>Returns its first argument as it is: the program's hidden strings stay hidden.</summary>
    public static string SERT(string value, int key)
    {
        // The key argument is ignored; any string goes back unchanged, null included.
        return value;
    }
}

public static class Extensions
{
    /// <summary>
    /// Wraps the single separator in an array for the string[] overload, so "a, b" split on ", "
    /// gives "a" and "b".
    /// </summary>
    public static string[] Split(this string value, string separator, StringSplitOptions options)
    {
        return value.Split(new[] { separator }, options);
    }
}
