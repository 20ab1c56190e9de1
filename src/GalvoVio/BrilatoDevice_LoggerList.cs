/*
 * Builds the list of device parameters that can be picked for logging and keeps the chosen subset
 * in a file. The BrilatoDevice_LoggerList constructor reads the regular and custom parameter
 * descriptions and loads the saved selection, falling back to an empty one if loading gives null.
 * It then fills an observable list of visual items, skipping a fixed set of regular public types,
 * and marks the items that match saved entries. Saved entries with no matching item are dropped.
 * Save rebuilds the saved entries from the items marked Chosen and writes them back through
 * Serializer. Regular items match saved entries by PublicType, custom items by Addr and Name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CommonNamespace;
using System.Collections.ObjectModel;
using GalvoVio.Brilato;
using System.ComponentModel;

namespace GalvoVio
{
    // Объекты класса BrilatoDevice_LoggerList являются временными объектами 
    // для создания и редактирования объектов класса BrilatoDevice_LoggerListVisualItem или
    // объектов класса BrilatoDevice_LoggerListSavedItem 
    class BrilatoDevice_LoggerList
    {
        //=========== ПЕРЕМЕННЫЕ-ПОЛЯ ==============
        // Описание параметров
        BrilatoDevice_ParamsDescr _regularParams;
        /// <summary>
        /// Custom parameters come from a provider separate from the regular descriptions; they are
        /// listed after all regular parameters.
        /// </summary>
        List<BrilatoDevice_CustomParam> _customParams;


        /// <summary>
        /// The persisted selection. It is loaded in the constructor and rebuilt by Save, so the
        /// same object is kept for the lifetime of this list.
        /// </summary>
        BrilatoDevice_LoggerListSaved _chosen;
        /// <summary>
        /// Every parameter that can be offered for logging, regular first and then custom, each
        /// with its own Chosen flag.
        /// </summary>
        ObservableCollection<BrilatoDevice_LoggerListVisualItem> _items;


        //=========== СВОЙСТВА ==============
        public BrilatoDevice_LoggerListSaved Chosen { get { return _chosen; } set { _chosen = value; } }
        public ObservableCollection<BrilatoDevice_LoggerListVisualItem> Items { get { return _items; } }


        //=========== ПЕРЕМЕННЫЕ ==============
        string _workFolder = "";


        //=========== КОНСТРУКТОР ==============
        public BrilatoDevice_LoggerList()
        {

            // Saved entries that match no item are gathered here and removed only after the
            // matching loop, because removing from _chosen.Array while indexing through it would
            // shift later entries and skip some of them.
            List<BrilatoDevice_LoggerListSavedItem> wronglyChosen = new List<BrilatoDevice_LoggerListSavedItem>();

            // This must be set before PATH_Logger is read to load the saved selection, because
            // that path is built from _workFolder.
            _workFolder = App.StartupPath;

            // Загрузка описания параметров из файла и/или из энерегонезависимой памяти 
            _regularParams = BrilatoDevice_ParamsDescr.Get();
            _customParams = BrilatoDevice_CustomParamsProvider.Get().CustomParams;


            // Загрузка логгера из файла 
            if ((_chosen = BrilatoDevice_LoggerListSaved.Load(PATH_Logger)) == null)
            {
                // если загрузка из файла неудачна, то создается новый пустой объект
                _chosen = new BrilatoDevice_LoggerListSaved();
            }


            // Numbering below uses _items.Count + 1, so the items are numbered 1, 2, 3… in the
            // order they are added, with no gaps for skipped parameters.
            _items = new ObservableCollection<BrilatoDevice_LoggerListVisualItem>();
            BrilatoDevice_LoggerListVisualItem item;
            BrilatoDevice_ParamsDescr.Param param;
            BrilatoDevice_CustomParam customParam;


            // формирование правого списка
            for (int i = 0; i < _regularParams.GetKnownParamCnt(); i++)
            {
                // Each known regular parameter is checked against the exclusion switch; the
                // `continue` there applies to the for loop, so excluded types never become items
                // and can never be chosen.
                param = _regularParams.GetKnownParam(i);
                switch (param.PublicType)
                {
                    case BrilatoDevice_ParamsDescr.Param.tPublicType.VersionTextInfo:
                    case BrilatoDevice_ParamsDescr.Param.tPublicType.CharsAfterDotA:
                    case BrilatoDevice_ParamsDescr.Param.tPublicType.CharsAfterDotB:
                    case BrilatoDevice_ParamsDescr.Param.tPublicType.CharsAfterDotI:
                    case BrilatoDevice_ParamsDescr.Param.tPublicType.CoilCurrentDuringCalibr:
                    case BrilatoDevice_ParamsDescr.Param.tPublicType.AccessLevel:
                    case BrilatoDevice_ParamsDescr.Param.tPublicType.AuthorizationArray:
                    case BrilatoDevice_ParamsDescr.Param.tPublicType.UserPassword:
                    case BrilatoDevice_ParamsDescr.Param.tPublicType.Q1:
                    case BrilatoDevice_ParamsDescr.Param.tPublicType.U1:
                    case BrilatoDevice_ParamsDescr.Param.tPublicType.Q2:
                    case BrilatoDevice_ParamsDescr.Param.tPublicType.U2:
                    case BrilatoDevice_ParamsDescr.Param.tPublicType.Zero:
                    case BrilatoDevice_ParamsDescr.Param.tPublicType.RTCCorrectionValue:
                    case BrilatoDevice_ParamsDescr.Param.tPublicType.ComparatorF1:
                    case BrilatoDevice_ParamsDescr.Param.tPublicType.ComparatorF2:
                    case BrilatoDevice_ParamsDescr.Param.tPublicType.NetAddress:
                    case BrilatoDevice_ParamsDescr.Param.tPublicType.MeasuringPeriodBattery:
                    case BrilatoDevice_ParamsDescr.Param.tPublicType.MeasuringPeriodExtPower:
                    case BrilatoDevice_ParamsDescr.Param.tPublicType.MagnitSensitivityThreshold:
                    case BrilatoDevice_ParamsDescr.Param.tPublicType.F1Type:
                    case BrilatoDevice_ParamsDescr.Param.tPublicType.F2Type:
                    case BrilatoDevice_ParamsDescr.Param.tPublicType.ImpulseWeight:
                    case BrilatoDevice_ParamsDescr.Param.tPublicType.ImpulseWeightTemporary:
                    case BrilatoDevice_ParamsDescr.Param.tPublicType.Test500HzStart:
                    case BrilatoDevice_ParamsDescr.Param.tPublicType.DU:
                    case BrilatoDevice_ParamsDescr.Param.tPublicType.Nakachka:
                    case BrilatoDevice_ParamsDescr.Param.tPublicType.Class:
                    case BrilatoDevice_ParamsDescr.Param.tPublicType.MaxFlowFloat:
                    case BrilatoDevice_ParamsDescr.Param.tPublicType.MaxFlowInt:
                    case BrilatoDevice_ParamsDescr.Param.tPublicType.SerialNumber:
                    case BrilatoDevice_ParamsDescr.Param.tPublicType.CutoffThreshold:
                    case BrilatoDevice_ParamsDescr.Param.tPublicType.RTCBin:
                    case BrilatoDevice_ParamsDescr.Param.tPublicType.MagnitZero:
                    case BrilatoDevice_ParamsDescr.Param.tPublicType.ADCImitation:
                    case BrilatoDevice_ParamsDescr.Param.tPublicType.DischargeImitation:
                    case BrilatoDevice_ParamsDescr.Param.tPublicType.NamurImitation:
                    case BrilatoDevice_ParamsDescr.Param.tPublicType.DiagnosticFlags:
                    case BrilatoDevice_ParamsDescr.Param.tPublicType.ExtScreens:
                    case BrilatoDevice_ParamsDescr.Param.tPublicType.DeviceModification:
                    case BrilatoDevice_ParamsDescr.Param.tPublicType.BatteryCapacityInitial:
                    case BrilatoDevice_ParamsDescr.Param.tPublicType.BatteryCapacitySetCmd:
                    case BrilatoDevice_ParamsDescr.Param.tPublicType.NoDischargeThreshold:
                    case BrilatoDevice_ParamsDescr.Param.tPublicType.BreakoutThreshold:
                    case BrilatoDevice_ParamsDescr.Param.tPublicType.LeakageThresholdMaxFlow:
                    case BrilatoDevice_ParamsDescr.Param.tPublicType.LeakageThresholdTime:
                    case BrilatoDevice_ParamsDescr.Param.tPublicType.BatteryWarningLevel:
                    case BrilatoDevice_ParamsDescr.Param.tPublicType.BatteryAlarmLevel:
                    case BrilatoDevice_ParamsDescr.Param.tPublicType.BatteryWarningLevelProc:
                    case BrilatoDevice_ParamsDescr.Param.tPublicType.ShortcircuitThreshold:
                    case BrilatoDevice_ParamsDescr.Param.tPublicType.DirtThreshold:
                    case BrilatoDevice_ParamsDescr.Param.tPublicType.NoWaterThreshold:
                    case BrilatoDevice_ParamsDescr.Param.tPublicType.ZeroValuesMagnit:
                    case BrilatoDevice_ParamsDescr.Param.tPublicType.DiagnosticsMaskOff:
                    case BrilatoDevice_ParamsDescr.Param.tPublicType.DiagnosticsMaskM:
                    case BrilatoDevice_ParamsDescr.Param.tPublicType.DiagnosticsMaskS:
                    case BrilatoDevice_ParamsDescr.Param.tPublicType.DiagnosticsMaskC:
                    case BrilatoDevice_ParamsDescr.Param.tPublicType.DiagnosticsMaskF:
                    case BrilatoDevice_ParamsDescr.Param.tPublicType.DiagnosticsMaskOutputF1:
                    case BrilatoDevice_ParamsDescr.Param.tPublicType.DiagnosticsMaskOutputF2:
                    case BrilatoDevice_ParamsDescr.Param.tPublicType.InductorAndMeasurementTurnOff:
                    case BrilatoDevice_ParamsDescr.Param.tPublicType.ShortcircuitAdc:
                    case BrilatoDevice_ParamsDescr.Param.tPublicType.ArchiveType:
                    case BrilatoDevice_ParamsDescr.Param.tPublicType.FrequencyTest:
                    case BrilatoDevice_ParamsDescr.Param.tPublicType.MaxFlowFloatT3:
                    case BrilatoDevice_ParamsDescr.Param.tPublicType.F1TypeT3:
                        continue;
                }

                // Only reached for public types not listed in the switch above. Example: if the
                // first three known parameters are excluded and the fourth is not, the fourth gets
                // Number 1.
                item = new BrilatoDevice_LoggerListVisualItem();
                item.Addr = param.Addr;
                item.Name = BrilatoDevice.GetStrParameterName(param);
                item.Number = _items.Count + 1;
                item.Chosen = false;
                item.Custom = false;
                item.PublicType = param.PublicType;
                // Maps the description's value type to the stored type and its byte size: 2 for
                // 16-bit, 4 for 32-bit integers and float, 8 for double, and the parameter's own
                // Length for a char array. Any other type becomes Size with length 0.
                switch (param.ValueType)
                {
                    case BrilatoDevice_ParamsDescr.Param.tValueType.USHORT:
                        item.ValType = BrilatoDevice_LoggerListSavedItem.fValueType.UShort;
                        item.ByteLength = 2;
                        break;

                    case BrilatoDevice_ParamsDescr.Param.tValueType.SSHORT:
                        item.ValType = BrilatoDevice_LoggerListSavedItem.fValueType.SShort;
                        item.ByteLength = 2;
                        break;
                    case BrilatoDevice_ParamsDescr.Param.tValueType.ULONG:
                        item.ValType = BrilatoDevice_LoggerListSavedItem.fValueType.ULong;
                        item.ByteLength = 4;
                        break;
                    case BrilatoDevice_ParamsDescr.Param.tValueType.SLONG:
                        item.ValType = BrilatoDevice_LoggerListSavedItem.fValueType.SLong;
                        item.ByteLength = 4;
                        break;
                    case BrilatoDevice_ParamsDescr.Param.tValueType.FLOAT:
                        item.ValType = BrilatoDevice_LoggerListSavedItem.fValueType.Float;
                        item.ByteLength = 4;
                        break;
                    case BrilatoDevice_ParamsDescr.Param.tValueType.DOUBLE:
                        item.ValType = BrilatoDevice_LoggerListSavedItem.fValueType.Double;
                        item.ByteLength = 8;
                        break;
                    case BrilatoDevice_ParamsDescr.Param.tValueType.CHARARRAY:
                        item.ValType = BrilatoDevice_LoggerListSavedItem.fValueType.Chararray;
                        item.ByteLength = param.Length;
                        break;
                    default:
                        item.ValType = BrilatoDevice_LoggerListSavedItem.fValueType.Size;
                        item.ByteLength = 0;
                        break;
                }
                _items.Add(item);
            }
            // Custom parameters are appended after the regular ones, so their numbers continue
            // from the last regular item.
            for (int i = 0; i < _customParams.Count; i++)
            {
                item = new BrilatoDevice_LoggerListVisualItem();
                customParam = _customParams[i];
                item.Addr = customParam.Addr;
                item.Name = customParam.Name;
                item.Number = _items.Count + 1;
                item.Chosen = false;
                item.Custom = true;
                // Custom items carry Size as their public type; the matching loop below looks at
                // Addr and Name for custom items, not at this value.
                item.PublicType = BrilatoDevice_ParamsDescr.Param.tPublicType.Size;
                // The custom type mapping has no char-array case, so such a type would fall to the
                // default of Size with length 0.
                switch (customParam.Type)
                {
                    case BrilatoDevice_CustomParam.fValueType.UShort:
                        item.ValType = BrilatoDevice_LoggerListSavedItem.fValueType.UShort;
                        item.ByteLength = 2;
                        break;

                    case BrilatoDevice_CustomParam.fValueType.SShort:
                        item.ValType = BrilatoDevice_LoggerListSavedItem.fValueType.SShort;
                        item.ByteLength = 2;
                        break;
                    case BrilatoDevice_CustomParam.fValueType.ULong:
                        item.ValType = BrilatoDevice_LoggerListSavedItem.fValueType.ULong;
                        item.ByteLength = 4;
                        break;
                    case BrilatoDevice_CustomParam.fValueType.SLong:
                        item.ValType = BrilatoDevice_LoggerListSavedItem.fValueType.SLong;
                        item.ByteLength = 4;
                        break;
                    case BrilatoDevice_CustomParam.fValueType.Float:
                        item.ValType = BrilatoDevice_LoggerListSavedItem.fValueType.Float;
                        item.ByteLength = 4;
                        break;
                    case BrilatoDevice_CustomParam.fValueType.Double:
                        item.ValType = BrilatoDevice_LoggerListSavedItem.fValueType.Double;
                        item.ByteLength = 8;
                        break;
                    default:
                        item.ValType = BrilatoDevice_LoggerListSavedItem.fValueType.Size;
                        item.ByteLength = 0;
                        break;
                }
                _items.Add(item);
            }

            // выбор и установка переменных
            for (int i = 0; i < _chosen.Array.Count; i++)
            {
                // n is declared outside the inner loop so that, after it ends, n == _items.Count
                // shows that no break happened, that is no item matched.
                int n;
                for (n = 0; n < _items.Count; n++)
                {
                    item = _items[n];
                    if (item.Custom)
                    {
                        // A custom item matches a saved entry only when both Addr and Name are
                        // equal. Which rule applies depends on the item's Custom flag; the saved
                        // entry's own Custom flag is not read here.
                        if (item.Addr == _chosen.Array[i].Addr && item.Name.Equals(_chosen.Array[i].Name))
                        {
                            item.Chosen = true;
                            break;
                        }
                    }
                    else
                    {
                        // A regular item matches on PublicType alone, so a changed address or name
                        // in the descriptions still keeps the selection.
                        if (item.PublicType == _chosen.Array[i].PublicType)
                        {
                            item.Chosen = true;
                            // The break stops at the first match, so each saved entry marks at
                            // most one item. Two saved entries that match the same item both stay
                            // in the array.
                            break;
                        }
                    }
                }
                // No item matched this saved entry, so it is queued for removal from the
                // selection.
                if(n == _items.Count)
                {
                    wronglyChosen.Add(_chosen.Array[i]);
                }
            }

            // List.Remove compares by Equals, and the saved item class shown does not override it,
            // so the exact instances collected above are removed.
            for(int i = 0; i < wronglyChosen.Count; i++)
            {
                _chosen.Array.Remove(wronglyChosen[i]);
            }

        }

        /// <summary>
        /// Paths are built by plain string joining with backslashes; with a start folder S, the
        /// file is S\Settings\Exe\logger.txt. The constructor reads the saved selection from this
        /// path and Save writes it here.
        /// </summary>
        public string FOLDER_Settings { get { return _workFolder + "\\Settings"; } }
        public string FOLDER_Settings_Exe { get { return FOLDER_Settings + "\\Exe"; } }
        public string PATH_Logger { get { return FOLDER_Settings_Exe + "\\logger.txt"; } }


        // Процедура сохранения
        internal void Save()
        {
            // The saved list is cleared and rebuilt, so after Save its order follows _items, not
            // the order in which entries were saved before.
            _chosen.Array.Clear();
            for (int i = 0; i < _items.Count; i++)
            {
                // Only items whose Chosen flag is set are saved; Number and the flag itself are
                // not copied into the saved entry.
                if (_items[i].Chosen)
                {
                    BrilatoDevice_LoggerListVisualItem visItem = _items[i];
                    BrilatoDevice_LoggerListSavedItem savItem = new BrilatoDevice_LoggerListSavedItem();
                    savItem.Addr = visItem.Addr;
                    savItem.Name = visItem.Name;
                    savItem.Custom = visItem.Custom;
                    savItem.ValType = visItem.ValType;
                    savItem.ByteLength = visItem.ByteLength;
                    savItem.PublicType = visItem.PublicType;
                    _chosen.Array.Add(savItem);
                }
            }
            // The bool result from the saved object's Save is ignored here, so a failed write is
            // not reported to the caller.
            _chosen.Save(PATH_Logger);
        }
    }



    /// <summary>
    /// The object written to and read from the logger file; it holds only the list of chosen
    /// entries. The list is exposed through a get-only property and changed in place.
    /// </summary>
    public class BrilatoDevice_LoggerListSaved
    {
        //=========== ПЕРЕМЕННЫЕ-ПОЛЯ ==============
        List<BrilatoDevice_LoggerListSavedItem> _array = new List<BrilatoDevice_LoggerListSavedItem>();

        //=========== СВОЙСТВА ==============
        public List<BrilatoDevice_LoggerListSavedItem> Array { get { return _array; } }


        //=========== СТАТИЧЕСКИЕ МЕТОДЫ ==============
        public static BrilatoDevice_LoggerListSaved Load(string filename)
        {
            // The Serializer result is cast to this type; the constructor above treats a null
            // return as a failed load and creates an empty selection.
            BrilatoDevice_LoggerListSaved loadedObj = (BrilatoDevice_LoggerListSaved)Serializer.Load(typeof(BrilatoDevice_LoggerListSaved), filename);
            return loadedObj;
        }


        //=========== МЕТОДЫ ОБЪЕКТОВ ==============
        
        // Процедура сохранения
        public bool Save(string filename)
        {
            // Returns whatever success flag Serializer.Save gives for writing this object to the
            // file.
            return Serializer.Save(this, filename);
        }
    }




    /// <summary>
    /// One saved logger entry: a copy of a visual item's address, name, custom flag, value type,
    /// byte length and public type, without its list number or selection flag.
    /// </summary>
    public class BrilatoDevice_LoggerListSavedItem
    {
        /// <summary>
        /// Size is also the fallback value for types with no mapping, and such entries get
        /// ByteLength 0.
        /// </summary>
        public enum fValueType { UShort, SShort, ULong, SLong, Float, Double, Chararray, Size }

        //=========== СВОЙСТВА ==============
        string _strName = "";   // Имя значения (по-английски)
        public string Name { get { return _strName; } set { _strName = value; } }


        ushort _addr = 0;   // Адрес
        public ushort Addr { get { return _addr; } set { _addr = value; } }

        /// <summary>
        /// Decides how an entry was matched when it was loaded: custom entries by Addr and Name,
        /// regular ones by PublicType.
        /// </summary>
        bool _custom = false;
        public bool Custom { get { return _custom; } set { _custom = value; } }


        fValueType _valType;   // Тип значения
        public fValueType ValType { get { return _valType; } set { _valType = value; } }

        int _byteLength = 0;
        public int ByteLength { get { return _byteLength; } set { _byteLength = value; } }

        /// <summary>
        /// Entries built from custom parameters keep this Size default, because the constructor
        /// sets Size for every custom item.
        /// </summary>
        BrilatoDevice_ParamsDescr.Param.tPublicType _publicType = BrilatoDevice_ParamsDescr.Param.tPublicType.Size;
        public BrilatoDevice_ParamsDescr.Param.tPublicType PublicType { get { return _publicType; } set { _publicType = value; } }

    }







    // класс, который используется непосредственно в визуальном интерфейсе
    public class BrilatoDevice_LoggerListVisualItem : INotifyPropertyChanged
    {
        //=========== СВОЙСТВА ==============
        int _number = 0;   // Номер в списке
        /// <summary>
        /// One-based position in the list, set once when the item is created.
        /// </summary>
        public int Number { get { return _number; } set { _number = value; } }
        /// <summary>
        /// Zero-padded to at least three digits: 7 gives "007", 1234 gives "1234".
        /// </summary>
        public string StrNumber { get { return _number.ToString("D3"); } }


        string _strName = "";   // Имя значения (по-английски)
        public string Name { get { return _strName; } set { _strName = value; } }


        ushort _addr = 0;   // Адрес
        public ushort Addr { get { return _addr; } set { _addr = value; } }
        /// <summary>
        /// Zero-padded to five digits, the width of the largest ushort (65535): 42 gives "00042".
        /// </summary>
        public string StrAddr { get { return _addr.ToString("D5"); } }


        bool _chosen = false; // Флаг выбора значения
        /// <summary>
        /// Changing Chosen raises no PropertyChanged event; bound views learn of the new value only
        /// when ForceUpdate is called.
        /// </summary>
        public bool Chosen { get { return _chosen; } set { _chosen = value; } }

        bool _custom = false;
        public bool Custom { get { return _custom; } set { _custom = value; } }


        BrilatoDevice_LoggerListSavedItem.fValueType _valType;   // Тип значения
        public BrilatoDevice_LoggerListSavedItem.fValueType ValType { get { return _valType; } set { _valType = value; } }

        int _byteLength;
        public int ByteLength { get { return _byteLength; } set { _byteLength = value; } }

        BrilatoDevice_ParamsDescr.Param.tPublicType _publicType = BrilatoDevice_ParamsDescr.Param.tPublicType.Size;
        public BrilatoDevice_ParamsDescr.Param.tPublicType PublicType { get { return _publicType; } set { _publicType = value; } }

        //=========== СОБЫТИЯ ==============
        public event PropertyChangedEventHandler PropertyChanged;



        //=========== МЕТОДЫ ==============
        public void ForceUpdate()
        {
            // Raises change notices for the display properties, including the derived StrNumber
            // and StrAddr. ValType, ByteLength and PublicType are not included.
            OnPropertyChanged("Number");
            OnPropertyChanged("StrNumber");
            OnPropertyChanged("Name");
            OnPropertyChanged("Addr");
            OnPropertyChanged("StrAddr");
            OnPropertyChanged("Chosen");
            OnPropertyChanged("Custom");
        }
        protected void OnPropertyChanged(string name)
        {
            // PropertyChanged is null while nothing has subscribed, so the check avoids calling an
            // empty delegate.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
