// Stand-in for WMI's System.Management (not the real thing): instances come from the machine
// file (MachineFile.cs). Queries are "SELECT * FROM <class>" with at most one
// WHERE <property>="<value>" condition, whose value compares as text without case.
using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using PelnoMex.Stubs.WindowsHost;

namespace System.Management {
    public class ManagementException : SystemException {
        public ManagementException(string message) : base(message) {
        }
    }

    public class ManagementBaseObject {
        private readonly JObject properties;

        internal ManagementBaseObject(JObject properties) {
            this.properties = properties;
        }

        /// <summary>
        /// Numbers read as numbers, booleans as bool, text as string, an array of numbers as
        /// ushort[]; an absent property reads null.
        /// </summary>
        public object this[string propertyName] {
            // An absent property reads null here, where System.Management throws
            // ManagementException. Any array reads as ushort[], not as the property's own array
            // type.
            get {
                var token = properties.GetValue(propertyName, StringComparison.OrdinalIgnoreCase);
                switch (token?.Type) {
                    case null:
                    case JTokenType.Null:
                        return null;
                    case JTokenType.Array:
                        return token.ToObject<ushort[]>();
                    default:
                        return ((JValue)token).Value;
                }
            }
        }
    }

    public class ManagementObject : ManagementBaseObject {
        internal ManagementObject(JObject properties) : base(properties) {
        }
    }

    public class ManagementObjectCollection : IEnumerable {
        private readonly ManagementObject[] instances;

        internal ManagementObjectCollection(ManagementObject[] instances) {
            this.instances = instances;
        }

        public int Count => instances.Length;

        public IEnumerator GetEnumerator() {
            return instances.GetEnumerator();
        }
    }

    public class ManagementClass : IDisposable {
        private readonly string className;

        public ManagementClass(string className) {
            this.className = className;
        }

        public ManagementObjectCollection GetInstances() {
            return new ManagementObjectCollection(MachineFile.Instances(MachineFile.DefaultScope, className));
        }

        /// <summary>
        /// Releases nothing here, unlike the real class, which frees its WMI handles.
        /// </summary>
        public void Dispose() {
        }
    }

    public class SelectQuery {
        public SelectQuery(string className, string condition) {
            QueryString = "SELECT * FROM " + className + (string.IsNullOrEmpty(condition) ? "" : " WHERE " + condition);
        }

        internal string QueryString { get; }
    }

    public class ManagementObjectSearcher : IDisposable {
        private static readonly Regex Query = new Regex("^\\s*SELECT\\s+\\*\\s+FROM\\s+(\\w+)(?:\\s+WHERE\\s+(\\w+)\\s*=\\s*\"(.*)\")?\\s*$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        private readonly string scope;
        private readonly string queryString;

        public ManagementObjectSearcher(string scope, string queryString) {
            this.scope = scope;
            this.queryString = queryString;
        }

        public ManagementObjectSearcher(SelectQuery query) : this(MachineFile.DefaultScope, query.QueryString) {
        }

        public ManagementObjectCollection Get() {
            var match = Query.Match(queryString);
            if (!match.Success) {
                throw new ManagementException("Invalid query");
            }
            var instances = MachineFile.Instances(scope, match.Groups[1].Value);
            if (match.Groups[2].Success) {
                instances = instances.Where(instance => string.Equals(Convert.ToString(instance[match.Groups[2].Value], CultureInfo.InvariantCulture), match.Groups[3].Value, StringComparison.OrdinalIgnoreCase)).ToArray();
            }
            return new ManagementObjectCollection(instances);
        }

        public void Dispose() {
        }
    }

    public class ManagementPath {
        private readonly string path;

        public ManagementPath(string path) {
            this.path = path;
        }

        /// <summary>
        /// The path without its server and namespace: the part after "namespace:".
        /// </summary>
        public string RelativePath => path.Substring(path.IndexOf(':') + 1);
    }

    public static class ManagementDateTimeConverter {
        /// <summary>
        /// Converts CIM datetime text, yyyymmddHHMMSS.mmmmmm followed by the UTC offset in
        /// minutes (such as +060), to local time.
        /// </summary>
        public static DateTime ToDateTime(string dmtfDate) {
            var time = DateTime.ParseExact(dmtfDate.Substring(0, 21), "yyyyMMddHHmmss.ffffff", CultureInfo.InvariantCulture);
            var offset = int.Parse(dmtfDate.Substring(21), NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture);
            return new DateTimeOffset(time, TimeSpan.FromMinutes(offset)).LocalDateTime;
        }
    }
}
