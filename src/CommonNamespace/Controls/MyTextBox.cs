/*
 * Restricts a WPF TextBox to numeric input when IsNumerical is set, by rewriting the text after
 * every change and rewriting pasted strings before they are inserted. Both paths go through
 * AnalizeStaticText, which drops disallowed characters, keeps one decimal separator and cuts
 * digits beyond Precision. OnTextChanged passes the caret position so that the separator the caret
 * sits right after survives, while the pasting handler passes -1 so that the first separator is
 * kept. When IsNumerical is false the text passes through unchanged.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace CommonNamespace.Controls 
{
    public class MyTextBox : System.Windows.Controls.TextBox
    {
        private bool _isUpdating;
        /// <summary>
        /// Separator and sign are fixed characters here, not taken from the current culture.
        /// </summary>
        private char _decimalSeparator = '.';
        private char _negativeSign = '-';
        private bool _isNumerical = false;
        private bool _enableFloat = true;
        private bool _enableNegative = true;
        /// <summary>
        /// A negative value means no limit on digits after the separator; 0 drops the separator
        /// itself and everything after it.
        /// </summary>
        private int _precision = -1;

        public bool IsNumerical
        {
            get
            {
                return _isNumerical;
            }
            set
            {
                _isNumerical = value;
            }
        }

        public bool EnableFloat
        {
            get
            {
                return _enableFloat;
            }
            set
            {
                _enableFloat = value;
            }
        }


        public bool EnableNegative
        {
            get
            {
                return _enableNegative;
            }
            set
            {
                _enableNegative = value;
            }
        }

        public int Precision
        {
            get
            {
                return _precision;
            }
            set
            {
                _precision = value;
            }
        }

        public MyTextBox()
        {
            DataObject.AddPastingHandler(this, this.MyTextBox_PastingEvent);
        }

        /// <summary>
        /// Returns the filtered text; cpos records where each kept separator landed in validText,
        /// not in inputText, so later removals index the filtered string.
        /// </summary>
        private string AnalizeStaticText(string inputText, int selectionStart)
        {
            int i, sepCnt, j, k;
            string validText = inputText;
            List<int> cpos = new List<int>();
            if (_isNumerical)
            {
                validText = "";
                for (i = 0; i < inputText.Length; i++)
                {
                    char sym = inputText[i];
                    if (char.IsDigit(sym))
                        validText += sym;
                    else
                    {
                        if (_enableFloat && (sym == _decimalSeparator))
                        {
                            cpos.Add(validText.Length);
                            validText += sym;
                        }
                        // A minus sign survives only as the very first input character, so '-5'
                        // stays while '5-' becomes '5' and '--5' becomes '-5'.
                        if (_enableNegative && (sym == _negativeSign) && (i == 0))
                        {
                            validText += sym;
                        }
                    }
                }
                // With two or more separators only one is kept: the one the caret sits right
                // after, or else the first. Example: '1.2.3' with the caret at 4 gives cpos [1,3];
                // pass 0 finds 3+1 equal to 4, and pass 1 removes the separator at index 1, giving
                // '12.3'.
                if (_enableFloat && (cpos.Count > 1))
                {
                    if (selectionStart < 0)
                        selectionStart = cpos[0] + 1;
                    if ((selectionStart >= 0) && (selectionStart <= validText.Length))
                    {
                        for (sepCnt = 0; sepCnt < 2; sepCnt++)
                        {
                            // Separators are walked from last to first so that removing one in
                            // pass 1 does not shift the positions of those still to be checked.
                            for (i = 0; i < cpos.Count; i++)
                            {
                                k = cpos.Count - 1 - i;
                                j = cpos[k] + 1;
                                if (sepCnt == 0)
                                {
                                    if (j == selectionStart)
                                        break;
                                }
                                else
                                {
                                    if (j != selectionStart)
                                        validText = validText.Remove(j - 1, 1);
                                }
                            }
                            // No separator sits just before the caret, so the first one is chosen
                            // instead.
                            if ((sepCnt == 0) && (i == cpos.Count))
                                selectionStart = cpos[0] + 1;
                        }
                    }
                }
                // Example with Precision 2: '3.14159' has the separator at 1, the cut starts at 1
                // + 2 + 1 = 4 and the result is '3.14'.
                if (_enableFloat && (_precision >= 0))
                {
                    j = validText.IndexOf(_decimalSeparator);
                    if (j != -1)
                    {
                        if (_precision > 0)
                            j += _precision + 1;
                        if (j < validText.Length)
                            validText = validText.Remove(j, validText.Length - j);
                    }
                }
            }
            return validText;
        }

        private void MyTextBox_PastingEvent(object sender, DataObjectPastingEventArgs e)
        {
            if (e.DataObject.GetDataPresent(typeof(System.String)))
            {
                if (_isNumerical)
                {
                    string strPaste = (String)e.DataObject.GetData(typeof(System.String));
                    // Passing -1 keeps the first separator of the pasted text; the data object is
                    // replaced only when filtering changed something.
                    string strCorrect = AnalizeStaticText(strPaste, -1);
                    if (!strPaste.Equals(strCorrect))
                    {
                        DataObject dataObject = new DataObject();
                        dataObject.SetData(DataFormats.Text, strCorrect);
                        e.DataObject = dataObject;
                    }
                }
            }
            else
            {
                // Any paste without string data is cancelled, whether or not the box is numerical.
                e.CancelCommand();
            }
        }

        protected override void OnTextChanged(System.Windows.Controls.TextChangedEventArgs e) 
        {
            // Setting Text below raises this handler again; _isUpdating makes that nested call
            // skip filtering.
            if (!_isUpdating) 
            {
                string strText = Text;
                string strCorrect = AnalizeStaticText(strText, SelectionStart);
                if (!strText.Equals(strCorrect))
                {
                    // Exceptions from setting the text or the caret are swallowed, and the finally
                    // clears _isUpdating so that later edits are filtered again.
                    try
                    {
                        try
                        {
                            _isUpdating = true;
                            int start = SelectionStart;
                            Text = strCorrect;
                            // The caret goes back one place from where it was before the rewrite;
                            // if it was at 0 it stays where the Text assignment left it.
                            if (--start >= 0)
                                SelectionStart = start;
                        }
                        catch (System.Exception)
                        {
                        }
                    }
                    finally
                    {
                        _isUpdating = false;
                    }
                }
            }
            base.OnTextChanged(e);
        }
    }
}
