/*
 * Declares the plain data types that the grids, the local database and the list service exchange.
 * Property names are binding keys: grid columns and Excel headers come from Lead's and Log's
 * names. AppsSession rows are kept by the SQLite helper, with each public writable property as a
 * column and Id as the primary key. MyObsaLinSchedule travels as JSON to the list service. Mapster
 * copies it into AppsSession by matching names.
 */
using System;
using Sunny.UI;

namespace Obsalin
{
    public class Account
    {
        public int Id { get; set; }

        public string Code { get; set; }
    }

    /// <summary>One dealer's ad, as the results list keeps it.</summary>
    public class Lead
    {
        public string Url { get; set; }
        public string Name { get; set; }
        public string Search { get; set; }
        public string Category { get; set; }
        public string ExtId { get; set; }
        public string Country { get; set; }
        public string Address { get; set; }
        /// <summary>
        /// Starts as an empty string, so unlike the other texts it is not null on a new Lead.
        /// </summary>
        public string City { get; set; } = "";
        public string Postal { get; set; }
        public string Phone { get; set; }
        public string Phone2 { get; set; }
        public string Website { get; set; }
        public string Photo { get; set; }
        public string Latitude { get; set; }
        public string Longitude { get; set; }
        public int Progres { get; set; }
    }

    /// <summary>An ad link taken from a listing page, to be opened by the detail phase.</summary>
    public class LeadTarget
    {
        public string Name { get; set; }

        public string Url { get; set; }

        /// <summary>
        /// Read-only, so the SQLite helper, which takes only writable properties, would give it no
        /// column.
        /// </summary>
        public string LinkUrl => Url;
    }

    /// <summary>One log line.</summary>
    public class Log
    {
        public DateTime Time { get; set; }
        public string Tool { get; set; }
        public string Category { get; set; }
        public string Message { get; set; }
    }

    public class AzadbazarAfUserData
    {
    }

    public class ObsalinEventArgs : EventArgs
    {
        public string Url { get; set; }
    }

    public class ObsalinBrowserConfig
    {
        public string SessionFolder { get; set; }
        public string OpeningUrl { get; set; }
        public bool AutoInitBrowser { get; set; }
        public bool AutoInitDriver { get; set; }
        public bool AutoOpenDevTools { get; set; }
        public bool IsAllowImages { get; set; }
        public bool DeleteFolderBeforeStart { get; set; }
        public bool IsDebug { get; set; }
    }

    /// <summary>The two root nodes of "Save to list": the local sessions and the lists at the list service.</summary>
    public enum SaveMenu
    {
        /// <summary>
        /// The root node for the sessions kept in the local database.
        /// </summary>
        Normal,
        /// <summary>
        /// The root node for the lists kept at the list service.
        /// </summary>
        Obsalin
    }

    /// <summary>A stored session: one row of the local SQLite table, keyed by Id.</summary>
    public class AppsSession
    {
        /// <summary>
        /// Each name equals a property of the class, so its text passes ListByAsync's column check.
        /// </summary>
        public enum Fields
        {
            Code,
            CatId
        }

        /// <summary>
        /// The primary key; ObsalinHelper sets it to the account's id, so each account has one row
        /// that every save replaces.
        /// </summary>
        public long Id { get; set; }
        public string Code { get; set; }
        /// <summary>
        /// Set by hand after mapping, because the schedule calls this value CategoryId and a
        /// name-based copy skips it.
        /// </summary>
        public string CatId { get; set; }
        public string Category { get; set; }
        public long MyObsaLinId { get; set; }
        public long StsNoId { get; set; }
        public int StatusCode { get; set; }
        public DateTime UTC { get; set; }
        public DateTime SessLastUTC { get; set; }
        public string TlName { get; set; }
        public string FlNaCoId { get; set; }
        public string SchName { get; set; }

        /// <summary>The whole session as JSON.</summary>
        public string Data { get; set; }
    }

    /// <summary>A session's schedule as the list service keeps it, in the list named TlName.</summary>
    public class MyObsaLinSchedule
    {
        public enum Fields
        {
            Id
        }

        /// <summary>
        /// The key the list service stores the schedule under; every schedule this code builds sets
        /// it equal to MyObsaLinId.
        /// </summary>
        public long Id { get; set; }
        public string Code { get; set; }
        public int StatusCode { get; set; }
        public string Category { get; set; }
        public string CategoryId { get; set; }
        public DateTime SessLastUTC { get; set; }
        public long MyObsaLinId { get; set; }
        public string FlNaCoId { get; set; }
        public string SchName { get; set; }
        public long StsNoId { get; set; }
        public string TlName { get; set; }

        public MyObsaLinSchedule()
        {
        }

        /// <summary>
        /// Copies a session into schedule form: both Id and MyObsaLinId take session.MyObsaLinId,
        /// and both CategoryId and SchName repeat Category. For example, Name "Main" with AccountId
        /// 3 gives FlNaCoId "Main 3".
        /// </summary>
        public MyObsaLinSchedule(AppSession session)
        {
            Id = session.MyObsaLinId;
            MyObsaLinId = session.MyObsaLinId;
            Code = session.Code;
            StatusCode = session.StatusCode;
            Category = session.Category;
            CategoryId = session.Category;
            SessLastUTC = session.SessLastUTC;
            FlNaCoId = session.Name + " " + session.AccountId;
            SchName = session.Category;
            // Always the configured schedule list, so a schedule built from a session is stored in
            // the same list that FrmInputToList uses.
            TlName = BaseConfig<AppConfig>.Current.TlOwnSch;
        }
    }
}
