// Stand-in for the Windows host (not the real thing): the machine that the WMI, services and
// local-accounts stand-ins read is one JSON file named by PELNOMEX_MACHINE_FILE, shaped
// { "root\\cimv2": { "Win32_Processor": [ { "Name": "..." } ] }, "root\\SecurityCenter2": { ... } }.
using System;
using System.IO;
using System.Linq;
using System.Management;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PelnoMex.Stubs.WindowsHost {
    internal static class MachineFile {
        public const string Variable = "PELNOMEX_MACHINE_FILE";
        public const string DefaultScope = "root\\cimv2";

        /// <summary>
        /// The instances of one class. Namespace and class names compare without case, as in WMI;
        /// an absent one throws as WMI does. No file is a machine without namespaces.
        /// </summary>
        public static ManagementObject[] Instances(string scope, string className) {
            var path = Environment.GetEnvironmentVariable(Variable);
            var machine = new JObject();
            if (!string.IsNullOrEmpty(path)) {
                // Dates stay text, as WMI gives them (CIM datetime, or InstalledOn's "1/31/2024").
                using (var reader = new JsonTextReader(File.OpenText(path)) { DateParseHandling = DateParseHandling.None }) {
                    machine = JObject.Load(reader);
                }
            }
            var classes = machine.GetValue(scope, StringComparison.OrdinalIgnoreCase) as JObject;
            if (classes == null) {
                throw new ManagementException("Invalid namespace");
            }
            var instances = classes.GetValue(className, StringComparison.OrdinalIgnoreCase) as JArray;
            if (instances == null) {
                throw new ManagementException("Invalid class");
            }
            return instances.Children<JObject>().Select(instance => new ManagementObject(instance)).ToArray();
        }
    }
}
