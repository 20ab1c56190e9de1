using System;
using System.Collections.Generic;
using System.IO;
using GalvoVio.Brilato;

namespace CommonNamespace
{
    /// <summary>
    /// One permitted firmware: device type, text version, purpose and, for type 5901, the meter
    /// and brain board versions (0 = not given). MainManager.CheckVersionPermitted matches the
    /// text version and the purpose as substrings in either direction, so an empty purpose permits
    /// every purpose.
    /// </summary>
    public class VersionsPermitted
    {
        public ushort DeviceType = 0;
        public string SoftwareVersion = "";
        public string Purpose = "";
        public ushort BoardMeterVersion = 0;
        public ushort BoardBrainVersion = 0;
    }

    /// <summary>
    /// Reads Settings\Manuf\versions.txt: one entry per line, fields KEY=value separated by ';'
    /// (the version text and the purpose may hold spaces), for example
    /// DEVTYPE=5901;VERSION=T3 1.05;PURPOSE=ПРО;METER=12;BRAIN=7
    /// DEVTYPE and VERSION are required; a line without them, blank or unparsable, is skipped.
    /// FormatControlString builds such a line for a connected device.
    /// </summary>
    public class VersionsPermittedProvider
    {
        private const string KEY_DEVTYPE = "DEVTYPE=";
        private const string KEY_VERSION = "VERSION=";
        private const string KEY_PURPOSE = "PURPOSE=";
        private const string KEY_METER = "METER=";
        private const string KEY_BRAIN = "BRAIN=";

        public static void Load(string filename, List<VersionsPermitted> versionsPermitted)
        {
            try
            {
                if (File.Exists(filename))
                {
                    using (StreamReader sr = new StreamReader(filename))
                    {
                        string line;
                        while ((line = sr.ReadLine()) != null)
                        {
                            try
                            {
                                VersionsPermitted vp = new VersionsPermitted();
                                foreach (string field in line.Split(';'))
                                {
                                    string parameter = field.Trim();
                                    if (parameter.StartsWith(KEY_DEVTYPE))
                                    {
                                        vp.DeviceType = ushort.Parse(parameter.Remove(0, KEY_DEVTYPE.Length));
                                    }
                                    else if (parameter.StartsWith(KEY_VERSION))
                                    {
                                        vp.SoftwareVersion = parameter.Remove(0, KEY_VERSION.Length).Trim();
                                    }
                                    else if (parameter.StartsWith(KEY_PURPOSE))
                                    {
                                        vp.Purpose = parameter.Remove(0, KEY_PURPOSE.Length).Trim();
                                    }
                                    else if (parameter.StartsWith(KEY_METER))
                                    {
                                        vp.BoardMeterVersion = ushort.Parse(parameter.Remove(0, KEY_METER.Length));
                                    }
                                    else if (parameter.StartsWith(KEY_BRAIN))
                                    {
                                        vp.BoardBrainVersion = ushort.Parse(parameter.Remove(0, KEY_BRAIN.Length));
                                    }
                                }

                                if (vp.DeviceType != 0 && !vp.SoftwareVersion.Equals(""))
                                {
                                    versionsPermitted.Add(vp);
                                }
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The versions.txt line that would permit this device for this purpose.
        /// </summary>
        internal static string FormatControlString(BrilatoDevice_Version version, string purpose)
        {
            return String.Format("{0}{1};{2}{3};{4}{5};{6}{7};{8}{9}",
                KEY_DEVTYPE, version.DeviceType,
                KEY_VERSION, version.StrTextVers,
                KEY_PURPOSE, purpose ?? "",
                KEY_METER, BrilatoDevice_Version.GetBoardMeterVersion(version),
                KEY_BRAIN, BrilatoDevice_Version.GetBoardBrainVersion(version));
        }
    }
}
