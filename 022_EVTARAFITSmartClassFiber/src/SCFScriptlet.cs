using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using EVTARA.FIT.Devices;
using EVTARA.FIT.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace EVTARA.FIT.SmartClassFiber
{
    /// <summary>
    /// A list of device commands kept in a JSON file, sent to a microscope when it is set up (the
    /// scriptlets of a family and model) or on request. The file holds "Schema" (1), "CmdFormat" (0:
    /// commands as text, 1: each command as the hex of its ASCII bytes), optional "DeviceFamily" and
    /// "Models" that an init scriptlet applies to, "RunAtInit", and "Commands".
    /// </summary>
    public class SCFScriptlet
    {
        public SCFScriptlet()
        {
            Commands = new List<string>();
            Models = new List<string>();
        }

        /// <summary>Reads a scriptlet file; a file that cannot be read gives Schema 0 (invalid).</summary>
        public SCFScriptlet(string filePath)
            : this()
        {
            FilePath = filePath;
            try
            {
                var json = JObject.Parse(File.ReadAllText(filePath));
                Schema = (int?)json["Schema"] ?? 0;
                CmdFormat = (int?)json["CmdFormat"] ?? 0;
                DeviceFamily = (string)json["DeviceFamily"];
                RunAtInit = (bool?)json["RunAtInit"] ?? false;
                if (json["Models"] != null)
                    Models.AddRange(json["Models"].Values<string>());
                if (json["Commands"] != null)
                    Commands.AddRange(json["Commands"].Values<string>().Select(c => CmdFormat == 1 ? FromHex(c) : c));
            }
            catch (Exception ex)
            {
                Logger.Warn("Cannot read scriptlet " + filePath, ex);
                Schema = 0;
            }
        }

        private static readonly ILogger Logger = LoggingService.GetLogger(typeof(SCFScriptlet));

        public string FilePath { get; private set; }

        public int Schema { get; set; }

        public int CmdFormat { get; set; }

        /// <summary>The device family name an init scriptlet is for (null: any).</summary>
        public string DeviceFamily { get; set; }

        /// <summary>The models an init scriptlet is for (empty: any).</summary>
        public List<string> Models { get; private set; }

        public bool RunAtInit { get; set; }

        /// <summary>The commands as text, in order.</summary>
        public List<string> Commands { get; private set; }

        /// <summary>Writes the scriptlet with the commands in the given format.</summary>
        public void Save(string filePath, int cmdFormat)
        {
            var json = new JObject
            {
                ["Schema"] = Schema,
                ["CmdFormat"] = cmdFormat,
                ["RunAtInit"] = RunAtInit,
                ["Models"] = new JArray(Models),
                ["Commands"] = new JArray(Commands.Select(c => cmdFormat == 1 ? ToHex(c) : c))
            };
            if (DeviceFamily != null)
                json["DeviceFamily"] = DeviceFamily;
            File.WriteAllText(filePath, json.ToString(Formatting.Indented));
            CmdFormat = cmdFormat;
        }

        /// <summary>True for an init scriptlet meant for this family and model.</summary>
        public bool AppliesTo(DeviceFamily family, string model)
        {
            return RunAtInit
                && (DeviceFamily == null || string.Equals(DeviceFamily, family.ToString(), StringComparison.OrdinalIgnoreCase))
                && (Models.Count == 0 || Models.Any(m => string.Equals(m, model, StringComparison.OrdinalIgnoreCase)));
        }

        private static string ToHex(string text)
        {
            return string.Concat(Encoding.ASCII.GetBytes(text).Select(b => b.ToString("X2")));
        }

        private static string FromHex(string hex)
        {
            var bytes = new byte[hex.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
                bytes[i] = Convert.ToByte(hex.Substring(2 * i, 2), 16);
            return Encoding.ASCII.GetString(bytes);
        }
    }

    /// <summary>
    /// Finds the scriptlets in a folder and runs them on a device.
    /// </summary>
    public class SCFScriptletManager
    {
        private static readonly ILogger Logger = LoggingService.GetLogger(typeof(SCFScriptletManager));

        /// <summary>The folder holding the scriptlet files (*.json).</summary>
        public string ScriptletFolder { get; set; }

        /// <summary>The valid init scriptlets of the folder meant for this family and model.</summary>
        public IEnumerable<SCFScriptlet> GetInitScriptlets(DeviceFamily family, string model)
        {
            if (ScriptletFolder == null || !Directory.Exists(ScriptletFolder))
                return Enumerable.Empty<SCFScriptlet>();
            return Directory.GetFiles(ScriptletFolder, "*.json").OrderBy(f => f)
                .Select(f => new SCFScriptlet(f))
                .Where(s => s.Schema >= 1 && s.AppliesTo(family, model))
                .ToList();
        }

        /// <summary>Sends the scriptlet's commands to the device, in order.</summary>
        public void RunScriptlet(SCFScriptlet scriptlet, SCFDeviceHostBase deviceHost)
        {
            Logger.Info("Running scriptlet {0} ({1} commands)", scriptlet.FilePath, scriptlet.Commands.Count);
            foreach (var command in scriptlet.Commands)
                deviceHost.SendCommand(command);
        }
    }
}
