/*
 * Holds one name/value row for a WPF window that displays device parameters. When the special type
 * is Size, Name and Value are read from and written to a wrapped string parameter; the other
 * special types keep their own strings, which start as "---". Style properties start at fixed
 * defaults and raise no notifications, so a view refreshes only when ForceUpdate raises
 * PropertyChanged for every bound property. Access comes from the device's parameter description,
 * and the row starts read-only in the window.
 */
using CommonNamespace;
using System.Windows.Media;
using System.Windows;
using GalvoVio.Brilato;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace GalvoVio
{
    class WindowCategoriesCommon_Values: INotifyPropertyChanged 
    {
        #region Constants

        public const string DEFAULT_NAME = "---";
        public const string DEFAULT_VALUE = "---";

        #endregion

        #region Variables

        #region INotifyPropertyChanged members

        /// <summary>
        /// Explicit event accessors marked Synchronized, so subscribing and unsubscribing lock on
        /// this instance.
        /// </summary>
        private PropertyChangedEventHandler PropertyChangedDelegate;
        public event PropertyChangedEventHandler PropertyChanged
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { PropertyChangedDelegate += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { PropertyChangedDelegate -= value; }
        }

        /// <summary>
        /// Call this after changing any value or style property, because their setters raise no
        /// notifications themselves.
        /// </summary>
        public void ForceUpdate()
        {
            OnPropertyChanged("Name");
            OnPropertyChanged("Value");

            OnPropertyChanged("Color");
            OnPropertyChanged("FontFamily");
            OnPropertyChanged("FontSize");
            OnPropertyChanged("FontStyle");
            OnPropertyChanged("FontWeight");
            OnPropertyChanged("Visibility");
        }
        protected void OnPropertyChanged(string name)
        {
            if (PropertyChangedDelegate != null)
                PropertyChangedDelegate(this, new PropertyChangedEventArgs(name));
        }
        #endregion

        private BrilatoDevice_StringParameter _stringParameter;
        private string _descriptionSpec = DEFAULT_NAME;
        private string _valueSpec = DEFAULT_VALUE;
        private WindowCategoriesCommon_Values.tSpecialType _specialType;

        private System.Windows.Media.Brush _color;
        private System.Windows.Media.FontFamily _fontFamily;
        private double _fontSize;
        private System.Windows.FontStyle _fontStyle;
        private System.Windows.FontWeight _fontWeight;
        private System.Windows.Visibility _visibility;
        private BrilatoDevice_ParamsDescr.Param.tAccess _access;

        private bool _readOnlyInWnd;

        #endregion

        #region Properties

        public BrilatoDevice_StringParameter StringParameter
        {
            get { return _stringParameter; }
        }
        /// <summary>
        /// Throws if the wrapped parameter is null; every constructor creates one, though.
        /// </summary>
        public BrilatoDevice_ParamsDescr.Param.tPublicType PublicType
        {
            get { return _stringParameter.PublicType; }
        }
        public tSpecialType SpecialType
        {
            get { return _specialType; }
        }
        /// <summary>
        /// Size marks an ordinary parameter row that is backed by the device parameter; any other
        /// special type stores its own text here.
        /// </summary>
        public string Name
        {
            set
            {
                if (_specialType == tSpecialType.Size)
                    _stringParameter.Name = value;
                else
                    _descriptionSpec = value;
            }
            get
            {
                if (_specialType == tSpecialType.Size)
                    return _stringParameter.Name;
                else
                    return _descriptionSpec;
            }
        }
        public string Value
        {
            get
            {
                if (_specialType == tSpecialType.Size)
                    return _stringParameter.Value;
                else
                    return _valueSpec;
            }
            set
            {
                if (_specialType == tSpecialType.Size)
                    _stringParameter.Value = value;
                else
                    _valueSpec = value;
            }
        }

        public System.Windows.Media.Brush Color
        {
            get { return _color; }
            set { _color = value; }
        }
        public System.Windows.Media.FontFamily FontFamily
        {
            get { return _fontFamily; }
            set { _fontFamily = value; }
        }
        public double FontSize
        {
            get { return _fontSize; }
            set { _fontSize = value; }
        }
        public System.Windows.FontStyle FontStyle
        {
            get { return _fontStyle; }
            set { _fontStyle = value; }
        }
        public System.Windows.FontWeight FontWeight
        {
            get { return _fontWeight; }
            set { _fontWeight = value; }
        }
        public System.Windows.Visibility Visibility
        {
            get { return _visibility; }
            set { _visibility = value; }
        }
        internal BrilatoDevice_ParamsDescr.Param.tAccess Access
        {
            get { return _access; }
        }
        public bool ReadOnlyInWnd
        {
            get { return _readOnlyInWnd; }
            set { _readOnlyInWnd = value; }
        }

        #endregion

        #region Constructor & Destructor

        public WindowCategoriesCommon_Values()
            : this(BrilatoDevice_ParamsDescr.Param.tPublicType.Size, tSpecialType.Size, null)
        { }
        /// <summary>
        /// Access falls back to read-only when there is no device or the device has no description
        /// for the parameter; the default constructor therefore always produces a read-only Size
        /// row.
        /// </summary>
        public WindowCategoriesCommon_Values(BrilatoDevice_ParamsDescr.Param.tPublicType param, tSpecialType specialType, BrilatoDevice brilatoDevice)
        {
            BrilatoDevice_ParamsDescr.Get();

            _specialType = specialType;

            _stringParameter = new BrilatoDevice_StringParameter(param);
            if (brilatoDevice != null)
            {
                BrilatoDevice_ParamsDescr.Param descr = brilatoDevice.Data.GetParam(param);
                if (descr != null)
                    _access = descr.Access;
                else _access = BrilatoDevice_ParamsDescr.Param.tAccess.readonlyaccess;
            }
            else _access = BrilatoDevice_ParamsDescr.Param.tAccess.readonlyaccess;

            _readOnlyInWnd = true;

            InitView();
        }

        private void InitView()
        {
            _color = Brushes.Black;
            _fontFamily = new FontFamily("Verdana, Arial, Times New Roman");
            _fontSize = 11.0;
            _fontStyle = FontStyles.Normal;
            _fontWeight = FontWeights.Normal;
            _visibility = Visibility.Visible;
        }

        /// <summary>
        /// Resets both local strings to "---" and clears the wrapped parameter's strings as well,
        /// so the row is blank whichever special type it has.
        /// </summary>
        internal void ClearStrValues()
        {
            _descriptionSpec = DEFAULT_NAME;
            _valueSpec = DEFAULT_VALUE;
            _stringParameter.ClearStrValues();
        }

        #endregion

        /// <summary>
        /// Size selects the row backed by the device parameter; the other two members mark rows
        /// whose text is kept in this object.
        /// </summary>
        public enum tSpecialType 
        {             
            BatteryCapacityRemainProc,
            ClockCorrection,
            Size,
        }
    }
}
