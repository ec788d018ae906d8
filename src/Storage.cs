/*
 * Stores objects as rows of SQLite tables and moves schedules to and from the list service. The
 * SQLite class maps each public writable property to a column. It creates a table on first use and
 * puts every database call into one chain, so calls run one at a time in the order they were made.
 * ObsalinHelper writes a session locally, one row per account, and sends schedules to the list
 * service. ObsalinServer reads rows back, and it reads schedules from the list service and turns
 * them into session rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Mapster;
using Microsoft.Data.Sqlite;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Obsalin.ListService;
using Sunny.UI;

namespace Obsalin
{
    /// <summary>
    /// Rows of a class kept in a SQLite table named after it, one column a public property, keyed by Id.
    /// The table is made when missing; values always go in as parameters.
    /// </summary>
    public static class SQLite
    {
        /// <summary>
        /// Guards the swap of pending, so two callers can't chain onto the same task and run at the
        /// same time.
        /// </summary>
        private static readonly object Queue = new object();
        private static Task pending = Task.CompletedTask;

        static SQLite()
        {
            // Sets up the native SQLite provider once, before this class opens any connection.
            SQLitePCL.Batteries_V2.Init();
        }

        public static Task InsertOrReplaceAsync<T>(T item)
        {
            var columns = Columns(typeof(T));
            // Unlike the other calls, writes always go to the database in AppConfig's SQLiteQur,
            // never to a path the caller passes.
            return Run<T, int>(BaseConfig<AppConfig>.Current.SQLiteQur, command =>
            {
                // Keyed by the Id primary key, so a row with an existing Id replaces the old row
                // whole.
                command.CommandText = string.Format("INSERT OR REPLACE INTO \"{0}\" ({1}) VALUES ({2})", typeof(T).Name,
                    string.Join(", ", columns.Select(c => c.Name)), string.Join(", ", columns.Select(c => "@" + c.Name)));
                // Null properties are stored as SQL NULL; AddWithValue rejects a plain null.
                foreach (var column in columns) command.Parameters.AddWithValue("@" + column.Name, column.GetValue(item) ?? DBNull.Value);
                return command.ExecuteNonQuery();
            });
        }

        public static Task DeleteAllAsync<T>(string qur)
        {
            return Run<T, int>(qur, command =>
            {
                command.CommandText = string.Format("DELETE FROM \"{0}\"", typeof(T).Name);
                return command.ExecuteNonQuery();
            });
        }

        public static Task DeleteByIdAsync<T>(long id, string qur)
        {
            return Run<T, int>(qur, command =>
            {
                command.CommandText = string.Format("DELETE FROM \"{0}\" WHERE Id = @id", typeof(T).Name);
                command.Parameters.AddWithValue("@id", id);
                return command.ExecuteNonQuery();
            });
        }

        /// <summary>The rows whose column named field holds value.</summary>
        public static Task<List<T>> ListByAsync<T>(string field, string value, string qur) where T : new()
        {
            var columns = Columns(typeof(T));
            // Only a real property name can reach the query text, because the name is placed into
            // the SQL, not passed as a parameter; an unknown name throws before any work is
            // queued.
            if (columns.All(c => c.Name != field)) throw new ArgumentException("No such column: " + field, nameof(field));
            return Run<T, List<T>>(qur, command =>
            {
                command.CommandText = string.Format("SELECT {0} FROM \"{1}\" WHERE \"{2}\" = @value", string.Join(", ", columns.Select(c => c.Name)), typeof(T).Name, field);
                command.Parameters.AddWithValue("@value", value);
                var rows = new List<T>();
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var row = new T();
                        for (var i = 0; i < columns.Length; i++)
                        {
                            // A NULL column leaves the property at its default, e.g. null for
                            // strings and 0 for numbers.
                            if (reader.IsDBNull(i)) continue;
                            var type = columns[i].PropertyType;
                            // SQLite hands back integers as Int64 and dates as text, so a DateTime
                            // is read through GetDateTime and every other type is converted, e.g.
                            // Int64 7 becomes the int StatusCode 7.
                            columns[i].SetValue(row, type == typeof(DateTime) ? reader.GetDateTime(i) : Convert.ChangeType(reader.GetValue(i), type));
                        }
                        rows.Add(row);
                    }
                }
                return rows;
            });
        }

        private static PropertyInfo[] Columns(Type type)
        {
            // Only writable properties become columns, so read-only ones such as computed values
            // are neither stored nor read.
            return type.GetProperties().Where(p => p.CanWrite).ToArray();
        }

        /// <summary>Runs the work off the caller's thread, after every earlier call: writes land in the order they were asked for.</summary>
        private static Task<TResult> Run<T, TResult>(string qur, Func<SqliteCommand, TResult> work)
        {
            lock (Queue)
            {
                // ContinueWith with no options runs after the earlier task whether it succeeded or
                // failed, so one failing call doesn't block later ones; its error surfaces only in
                // its own returned task.
                var next = pending.ContinueWith(_ =>
                {
                    using (var connection = new SqliteConnection("Data Source=" + qur))
                    {
                        connection.Open();
                        using (var create = connection.CreateCommand())
                        {
                            // Columns get no declared type except Id, which becomes the INTEGER
                            // PRIMARY KEY; the statement does nothing when the table exists.
                            create.CommandText = string.Format("CREATE TABLE IF NOT EXISTS \"{0}\" ({1})", typeof(T).Name,
                                string.Join(", ", Columns(typeof(T)).Select(c => c.Name == "Id" ? "Id INTEGER PRIMARY KEY" : c.Name)));
                            create.ExecuteNonQuery();
                        }
                        using (var command = connection.CreateCommand())
                        {
                            return work(command);
                        }
                    }
                }, TaskScheduler.Default);
                // The next call chains onto this one, so calls run strictly in the order Run was
                // entered.
                pending = next;
                return next;
            }
        }
    }

    public static class ObsalinHelper
    {
        /// <summary>Keeps the session in the local database, in the row of its account.</summary>
        public static Task AddOrUpdateToAppsSession(AppSession session)
        {
            // Mapster copies the schedule's same-named values into a new row, and the lines below
            // then fill or overwrite the fields that differ.
            var row = new MyObsaLinSchedule(session).Adapt<AppsSession>();
            // Keyed by account, so each account's latest session replaces its previous one.
            row.Id = session.AccountId;
            row.CatId = session.Category;
            row.UTC = DateTime.UtcNow;
            // The whole session is kept as JSON beside the columns, so the columns hold only what
            // is needed to pick a row.
            row.Data = JsonConvert.SerializeObject(session);
            return AddOrUpdateToAppsSession(row);
        }

        public static Task AddOrUpdateToAppsSession(AppsSession row)
        {
            return SQLite.InsertOrReplaceAsync(row);
        }

        public static Task AddOrUpdateToMyObsaLinSchedule(MyObsaLinSchedule schedule)
        {
            // Stored under the schedule's own TlName and Id, so saving again with the same Id goes
            // to the same entry.
            return ListServer.SaveAsync(schedule.TlName, schedule.Id, JsonConvert.SerializeObject(schedule));
        }
    }
}

namespace Obsalin.Server
{
    /// <summary>The local database's reads, and the calls to the list service.</summary>
    public static class ObsalinServer
    {
        public static Task<List<T>> ListAll<T>(string field, string value, string sqliteQur) where T : new()
        {
            return SQLite.ListByAsync<T>(field, value, sqliteQur);
        }

        /// <summary>The tool's schedules at the list service whose field holds value, as sessions; only the session's own unless premium.</summary>
        public static async Task<List<AppsSession>> ListAll(string field, string value, long myObsaLinId, string category, bool isPremium)
        {
            // Each stored schedule is parsed as JSON. A schedule whose field is missing reads as
            // null and doesn't match. Unless isPremium, only schedules whose MyObsaLinId equals
            // the given one stay; for example, myObsaLinId 7 keeps only schedules with MyObsaLinId
            // 7.
            var schedules = (await ListServer.AllAsync(BaseConfig<AppConfig>.Current.TlOwnSch)).Select(JObject.Parse)
                .Where(s => (string)s[field] == value && (isPremium || (long)s["MyObsaLinId"] == myObsaLinId))
                .Select(s => s.ToObject<MyObsaLinSchedule>());
            return schedules.Select(s =>
            {
                var row = s.Adapt<AppsSession>();
                // Mapping copies only same-named properties, so CatId is taken from CategoryId by
                // hand.
                row.CatId = s.CategoryId;
                return row;
            }).ToList();
        }

        public static Task<bool> DeleteBy(string field, long id, string tlName)
        {
            return ListServer.DeleteAsync(tlName, id);
        }

        public static async Task<T> Get<T>(long id, string tlName)
        {
            // The service returns the stored JSON text, and this deserializes it into T.
            return JsonConvert.DeserializeObject<T>(await ListServer.GetAsync(tlName, id));
        }
    }
}
