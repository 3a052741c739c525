/*
 * Fetches sales report rows from a back-office server and maps them onto objects of a caller's
 * type. Load picks the type's marked properties and logs in for a session key. It then runs Fill
 * twice, once for the current-period fields and once for the [LastPeriod] fields over the earlier
 * period, and always logs out. Both Fill calls write into one dictionary keyed by group values, so
 * rows of one group from the two answers land on one object.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;

namespace Resto.Front.Api.MiveVia
{
    /// <summary>
    /// Client of the back-office server's OLAP report API. The fields asked for and the grouping come from the
    /// [OlapField], [GroupField] and [LastPeriod] attributes of the loaded type.
    /// </summary>
    public class NewOlap
    {
        /// <summary>
        /// server is joined directly to paths that begin with '/', so a base ending in '/' gives a
        /// double slash.
        /// </summary>
        private readonly string server;
        private readonly string login;
        /// <summary>
        /// passwordHash goes into the auth URL without escaping, which is harmless for the hex text
        /// that HashCode returns.
        /// </summary>
        private readonly string passwordHash;

        public NewOlap(string server, string login, string passwordHash)
        {
            this.server = server;
            this.login = login;
            this.passwordHash = passwordHash;
        }

        /// <summary>
        /// The SHA-1 of the password's UTF-8 bytes in hex, as the server's login takes it.
        /// </summary>
        public static string HashCode(string password)
        {
            using var sha1 = SHA1.Create();
            // Each byte becomes two lowercase hex digits, so the result is always 40 characters
            // long. A null password throws in GetBytes.
            return string.Concat(sha1.ComputeHash(Encoding.UTF8.GetBytes(password)).Select(b => b.ToString("x2")));
        }

        /// <summary>
        /// Loads the properties without [LastPeriod] over [from, to) and those with it over [lastFrom, lastTo), for
        /// one department, and merges the rows of both answers by their group values. A refused login or a failed
        /// call throws.
        /// </summary>
        public List<T> Load<T>(string department, DateTime from, DateTime to, DateTime lastFrom, DateTime lastTo) where T : new()
        {
            // Only [OlapField] properties take part; groups and last are subsets of this list.
            var properties = typeof(T).GetProperties().Where(p => p.IsDefined(typeof(OlapFieldAttribute))).OrderBy(p => p.MetadataToken).ToList();
            var groups = properties.Where(p => p.IsDefined(typeof(GroupFieldAttribute))).ToList();
            var last = properties.Where(p => p.IsDefined(typeof(LastPeriodAttribute))).ToList();
            // Rows are keyed by SelectorData. The tests show that its equality compares the group
            // values as text, so 5 and "5" select the same row.
            var rows = new Dictionary<SelectorData, T>();

            using var client = new WebClient { Encoding = Encoding.UTF8 };
            // The body of the auth answer is the session key used by every later call. A refused
            // login throws WebException here, before the try, so no logout is attempted.
            var key = client.DownloadString($"{server}/api/auth?login={Uri.EscapeDataString(login)}&pass={passwordHash}");
            try
            {
                // The groups are excluded here because Fill already sets them from every row.
                Fill(client, key, rows, groups, properties.Except(groups).Except(last).ToList(), department, from, to);
                // This call reuses the rows dictionary, so a group found in both periods fills one
                // object. A group seen only in the earlier period still gets its own object, and
                // its current-period fields keep their defaults.
                Fill(client, key, rows, groups, last, department, lastFrom, lastTo);
            }
            finally
            {
                // Logout runs even when a report call throws. If the logout itself fails, its
                // exception replaces the original one.
                client.DownloadString($"{server}/api/logout?key={key}");
            }
            return rows.Values.ToList();
        }

        private void Fill<T>(WebClient client, string key, Dictionary<SelectorData, T> rows, List<PropertyInfo> groups,
            List<PropertyInfo> fields, string department, DateTime from, DateTime to) where T : new()
        {
            // The date filter includes from and excludes to, by day only, because the format drops
            // the time. For example, from = today and to = tomorrow covers just today.
            var request = new JObject
            {
                ["reportType"] = "SALES",
                ["groupByRowFields"] = new JArray(groups.Select(Field)),
                ["aggregateFields"] = new JArray(fields.Select(Field).Distinct()),
                ["filters"] = new JObject
                {
                    ["OpenDate.Typed"] = new JObject
                    {
                        ["filterType"] = "DateRange",
                        ["periodType"] = "CUSTOM",
                        ["from"] = from.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture),
                        ["to"] = to.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture),
                        ["includeLow"] = true,
                        ["includeHigh"] = false
                    },
                    ["Department.Code"] = new JObject { ["filterType"] = "IncludeValues", ["values"] = new JArray(department) }
                }
            };
            client.Headers[HttpRequestHeader.ContentType] = "application/json";
            // A failed call throws WebException. A successful answer must hold a "data" array of
            // row objects.
            var answer = JObject.Parse(client.UploadString($"{server}/api/v2/reports/olap?key={key}", request.ToString()));

            foreach (JObject row in answer["data"])
            {
                // The selector lists the row's group values, as JTokens, in the order of groups.
                var selector = new SelectorData { data = groups.Select(g => (object)row[Field(g)]).ToList() };
                // The first row of a group creates a new T, which is why T needs a parameterless
                // constructor.
                if (!rows.TryGetValue(selector, out var item))
                    rows[selector] = item = new T();
                foreach (var property in groups.Concat(fields))
                {
                    // A missing field or a JSON null leaves the property untouched, so a value set
                    // by the other period's call survives. ChangeType converts with the invariant
                    // culture: an integer 2 into a string property gives "2". A nullable property
                    // type makes it throw InvalidCastException.
                    if (row[Field(property)] is JValue { Value: not null } value)
                        property.SetValue(item, Convert.ChangeType(value.Value, property.PropertyType, CultureInfo.InvariantCulture));
                }
            }
        }

        /// <summary>
        /// A property without [OlapField] makes this throw NullReferenceException; Load passes only
        /// filtered properties.
        /// </summary>
        private static string Field(PropertyInfo property) => property.GetCustomAttribute<OlapFieldAttribute>().FieldName;
    }
}
