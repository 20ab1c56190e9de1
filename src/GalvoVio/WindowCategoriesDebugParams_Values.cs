/*
 * Serves as one row of a WPF table of parameters, wrapping a custom parameter, a reference to the
 * shared program parameters and a callback for suspending updates. The constructor turns typed
 * parameters into a descriptor with byte size and access, and sets default fonts and check state.
 * UpdateValues reads the parameter and the device's current value into display strings, then calls
 * ForceUpdate so bindings refresh in one pass. Property setters raise no notifications themselves,
 * so a caller that changes values directly must call ForceUpdate afterwards for the view to see
 * them.
 */
using System;
using System.Text;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using GalvoVio.Brilato;
using CommonNamespace;

namespace GalvoVio
{
    /// <summary>
    /// Every setter here only stores its field, so a data binding learns of changes only through
    /// ForceUpdate, which UpdateValues calls at its end.
    /// </summary>
    class WindowCategoriesDebugParams_Values : INotifyPropertyChanged // класс используется формой WindowCategoriesDebugParams для вывода таблички "доступные параметры"
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged for all fifteen bindable properties, text and styling alike,
        /// because no setter notifies on its own.
        /// </summary>
        public void ForceUpdate()
        {
            OnPropertyChanged("Number");
            OnPropertyChanged("Name");
            OnPropertyChanged("Value");
            OnPropertyChanged("Access");
            OnPropertyChanged("Address");
            OnPropertyChanged("Type");
            OnPropertyChanged("Update");
            OnPropertyChanged("Color");
            OnPropertyChanged("FontFamily");
            OnPropertyChanged("FontSize");
            OnPropertyChanged("FontStyle");
            OnPropertyChanged("FontWeight");
            OnPropertyChanged("Visibility");
            OnPropertyChanged("Chosen");
            OnPropertyChanged("CheckEnabled");
        }

