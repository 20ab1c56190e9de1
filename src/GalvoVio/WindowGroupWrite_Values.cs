/*
 * Describes one displayed row, a name and a value with its colour, font and visibility, for a WPF
 * data-binding view through INotifyPropertyChanged. None of the property setters raise
 * PropertyChanged, so after changing values the caller must call ForceUpdate for bound controls to
 * refresh. InitView supplies the display defaults, and ClearStrValues puts both strings back to
 * "---".
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using CommonNamespace;

namespace GalvoVio {
  class WindowGroupWrite_Values : INotifyPropertyChanged {
    public const string DEFAULT_NAME = "---";                                                                         // Наименование параметра по умолчанию
    public const string DEFAULT_VALUE = "---";                                                                        // Значение параметра по умолчанию

    private string _descriptionSpec = DEFAULT_NAME;                                                                   // Наименование параметра
    private string _valueSpec = DEFAULT_VALUE;                                                                        // Значение параметра

    private PropertyChangedEventHandler _propertyChanged;
    public event PropertyChangedEventHandler PropertyChanged {
      // Synchronized makes add and remove lock on the instance, so concurrent subscriptions do not
      // lose handlers.
      [MethodImpl(MethodImplOptions.Synchronized)]
      add {
        _propertyChanged += value;
      }
      [MethodImpl(MethodImplOptions.Synchronized)]
      remove {
        _propertyChanged -= value;
      }
    }

    private Brush _color;
    private FontFamily _fontFamily;
    private double _fontSize;
    private FontStyle _fontStyle;
    private FontWeight _fontWeight;
    private Visibility _visibility;

    /// <summary>
    /// Обновляет представление надписей в полях
    /// </summary>
    public void ForceUpdate() {
      OnPropertyChanged("Name");
      OnPropertyChanged("Value");
      OnPropertyChanged("Color");
      OnPropertyChanged("FontFamily");
      OnPropertyChanged("FontSize");
      OnPropertyChanged("FontStyle");
      OnPropertyChanged("FontWeight");
      OnPropertyChanged("Visibility");
    }

    /// <summary>
    /// Информирует об изменении данных в классе
    /// </summary>
    /// <param name="name">Имя параметра</param>
    protected void OnPropertyChanged(string name) {
      // With no subscribers the call does nothing.
      if (_propertyChanged != null) {
        _propertyChanged(this, new PropertyChangedEventArgs(name));
      }
    }

    public string Name {
      get {
        return _descriptionSpec;
      }
      set {
        _descriptionSpec = value;
      }
    }

    public string Value {
      get {
        return _valueSpec;
      }
      set {
        _valueSpec = value;
      }
    }

    public Brush Color {
      get {
        return _color;
      }
      set {
        _color = value;
      }
    }

    public FontFamily FontFamily {
      get {
        return _fontFamily;
      }
      set {
        _fontFamily = value;
      }
    }

    public double FontSize {
      get {
        return _fontSize;
      }
      set {
        _fontSize = value;
      }
    }

    public FontStyle FontStyle {
      get {
        return _fontStyle;
      }
      set {
        _fontStyle = value;
      }
    }

    public FontWeight FontWeight {
      get {
        return _fontWeight;
      }
      set {
        _fontWeight = value;
      }
    }

    public Visibility Visibility {
      get {
        return _visibility;
      }
      set {
        _visibility = value;
      }
    }

    public WindowGroupWrite_Values() {
      InitView();
    }

    /// <summary>
    /// Chains to the parameterless constructor first, so the display defaults are in place before
    /// the strings are set.
    /// </summary>
    public WindowGroupWrite_Values(string name, string value)
      : this() {
      _descriptionSpec = name;
      _valueSpec = value;

      // No handler can be attached during construction, so this call raises nothing; bound
      // controls read the values when they attach.
      ForceUpdate();
    }

    private void InitView() {
      _color = Brushes.Black;
      // WPF treats the comma-separated names as a fallback list, using the first font it finds
      // installed.
      _fontFamily = new FontFamily("Verdana, Arial, Times New Roman");
      _fontSize = 11;
      _fontStyle = FontStyles.Normal;
      _fontWeight = FontWeights.Normal;
      _visibility = Visibility.Visible;
    }

    /// <summary>
    /// Raises no change notification; ForceUpdate has to follow for bound controls to show "---".
    /// </summary>
    internal void ClearStrValues() {
      this._descriptionSpec = WindowGroupWrite_Values.DEFAULT_NAME;
      this._valueSpec = WindowGroupWrite_Values.DEFAULT_VALUE;
    }
  }
}
