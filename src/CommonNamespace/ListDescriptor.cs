using System;
using System.Collections.Generic;

namespace CommonNamespace
{
    /// <summary>
    /// A list of choices for a device parameter: a label shown to the user and the value written
    /// to the device. With displayAsIs false each label is a StringProvider key and is translated
    /// when it is shown, so a language change reaches the next display; otherwise the label is
    /// shown as it is (numbers, class letters). Values are compared with Equals, so a list holds
    /// values of the parameter's own type (ushort, uint, float, double, string).
    /// </summary>
    public class ListDescriptor
    {
        private List<string> _labels;
        private List<object> _values;
        private bool _displayAsIs;

        public ListDescriptor() : this(true) {}

        public ListDescriptor(bool displayAsIs)
        {
            _labels = new List<string>();
            _values = new List<object>();
            _displayAsIs = displayAsIs;
        }

        public void Add(string label, object value)
        {
            _labels.Add(label);
            _values.Add(value);
        }

        /// <summary>
        /// Index of the first entry holding value, or -1 when there is none (or value is null).
        /// </summary>
        public virtual int Find(object value)
        {
            if (value == null)
            {
                return -1;
            }
            for (int i = 0; i < _values.Count; i++)
            {
                if (value.Equals(_values[i]))
                {
                    return i;
                }
            }
            return -1;
        }

        public string GetValueDisplay(int i)
        {
            if (_displayAsIs)
            {
                return _labels[i];
            }
            return StringProvider.GetString(_labels[i]);
        }

        public object GetValueInternal(int i)
        {
            return _values[i];
        }

        public int GetLength()
        {
            return _values.Count;
        }
    }

    /// <summary>
    /// A list for a flag register: zero means off, any other value means on. Find returns the
    /// first entry with the same state, so a register holding 1 finds an "On" entry stored as
    /// 0x98765432. A value that is not a number is looked up as in ListDescriptor.
    /// </summary>
    public class ListDescriptor_Boolean : ListDescriptor
    {
        public ListDescriptor_Boolean(bool displayAsIs) : base(displayAsIs) {}

        public override int Find(object value)
        {
            bool state;
            if (!GetState(value, out state))
            {
                return base.Find(value);
            }
            for (int i = 0; i < GetLength(); i++)
            {
                bool entryState;
                if (GetState(GetValueInternal(i), out entryState) && entryState == state)
                {
                    return i;
                }
            }
            return -1;
        }

        private static bool GetState(object value, out bool state)
        {
            state = false;
            if (value == null || value is string || !(value is IConvertible))
            {
                return false;
            }
            try
            {
                state = Convert.ToDouble(value) != 0.0;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
