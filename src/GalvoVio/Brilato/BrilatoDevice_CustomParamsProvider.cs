using System;
using System.Collections.Generic;
using CommonNamespace;
using System.IO;

namespace GalvoVio.Brilato
{
    public class BrilatoDevice_CustomParamsProvider
    {
        private static BrilatoDevice_CustomParamsProvider _this = null;
        private string _workFolder = "";

        private List<BrilatoDevice_CustomParam> _customParams = null;
        private List<BrilatoDevice_CustomParam> _customParamsSort = null;

        private BrilatoDevice_CustomParamsProvider()
        {
            _workFolder = App.StartupPath;

            _customParams = new List<BrilatoDevice_CustomParam>();
            _customParamsSort = new List<BrilatoDevice_CustomParam>();

            BrilatoDevice_CustomParamsProvider.Load(PATH_ParametersDev, _customParams);
            Sort();
        }

        public static BrilatoDevice_CustomParamsProvider Get()
        {
            if (_this == null)
            {
                _this = new BrilatoDevice_CustomParamsProvider();
            }
            return _this;
        }

        public string FOLDER_Settings
        {
            get
            {
                return _workFolder + @"\Settings";
            }
        }

        public string FOLDER_Settings_Dev
        {
            get
            {
                return FOLDER_Settings + @"\Dev";
            }
        }

        public string PATH_ParametersDev
        {
            get
            {
                return FOLDER_Settings_Dev + @"\ParametersDev.txt";
            }
        }

