using System;
using Newtonsoft.Json;
using PelnoMex.Methods.Windows;

namespace PelnoMex.Example {
    /// <summary>
    /// Inventories this endpoint and prints it as JSON. Usage: PelnoMex.Example.exe portalUrl
    /// </summary>
    public static class Program {
        public static void Main(string[] args) {
            var machineInfo = new GetMachineInfo(args[0]);
            Console.WriteLine(JsonConvert.SerializeObject(machineInfo, Formatting.Indented));
        }
    }
}
