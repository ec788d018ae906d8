/*
 * Holds the working state of one session for a tool identified by Code. That state covers the
 * search inputs, paging and scroll counters, processing flags, collected targets, leads and logs,
 * insert/update/ignore tallies, and values restored from a stored session. The constructor fills
 * every list with an empty one and sets fixed defaults. InitalSession then overlays a stored JSON
 * snapshot for the account, so anything set before that call can be replaced by stored values.
 * SetData later swaps in new result and log lists and restamps the time. Callers share all of this
 * through plain public get/set properties.
 */
using System.Runtime.CompilerServices;
using System.Diagnostics;
using System.Collections.Concurrent;
using System.Resources;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Sunny.UI;

namespace Obsalin
{
    /// <summary>
    /// Plain state holder: it runs no work of its own, and every member besides the three methods
    /// is a field with a pass-through property.
    /// </summary>
    public class AppSession
    {
        /// <summary>
        /// DebuggerBrowsable(Never) hides each backing field from debugger variable windows, so
        /// only the matching public property appears there. Code in this class reaches the fields
        /// only through those properties.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string code;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string name;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string lastProcess;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string searchKeyword;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string category;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int targetLimit;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool isDebug;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool isLoadImage;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int page;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int scrollKe;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool isProcessing;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool isStopScroll;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private AppSettings settings;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private List<LeadTarget> targets;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private List<Lead> results;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private List<Log> logs;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private List<string> listIds;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private List<string> listIdsStr;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int jmlInsert;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int jmlUpdate;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int jmlIgnored;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private DateTime lastUpdate;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private long myObsaLinId;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int accountId;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string openingUrl;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string data;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int countData;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int statusCode;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int sessLastProceed;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private DateTime sessLastUTC;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int countNewMessages;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private List<MyObsaLinSchedule> sessions;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string lastVersion;

        /// <summary>
        /// The properties are public and settable so that JsonConvert.PopulateObject in
        /// InitalSession can write them by name. The private fields themselves are not members the
        /// default Json.NET contract fills.
        /// </summary>
        public string Code
        {
            get
            {
                return code;
            }

            set
            {
                code = value;
            }
        }

        public string Name
        {
            get
            {
                return name;
            }

            set
            {
                name = value;
            }
        }

        public string LastProcess
        {
            get
            {
                return lastProcess;
            }

            set
            {
                lastProcess = value;
            }
        }

        public string SearchKeyword
        {
            get
            {
                return searchKeyword;
            }

            set
            {
                searchKeyword = value;
            }
        }

        public string Category
        {
            get
            {
                return category;
            }

            set
            {
                category = value;
            }
        }

        public int TargetLimit
        {
            get
            {
                return targetLimit;
            }

            set
            {
                targetLimit = value;
            }
        }

        public bool IsDebug
        {
            get
            {
                return isDebug;
            }

            set
            {
                isDebug = value;
            }
        }

        public bool IsLoadImage
        {
            get
            {
                return isLoadImage;
            }

            set
            {
                isLoadImage = value;
            }
        }

        public int Page
        {
            get
            {
                return page;
            }

            set
            {
                page = value;
            }
        }

        public int ScrollKe
        {
            get
            {
                return scrollKe;
            }

            set
            {
                scrollKe = value;
            }
        }

        public bool IsProcessing
        {
            get
            {
                return isProcessing;
            }

            set
            {
                isProcessing = value;
            }
        }

        public bool IsStopScroll
        {
            get
            {
                return isStopScroll;
            }

            set
            {
                isStopScroll = value;
            }
        }

        public AppSettings Settings
        {
            get
            {
                return settings;
            }

            set
            {
                settings = value;
            }
        }

        /// <summary>
        /// A setter replaces the whole list reference and accepts null. So after SetData or a JSON
        /// restore, readers cannot count on the constructor's empty list still being there.
        /// </summary>
        public List<LeadTarget> Targets
        {
            get
            {
                return targets;
            }

            set
            {
                targets = value;
            }
        }

        public List<Lead> Results
        {
            get
            {
                return results;
            }

            set
            {
                results = value;
            }
        }

        public List<Log> Logs
        {
            get
            {
                return logs;
            }

            set
            {
                logs = value;
            }
        }

        public List<string> ListIds
        {
            get
            {
                return listIds;
            }

            set
            {
                listIds = value;
            }
        }

        public List<string> ListIdsStr
        {
            get
            {
                return listIdsStr;
            }

            set
            {
                listIdsStr = value;
            }
        }

        public int JmlInsert
        {
            get
            {
                return jmlInsert;
            }

            set
            {
                jmlInsert = value;
            }
        }

        public int JmlUpdate
        {
            get
            {
                return jmlUpdate;
            }

            set
            {
                jmlUpdate = value;
            }
        }

        public int JmlIgnored
        {
            get
            {
                return jmlIgnored;
            }

            set
            {
                jmlIgnored = value;
            }
        }

        public DateTime LastUpdate
        {
            get
            {
                return lastUpdate;
            }

            set
            {
                lastUpdate = value;
            }
        }

        public long MyObsaLinId
        {
            get
            {
                return myObsaLinId;
            }

            set
            {
                myObsaLinId = value;
            }
        }

        public int AccountId
        {
            get
            {
                return accountId;
            }

            set
            {
                accountId = value;
            }
        }