        public static void Load(string filename, List<BrilatoDevice_CustomParam> customParams)
        {
            try
            {
                if (File.Exists(filename))
                {
                    try
                    {
                        int Position = -1;
                        string Line = "";
                        string Parameter = "";

                        StreamReader SR = new StreamReader(filename);
                        while ((Line = SR.ReadLine()) != null)
                        {
                            BrilatoDevice_CustomParam CP = new BrilatoDevice_CustomParam();

                            while (Line.Length > 0)
                            {
                                Position = Line.IndexOf(" ", 0);
                                if (Position != -1)
                                {
                                    Parameter = Line.Substring(0, Position);
                                    Line = Line.Remove(0, Position + 1);
                                }
                                else
                                {
                                    Parameter = Line;
                                    Line = "";
                                }

                                if (Parameter.StartsWith("PARAM="))
                                {
                                    Parameter = Parameter.Remove(0, "PARAM=".Length);
                                    CP.Name = Parameter;
                                }
                                else
                                    if (Parameter.StartsWith("ADDRESS="))
                                    {
                                        Parameter = Parameter.Remove(0, "ADDRESS=".Length);
                                        CP.Addr = (ushort)int.Parse(Parameter);
                                    }
                                    else
                                        if (Parameter.StartsWith("TYPE="))
                                        {
                                            Parameter = Parameter.Remove(0, "TYPE=".Length);
                                            if (Parameter.Equals("FLOAT"))
                                            {
                                                CP.Type = BrilatoDevice_CustomParam.fValueType.Float;
                                                CP.Size = 2;
                                            }
                                            else
                                                if (Parameter.Equals("DOUBLE"))
                                                {
                                                    CP.Type = BrilatoDevice_CustomParam.fValueType.Double;
                                                    CP.Size = 4;
                                                }
                                                else
                                                    if (Parameter.Equals("ULONG"))
                                                    {
                                                        CP.Type = BrilatoDevice_CustomParam.fValueType.ULong;
                                                        CP.Size = 2;
                                                    }
                                                    else
                                                        if (Parameter.Equals("SLONG"))
                                                        {
                                                            CP.Type = BrilatoDevice_CustomParam.fValueType.SLong;
                                                            CP.Size = 2;
                                                        }
                                                        else
                                                            if (Parameter.Equals("USHORT"))
                                                            {
                                                                CP.Type = BrilatoDevice_CustomParam.fValueType.UShort;
                                                                CP.Size = 1;
                                                            }
                                                            else
                                                                if (Parameter.Equals("SSHORT"))
                                                                {
                                                                    CP.Type = BrilatoDevice_CustomParam.fValueType.SShort;
                                                                    CP.Size = 1;
                                                                }
                                                                else
                                                                {
                                                                    CP.Type = BrilatoDevice_CustomParam.fValueType.SLong;
                                                                    CP.Size = 2;
                                                                }
                                        }
                                        else
                                            if (Parameter.StartsWith("ACCESS="))
                                            {
                                                Parameter = Parameter.Remove(0, "ACCESS=".Length);
                                                if (Parameter.Equals("RO"))
                                                {
                                                    CP.Access = BrilatoDevice_CustomParam.tAccess.ReadOnly;
                                                }
                                                else
                                                    if (Parameter.Equals("RW"))
                                                    {
                                                        CP.Access = BrilatoDevice_CustomParam.tAccess.ReadWrite;
                                                    }
                                            }
                                            else
                                                if (Parameter.StartsWith("LOG="))
                                                {
                                                    Parameter = Parameter.Remove(0, "LOG=".Length);
                                                    if (int.Parse(Parameter) > 0)
                                                    {
                                                        CP.Log = true;
                                                    }
                                                }
                                                else
                                                    if (Parameter.StartsWith("ACCESSLEVEL="))
                                                    {
                                                        Parameter = Parameter.Remove(0, "ACCESSLEVEL=".Length);
                                                        CP.AccessLevel = ushort.Parse(Parameter);
                                                    }
                                                    else
                                                        if (Parameter.StartsWith("UPDATE="))
                                                        {
                                                            Parameter = Parameter.Remove(0, "UPDATE=".Length);
                                                            if (int.Parse(Parameter) > 0)
                                                            {
                                                                CP.Update = true;
                                                            }
                                                        }
                                                        else
                                                            if (Parameter.StartsWith("TAB="))
                                                            {
                                                                Parameter = Parameter.Remove(0, "TAB=".Length);
                                                                CP.Tab = ushort.Parse(Parameter);
                                                            }
                                                            else
                                                                if (Parameter.StartsWith("IGNORE="))
                                                                {
                                                                    Parameter = Parameter.Remove(0, "IGNORE=".Length);
                                                                    if (int.Parse(Parameter) > 0)
                                                                    {
                                                                        CP.Ignore = true;
                                                                    }
                                                                }
                            }

                            if (!CP.Name.Equals("") &&
                                CP.Type != BrilatoDevice_CustomParam.fValueType.Size &&
                                CP.Access != BrilatoDevice_CustomParam.tAccess.Size &&
                                CP.Addr + CP.Size <= 65536)
                            {
                                CP.Number = customParams.Count + 1;
                                if (CP.Ignore == false)
                                {
                                    customParams.Add(CP);
                                }
                            }
                        }
                    }
                    catch (Exception exc)
                    {
                        
#if DEBUG
                        DevelToolsNamespace.CommonDebug.DebugString("BrilatoDevice_CustomParamsProvider.Load() Exception: " + exc.Message);
#endif
                    }
                }
            }
            catch (Exception exc)
            {
#if DEBUG
                DevelToolsNamespace.CommonDebug.DebugString("BrilatoDevice_CustomParamsProvider.Load() Exception: " + exc.Message);
#endif
            }
        }

        public List<BrilatoDevice_CustomParam> CustomParams
        {
            get
            {
                return _customParams;
            }
        }

        public List<BrilatoDevice_CustomParam> CustomParamsSort
        {
            get
            {
                return _customParamsSort;
            }
        }

        private void Sort()
        {
            for (int i = 0; i < _customParams.Count; ++i)
            {
                _customParamsSort.Add(_customParams[i]);
            }
            for (int i = 0; i < _customParamsSort.Count; ++i)
            {
                for (int j = i + 1; j < _customParamsSort.Count; ++j)
                {
                    if (_customParamsSort[j].Addr < _customParamsSort[i].Addr)
                    {
                        BrilatoDevice_CustomParam CP = _customParamsSort[i];
                        _customParamsSort[i] = _customParamsSort[j];
                        _customParamsSort[j] = CP;
                    }
                }
            }
        }
    }
}