        protected void OnPropertyChanged(string name)
        {
            // Copying the delegate to a local first means a subscriber removed between the null
            // check and the call cannot cause a call through null.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// These placeholder texts stay visible until UpdateValues overwrites them, either with
        /// real data or with empty strings when the row has no parameter or source.
        /// </summary>
        string _number = "Number ###";
        public string Number { get { return _number; } set { _number = value; } }

        string _name = "Name ###";
        public string Name { get { return _name; } set { _name = value; } }

        string _value = "Value ###";
        public string Value { get { return _value; } set { _value = value; } }

        string _access = "Access ###";
        public string Access { get { return _access; } set { _access = value; } }

        string _addr = "Addr ###";
        public string Address { get { return _addr; } set { _addr = value; } }

        string _type = "Type ###";
        public string Type { get { return _type; } set { _type = value; } }

        string _update = "Update ###";
        public string Update { get { return _update; } set { _update = value; } }

        Brush _color;   // Color
        public Brush Color
        {
            get { return _color; }
            set { _color = value; }
        }

        FontFamily _fontFamily;   // FontFamily
        public FontFamily FontFamily
        {
            get { return _fontFamily; }
            set { _fontFamily = value; }
        }

        Double _fontSize;   // FontSize
        public double FontSize
        {
            get { return _fontSize; }
            set { _fontSize = value; }
        }

        FontStyle _fontStyle;   // FontStyle
        public System.Windows.FontStyle FontStyle
        {
            get { return _fontStyle; }
            set { _fontStyle = value; }
        }

        FontWeight _fontWeight;   // FontWeight
        public FontWeight FontWeight
        {
            get { return _fontWeight; }
            set { _fontWeight = value; }
        }

        Visibility _visibility;   // Visibility
        public Visibility Visibility
        {
            get { return _visibility; }
            set { _visibility = value; }
        }

        bool _chosen;   // выбран ли параметр на передачу в контроллер по шине
        public bool Chosen
        {
            get { return _chosen; }
            // The callback runs only when a callback, a parameter and that parameter's Update flag
            // are all present, and it receives the negation of the new state, so unchecking sends
            // updateSuspended = true and checking sends false. InitView sets the field directly,
            // so construction never fires the callback. The setter raises no PropertyChanged.
            set { 
                _chosen = value; 
                if (_onUpdateSuspensed != null)
                    if (_param != null)
                        if (_param.Update)
                            _onUpdateSuspensed(_param, !_chosen); // это должно происходить в параметре возможно выводимом в инфе
            }
        }

        bool _checkEnabled;   // можно ли в данный момент устанавливать Chosen
        public bool CheckEnabled
        {
            get { return _checkEnabled; }
            set { _checkEnabled = value; }
        }

        // ссылка на кастомные данные
        BrilatoDevice_CustomParam _param;
        /// <summary>
        /// Replacing the parameter here does not rebuild ParamDescr, which keeps the descriptor
        /// made in the constructor.
        /// </summary>
        public BrilatoDevice_CustomParam CustomDescript
        {
            get { return _param; }
            set { _param = value; }
        }

        BrilatoDevice_ParamsDescr.Param _paramDescr;
        /// <summary>
        /// Stays null when the row was built without a parameter or with a value type that matched
        /// no case, because only a nonzero size creates it.
        /// </summary>
        internal BrilatoDevice_ParamsDescr.Param ParamDescr
        {
            get { return _paramDescr; }
        }

        // внутренняя ссылка на то, ктому что у нас вообще есть
        Source.InterParameters _interParameters;

        // внутренняя атрибутика
        OnUpdateSuspensedDelegate _onUpdateSuspensed;

        /// <summary>
        /// A row with no parameter, source or callback: Chosen never fires a callback, and
        /// UpdateValues clears every text column.
        /// </summary>
        public WindowCategoriesDebugParams_Values()
            : this(null, null, null)
        {

        }

        public WindowCategoriesDebugParams_Values(BrilatoDevice_CustomParam param, Source.InterParameters interParameters, OnUpdateSuspensedDelegate onUpdateSuspensed)
        { 
            _param = param;
            _interParameters = interParameters;
            _onUpdateSuspensed = onUpdateSuspensed;

            int size;
            // Starting values only; every matched type case overwrites vt, and access is replaced
            // before the descriptor is built.
            BrilatoDevice_ParamsDescr.Param.tValueType vt = BrilatoDevice_ParamsDescr.Param.tValueType.USHORT;
            BrilatoDevice_ParamsDescr.Param.tAccess access = BrilatoDevice_ParamsDescr.Param.tAccess.freeaccess;
            if (_param != null)
            {
                switch (_param.Type)
                {
                    case BrilatoDevice_CustomParam.fValueType.UShort:
                        vt = BrilatoDevice_ParamsDescr.Param.tValueType.USHORT;
                        // Size is the value width in bytes: 2 for the short types, 4 for the long
                        // types and float, 8 for double.
                        size = 2;
                        break;

                    case BrilatoDevice_CustomParam.fValueType.SShort:
                        vt = BrilatoDevice_ParamsDescr.Param.tValueType.SSHORT;
                        size = 2;
                        break;

                    case BrilatoDevice_CustomParam.fValueType.ULong:
                        vt = BrilatoDevice_ParamsDescr.Param.tValueType.ULONG;
                        size = 4;
                        break;

                    case BrilatoDevice_CustomParam.fValueType.SLong:
                        vt = BrilatoDevice_ParamsDescr.Param.tValueType.SLONG;
                        size = 4;
                        break;

                    case BrilatoDevice_CustomParam.fValueType.Float:
                        vt = BrilatoDevice_ParamsDescr.Param.tValueType.FLOAT;
                        size = 4;
                        break;

                    case BrilatoDevice_CustomParam.fValueType.Double:
                        vt = BrilatoDevice_ParamsDescr.Param.tValueType.DOUBLE;
                        size = 8;
                        break;

                    // An unmatched type yields size 0, which skips the descriptor below and leaves
                    // ParamDescr null.
                    default:
                        size = 0;
                        break;
                    
                }

                if (size != 0)
                {
                    // AccessLevel is cast by its numeric value into tAccess, so the two must share
                    // numbering; the access level of any parameter reaching this line decides the
                    // descriptor's access.
                    access = (BrilatoDevice_ParamsDescr.Param.tAccess) param.AccessLevel;
                    // The descriptor takes the address, the Size public type, the mapped value
                    // type, the access, the byte width and the name.
                    _paramDescr = new BrilatoDevice_ParamsDescr.Param(param.Addr, BrilatoDevice_ParamsDescr.Param.tPublicType.Size, vt, access, size, param.Name);    
                }
                
            }
            // Runs whether or not a parameter was given, so every row gets the same default look
            // and check state.
            InitView();
        }

        void InitView()
        {
            _color = Brushes.Black;
            // WPF tries the comma-separated families in order and uses the first one installed.
            _fontFamily = new FontFamily("Verdana, Arial, Times New Roman");
            _fontSize = 11;
            _fontStyle = FontStyles.Normal;
            _fontWeight = FontWeights.Normal;
            _visibility = Visibility.Visible;
            _chosen = true; // параметр по умолчанию выбран
            _checkEnabled = false; // но не может быть изменен
        }

        // обновить данные значений
        internal void UpdateValues()
        {
            // With either reference missing, all text columns are blanked and the checkbox
            // disabled; this path returns before ForceUpdate, so a bound view keeps showing old
            // text until something else raises notifications.
            if (_param == null || _interParameters == null)
            {
                _number = "";
                _name = "";
                _value = "";
                _access = "";
                _addr = "";
                _type = "";
                _update = "";
                _checkEnabled = false;
                return;
            }
            // Takes the device through the shared parameters; values below are read from its Data
            // at the parameter's address.
            BrilatoDevice device = _interParameters.MainManager.BrilatoDevice;
            _number = string.Format("{0}", _param.Number);
            _checkEnabled = _param.Update; // , если для update, то и для выбора тоже
            _name = string.Format("{0}", _param.Name);
            // ReadOnly shows "RO"; ReadWrite shows "RW", or "RW [level]" with the device's text
            // for a nonzero AccessLevel, so level 0 gives plain "RW". Any other Access value
            // leaves the previous text in place.
            if (_param.Access == BrilatoDevice_CustomParam.tAccess.ReadOnly)
            {
                _access = "RO";
            }
            else if (_param.Access == BrilatoDevice_CustomParam.tAccess.ReadWrite)
            {
                if (_param.AccessLevel != 0)
                {
                    _access = string.Format("RW [{0}]", device.GetStrAccessLevel(_param.AccessLevel));
                }
                else
                {
                    _access = "RW";
                }
            }
            _addr = string.Format("{0}", _param.Addr);
            // A type matching no case leaves the previous type text, and the value switch below
            // likewise leaves the previous value.
            switch (_param.Type)
            {
                case BrilatoDevice_CustomParam.fValueType.UShort:
                    _type = "ushort";
                    break;

                case BrilatoDevice_CustomParam.fValueType.SShort:
                    _type = "sshort";
                    break;

                case BrilatoDevice_CustomParam.fValueType.ULong:
                    _type = "ulong";
                    break;

                case BrilatoDevice_CustomParam.fValueType.SLong:
                    _type = "slong";
                    break;

                case BrilatoDevice_CustomParam.fValueType.Float:
                    _type = "float";
                    break;

                case BrilatoDevice_CustomParam.fValueType.Double:
                    _type = "double";
                    break;
            }
            // Shows the localized yes or no word, lowercased, for the parameter's Update flag.
            _update = string.Format("{0}", _param.Update ? StringProvider.GetString(StringProvider.Yes).ToLower() : StringProvider.GetString(StringProvider.No).ToLower());
            switch (_param.Type)
            {
                case BrilatoDevice_CustomParam.fValueType.UShort:
                    // Each integer type is read at its own width from the device data at Addr and
                    // shown with default ToString formatting.
                    _value = device.Data.GetUInt16(_param.Addr).ToString();
                    break;
                case BrilatoDevice_CustomParam.fValueType.SShort:
                    _value = device.Data.GetSInt16(_param.Addr).ToString();
                    break;
                case BrilatoDevice_CustomParam.fValueType.ULong:
                    _value = device.Data.GetUInt32(_param.Addr).ToString();
                    break;
                case BrilatoDevice_CustomParam.fValueType.SLong:
                    _value = device.Data.GetSInt32(_param.Addr).ToString();
                    break;
                case BrilatoDevice_CustomParam.fValueType.Float:
                    // Float and double values go through FloatFormatter with the "F2" pattern
                    // instead of plain ToString.
                    _value = FloatFormatter.Set(device.Data.GetFloat(_param.Addr), "F2");
                    break;
                case BrilatoDevice_CustomParam.fValueType.Double:
                    _value = FloatFormatter.SetD(device.Data.GetDouble(_param.Addr), "F2");
                    break;
            }
            // All fields are set before this single call, so the bound row refreshes once with a
            // consistent set of values.
            ForceUpdate();
        }

        // объявлялки делегата и указателя на метод для обработки ошибки update для Debug-Params
        internal delegate void OnUpdateSuspensedDelegate(BrilatoDevice_CustomParam param, bool updateSuspended);
    }


}