        public string OpeningUrl
        {
            get
            {
                return openingUrl;
            }

            set
            {
                openingUrl = value;
            }
        }

        /// <summary>
        /// Holds the lead results as a JSON string. InitalSession deserializes it into Results, so
        /// when both are stored, the list decoded from Data is what remains.
        /// </summary>
        public string Data
        {
            get
            {
                return data;
            }

            set
            {
                data = value;
            }
        }

        public int CountData
        {
            get
            {
                return countData;
            }

            set
            {
                countData = value;
            }
        }

        public int StatusCode
        {
            get
            {
                return statusCode;
            }

            set
            {
                statusCode = value;
            }
        }

        public int SessLastProceed
        {
            get
            {
                return sessLastProceed;
            }

            set
            {
                sessLastProceed = value;
            }
        }

        public DateTime SessLastUTC
        {
            get
            {
                return sessLastUTC;
            }

            set
            {
                sessLastUTC = value;
            }
        }

        public int CountNewMessages
        {
            get
            {
                return countNewMessages;
            }

            set
            {
                countNewMessages = value;
            }
        }

        public List<MyObsaLinSchedule> Sessions
        {
            get
            {
                return sessions;
            }

            set
            {
                sessions = value;
            }
        }

        public string LastVersion
        {
            get
            {
                return lastVersion;
            }

            set
            {
                lastVersion = value;
            }
        }

        /// <summary>
        /// cfg is kept by reference. Members not assigned below keep their type defaults:
        /// MyObsaLinId, AccountId, CountData, StatusCode, SessLastProceed and CountNewMessages are
        /// 0, and SessLastUTC is DateTime.MinValue.
        /// </summary>
        public AppSession(string code, string name, AppSettings cfg)
        {
            Code = code;
            Name = name;
            LastProcess = "";
            SearchKeyword = "";
            Category = "";
            TargetLimit = 10;
            IsDebug = false;
            IsLoadImage = false;
            Page = 1;
            ScrollKe = 1;
            IsProcessing = false;
            IsStopScroll = false;
            Settings = cfg;
            // Every list starts empty rather than null, so callers can read or add to them right
            // away until something assigns a different list.
            Targets = new List<LeadTarget>();
            Results = new List<Lead>();
            Logs = new List<Log>();
            ListIds = new List<string>();
            ListIdsStr = new List<string>();
            JmlInsert = 0;
            JmlUpdate = 0;
            JmlIgnored = 0;
            // Taken in UTC, matching SetData, so the two timestamps stay comparable.
            LastUpdate = DateTime.UtcNow;
            // The stored-session values start empty too; InitalSession fills them from the database.
            OpeningUrl = "";
            Data = "";
            LastVersion = "";
            Sessions = new List<MyObsaLinSchedule>();
        }

        /// <summary>
        /// Stores the caller's list objects themselves, not copies, so later changes the caller
        /// makes to them show up here. No null check is made, and LastUpdate is restamped in UTC on
        /// every call.
        /// </summary>
        public void SetData(List<Lead> results, List<Log> logs)
        {
            Results = results;
            Logs = logs;
            LastUpdate = DateTime.UtcNow;
        }

        /// <summary>
        /// Restores this tool's stored session for the account into this object: settings, category,
        /// limit, options, targets, logs, state, and the results from Data. True once the session is
        /// ready, whether one was stored or this one stays new.
        /// </summary>
        public async Task<bool> InitalSession(int accountId, string cookiesKey)
        {
            // Set before the query so the account id is kept when no stored row exists. A stored
            // snapshot that carries its own AccountId overwrites it in PopulateObject below.
            AccountId = accountId;
            // Asks the server store for AppsSession rows, passing the column name Id, the account
            // id as text, and the configured SQLiteQur value.
            var rows = await Server.ObsalinServer.ListAll<AppsSession>(nameof(AppsSession.Id), accountId.ToString(), BaseConfig<AppConfig>.Current.SQLiteQur);
            // Takes the first row whose Code equals this session's Code and whose Data is
            // non-empty, so a blank record cannot clear the defaults. For example, with rows (Code
            // A, Data "") then (Code A, Data "{...}"), the second one is used. With no match, the
            // object keeps its constructor values.
            var stored = rows.FirstOrDefault(r => r.Code == Code && !string.IsNullOrEmpty(r.Data));
            if (stored != null)
            {
                // Only properties present in the stored JSON change. Replace makes Json.NET build
                // new lists and objects instead of filling the existing ones. A stored Targets
                // array of 3 items therefore yields a list of exactly 3, and a stored Settings
                // becomes a new instance rather than being written into the cfg given to the
                // constructor.
                JsonConvert.PopulateObject(stored.Data, this, new JsonSerializerSettings { ObjectCreationHandling = ObjectCreationHandling.Replace });
                // Data here is the value just restored from the snapshot. When it is non-empty,
                // its leads replace any Results the snapshot set. If it is not valid JSON for a
                // lead list, DeserializeObject throws and the task faults with the earlier
                // properties already overwritten. A Data of JSON null leaves Results null.
                if (!string.IsNullOrEmpty(Data)) Results = JsonConvert.DeserializeObject<List<Lead>>(Data);
            }
            return true;
        }
    }
}
