/*
 * Stores a modem configuration script as serializable data: a ModemScript owns an ArrayList of
 * ModemScriptCmd steps, and each step has a CmdType, a pause, a baud rate, an AT command string
 * and two answer strings. ModemScript.CopyThisToParam replaces the target's command list with new
 * ModemScriptCmd objects, each filled by ModemScriptCmd.CopyThisToParam, so afterwards the two
 * scripts share no command objects.
 */
using System;
using System.Collections;
using System.Xml.Serialization;


namespace Communications
{
    //
    //  Command for modem configuration script
    //
    [Serializable]
    public class ModemScriptCmd
    {
        #region Structure

        /// <summary>
        /// Values count up from FindModem = 0, so ClearRxBuf is 8 and SizeCmdType, the last member,
        /// is 9, which is the number of members before it.
        /// </summary>
        public enum CmdType
        {
            FindModem = 0,
            Pause,
            SetBaudRate,
            AtCmd,
            DisablePin,
            EnablePin,
            ThreePlus,
            DialUp,
            ClearRxBuf,
            SizeCmdType,
        }

        #endregion


        #region Variables

        public CmdType _cmdType;
        public int _pause;
        public int _baudRate;
        public string _atCmd;
        public string _atCmdAns1;
        public string _atCmdAns2;

        #endregion


        #region Standart functions

        //Constructor
        //
        public ModemScriptCmd() { }

        //Constructor
        //
        public ModemScriptCmd(CmdType cmdType,
                              int pause, 
                              int baudRate, 
                              string atCmd,
                              string atCmdAns1,
                              string atCmdAns2)
        {
            _cmdType = cmdType;
            _pause = pause;
            _baudRate = baudRate;
            _atCmd = atCmd;
            _atCmdAns1 = atCmdAns1;
            _atCmdAns2 = atCmdAns2;
        }

        //Copy this into parameter
        //
        public void CopyThisToParam(ModemScriptCmd par)
        {
            // Every field is copied; strings go by reference, and since .NET strings are immutable
            // neither command can change the other's text.
            par._cmdType = this._cmdType;
            par._pause = this._pause;
            par._baudRate = this._baudRate;
            par._atCmd = this._atCmd;
            par._atCmdAns1 = this._atCmdAns1;
            par._atCmdAns2 = this._atCmdAns2;
        }

        #endregion
    }


    [Serializable]
    public class ModemScript
    {
        #region Variables

        public string _name;
        public string _description;
        public ArrayList _cmdArray;
        public int _isStandart;
        public int _isEditable;
        public int _isGsm;

        #endregion


        #region Standart functions

        //Constructor
        //
        public ModemScript()
        {
            // Name and description start as placeholders and the three int flags start at 0. The
            // list starts empty rather than null, and CopyThisToParam needs a target list it can
            // clear.
            _name = "name";
            _description = "description";

            _cmdArray = new ArrayList();
        }

        public void CopyThisToParam(ModemScript par)
        {
            int i;

            // par's _cmdArray must not be null. If par is this same object, the Clear below
            // empties the source before the loop reads it, and the script ends up with no
            // commands.
            par._name = this._name;
            par._description = this._description;
            par._isStandart = this._isStandart;
            par._isEditable = this._isEditable;
            par._isGsm = this._isGsm;

            //Clear cmd array
            par._cmdArray.Clear();

            //Copy
            for (i = 0; i < this._cmdArray.Count; i++)
            {
                //Create new

                ModemScriptCmd tmpCmd = new ModemScriptCmd(ModemScriptCmd.CmdType.AtCmd,
                                                           3000, 9600, "AT",
                                                           "OK", "0");
                // The cast throws InvalidCastException for any element that is not a
                // ModemScriptCmd. The next line overwrites every value tmpCmd was created with, so
                // each copy matches its source.
                ModemScriptCmd ms = (ModemScriptCmd)this._cmdArray[i];

                ms.CopyThisToParam(tmpCmd);

                //add
                par._cmdArray.Add(tmpCmd);
            }
        }

        #endregion
    }
}
