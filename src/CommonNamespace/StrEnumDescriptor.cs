/*
 * Loads a table of integer-to-name pairs from a text file and answers lookups against it. Load
 * reads the file as Windows-1251 text, one entry per line, pulling quoted values out of
 * KEY="value" pairs into StrEnumDescriptorData records kept in _data. The three query methods scan
 * that list in file order and return the first match, or a fallback of 0 or "" when nothing
 * matches. All exceptions are swallowed, so a failed load leaves whatever entries were read before
 * the failure.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using CommonNamespace;

namespace CommonNamespace {
  public class StrEnumDescriptor {
    /// <summary>
    /// Column indexes into the keyword table built in Load; Size is the column count and has no
    /// keyword.
    /// </summary>
    private enum tColumns { EnumValue, LongName, ShortName, Default, Size };

    public class StrEnumDescriptorData {
      public int IntValue;
      public string StrLongValue;
      public string StrShortValue;
      public bool IsDefault;

      /// <summary>
      /// Unparsed fields keep these defaults, so a line with no recognised keys becomes an entry
      /// with IntValue -1, not default and empty names.
      /// </summary>
      public StrEnumDescriptorData()
        : this(-1, false, "", "") {
      }

      public StrEnumDescriptorData(int intValue, bool isDefault, string strLongValue, string strShortValue) {
        IntValue = intValue;
        IsDefault = isDefault;
        StrLongValue = strLongValue;
        StrShortValue = strShortValue;
      }
    }

    private List<StrEnumDescriptorData> _data = null;
    internal List<StrEnumDescriptorData> Data {
      get { return _data; }
      set { _data = value; }
    }

    public StrEnumDescriptor() {
      _data = new List<StrEnumDescriptorData>();
    }

    /// <summary>
    /// Clears first, so a missing or unreadable file leaves the descriptor empty rather than
    /// holding the previous contents.
    /// </summary>
    internal void Load(string path) {
      try {
        _data.Clear();

        if (File.Exists(path)) {
          try {
            using (StreamReader sr = new StreamReader(path, Encoding.GetEncoding(1251))) {
              int i, ii;
              int iPos, iStartPos, iEndPos;
              string strV;

              // Заполнение массива ключевых слов
              string[] keyWords = new string[(int)tColumns.Size];
              for (i = 0; i < keyWords.Length; i++) {
                keyWords[i] = "";
              }
              keyWords[(int)tColumns.EnumValue] = "ENUM_VALUE";
              keyWords[(int)tColumns.LongName] = "LONG_NAME";
              keyWords[(int)tColumns.ShortName] = "SHORT_NAME";
              keyWords[(int)tColumns.Default] = "DEFAULT";

              // Чтение строк до конца файла
              while ((strV = sr.ReadLine()) != null) {
                // ii is never changed, so the while loop below always exits after its first pass
                // and each keyword is looked for once per line.
                ii = 0;
                // An entry is added for every line read, including blank lines or lines without
                // any keys, each getting the default-constructed values.
                StrEnumDescriptorData data = new StrEnumDescriptorData();

                while (strV.Length > 0) {
                  // Выделение текущей строки
                  for (i = 0; i < (int)tColumns.Size; i++) {
                    if (!keyWords[i].Equals("")) {
                      string sKey = String.Format("{0}=\"", keyWords[i]);
                      int sKeyLen = sKey.Length;
                      // Only the first occurrence of each key is used. Example: ENUM_VALUE="3"
                      // LONG_NAME="Alpha" DEFAULT="1" gives IntValue 3, StrLongValue "Alpha",
                      // StrShortValue "" and IsDefault true.
                      if ((iPos = strV.IndexOf(sKey, 0)) != -1) {
                        if ((iEndPos = strV.IndexOf("\"", iPos + sKeyLen)) != -1) {
                          iStartPos = iPos + sKeyLen;
                          string s = strV.Substring(iStartPos, iEndPos - iStartPos);
                          // Removes the whole KEY="value" text, closing quote included, so later
                          // searches only see what is left of the line.
                          strV = strV.Remove(iPos, iEndPos - iPos + 1);
                          switch ((tColumns)i) {
                            case tColumns.EnumValue:
                              // A non-numeric value throws here, which ends the whole load through
                              // the outer catch; lines already read stay in _data.
                              data.IntValue = Int32.Parse(s);
                              break;
                            case tColumns.LongName:
                              data.StrLongValue = s;
                              break;
                            case tColumns.ShortName:
                              data.StrShortValue = s;
                              break;
                            case tColumns.Default:
                              // Any non-zero integer counts as default, for example "2".
                              data.IsDefault = (Int32.Parse(s) != 0) ? true : false;
                              break;
                          }
                        }
                      }
                    }
                  }
                  if (ii == 0) {
                    break;
                  }
                }
                _data.Add(data);
              }
            }
          } catch (Exception) {
          }
        }
      } catch (Exception) {
      }
    }

    /// <summary>
    /// Returns the IntValue of the first entry flagged default; if several lines set DEFAULT, the
    /// earliest wins, and 0 comes back when none do.
    /// </summary>
    internal int GetDefaultValue() {
      try {
        for (int a = 0; a < _data.Count; a++) {
          if (_data[a].IsDefault) {
            return _data[a].IntValue;
          }
        }
        return 0;
      } catch (Exception) {
        return 0;
      }
    }

    /// <summary>
    /// If several entries share an IntValue, the first one in file order supplies the name.
    /// </summary>
    internal string GetLongValueByIntValue(int v) {
      try {
        for (int a = 0; a < _data.Count; a++) {
          if (_data[a].IntValue == v) {
            return _data[a].StrLongValue;
          }
        }
        return "";
      } catch (Exception) {
        return "";
      }
    }

    /// <summary>
    /// The comparison is ordinal and case-sensitive; a miss returns 0, which cannot be told apart
    /// from an entry whose value really is 0.
    /// </summary>
    internal int GetIntValueByLongValue(string str) {
      try {
        for (int a = 0; a < _data.Count; a++) {
          if (_data[a].StrLongValue.Equals(str)) {
            return _data[a].IntValue;
          }
        }
        return 0;
      } catch (Exception) {
        return 0;
      }
    }
  }
}
