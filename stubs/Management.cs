// Stand-in for WMI (System.Management), which Mono does not implement: only the members that
// TaltaDex calls. The Windows machine it stands for is described by the files in the folder that
// the environment variable ZTS_WMI names: <WMI class>.dat, a header line of property names joined
// by '|', then one instance a line. A missing file means no instances, an empty field reads as null.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace System.Management
{
    public class ManagementScope
    {
        public string Path;
        public ManagementScope(string path) { Path = path; }
    }

    public class ObjectQuery
    {
        public string QueryString;
        public ObjectQuery(string query) { QueryString = query; }
    }

    public class SelectQuery : ObjectQuery
    {
        public SelectQuery(string query) : base(query) { }
    }

    public class ManagementObject
    {
        Dictionary<string, string> prop = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public object this[string name]
        {
            get { string v; return prop.TryGetValue(name, out v) && v.Length > 0 ? v : null; }
        }

        // GetOwner fills user and domain from the instance's User and Domain
        public object InvokeMethod(string method, object[] args)
        {
            if (String.Compare(method, "GetOwner", true) != 0) throw new ManagementException("Invalid method " + method);
            args[0] = this["User"];
            args[1] = this["Domain"];
            return args[0] == null ? 2u : 0u;
        }

        internal static List<ManagementObject> Read(string cls)
        {
            List<ManagementObject> objs = new List<ManagementObject>();
            string file = System.IO.Path.Combine(Environment.GetEnvironmentVariable("ZTS_WMI") ?? "", cls + ".dat");
            if (!File.Exists(file)) return objs;
            string[] lines = File.ReadAllLines(file);
            string[] head = lines.Length > 0 ? lines[0].Split('|') : new string[0];
            for (int i = 1; i < lines.Length; i++)
            {
                if (lines[i].Length == 0) continue;
                string[] f = lines[i].Split('|');
                ManagementObject obj = new ManagementObject();
                for (int j = 0; j < head.Length && j < f.Length; j++) obj.prop[head[j]] = f[j];
                objs.Add(obj);
            }
            return objs;
        }
    }

    public class ManagementObjectSearcher
    {
        static Regex WQL  = new Regex(@"^\s*SELECT\s+.+?\s+FROM\s+(\w+)(?:\s+WHERE\s+(.+?))?\s*$", RegexOptions.IgnoreCase);
        static Regex COND = new Regex(@"^\s*(\w+)\s*=\s*(?:'([^']*)'|(\S+))\s*$");
        ObjectQuery query;

        public ManagementObjectSearcher(ManagementScope scope, ObjectQuery query) { this.query = query; }

        // the instances of the query's class that meet all its WHERE conditions (Name = value, joined by AND)
        public IEnumerable<ManagementObject> Get()
        {
            Match m = WQL.Match(query.QueryString);
            if (!m.Success) throw new ManagementException("Invalid query");
            List<Match> conds = new List<Match>();
            if (m.Groups[2].Success)
            {
                foreach (string c in Regex.Split(m.Groups[2].Value, @"\s+AND\s+", RegexOptions.IgnoreCase))
                {
                    Match cm = COND.Match(c);
                    if (!cm.Success) throw new ManagementException("Invalid query");
                    conds.Add(cm);
                }
            }
            return ManagementObject.Read(m.Groups[1].Value).FindAll(o => conds.TrueForAll(c =>
                String.Compare((string)o[c.Groups[1].Value] ?? "", c.Groups[2].Success ? c.Groups[2].Value : c.Groups[3].Value, true) == 0));
        }
    }

    public class ManagementException : Exception
    {
        public ManagementException(string msg) : base(msg) { }
    }
}
