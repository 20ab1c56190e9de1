/*
 * Holds one history sample. The sample has a fixed set of standard channels, one per tDataSource
 * value below Size, and a list of user-defined channels built from the supplied custom parameters,
 * plus three flags. The constructor fixes the layout of both collections. CopyFrom then moves
 * values between two samples slot by slot. ClearValue resets values to NaN and flags to false
 * without changing the layout. The ring buffer in BrilatoDevice_HistoryParams_DataPointArray
 * builds all its samples from one custom parameter list, so every sample has the same layout and
 * these slot-by-slot copies line up.
 */
using System;
using System.Collections.Generic;

namespace GalvoVio.Brilato
{
    public class BrilatoDevice_HistoryParams_DataPoint
    {
        // CUSTOM DATAPOINTS ****************************************
        private float _EtalonFlowCalc;
        /// <summary>
        /// Indexed by the numeric value of tDataSource, so after construction entry i has Type i.
        /// Its length is tDataSource.Size, which is 8.
        /// </summary>
        private BrilatoDevice_HistoryParams_Regular[] _knownParams;
        /// <summary>
        /// Only custom parameters with a non-empty Name appear here, in source-list order, so an
        /// index here need not match the same index in the source list.
        /// </summary>
        private List<BrilatoDevice_HistoryParams_Regular> _customParams;
        // ************************************************** CUSTOM

        // OBJECT SYNC **********************************************
        private Object _sync = new Object();
        /// <summary>
        /// Exposed lock object. None of this class's own methods take it, so callers decide when to
        /// lock around reads and writes.
        /// </summary>
        public Object Sync { get { return _sync; } }
        // ********************************************** OBJECT SYNC

        // CUSTOM PROPERTIES  ***************************************
        public float EtalonFlowCalc
        {
            get { return _EtalonFlowCalc; }
            set { _EtalonFlowCalc = value; }
        }

        public BrilatoDevice_HistoryParams_Regular[] KnownParams
        {
            get { return _knownParams; }
            set { _knownParams = value; }
        }

        public List<BrilatoDevice_HistoryParams_Regular> CustomParams
        {
            get { return _customParams; }
            set { _customParams = value; }
        }
        // *************************************** CUSTOM PROPERTIES

        public BrilatoDevice_HistoryParams_DataPoint(List<BrilatoDevice_CustomParam> customParams)
        {
            // Зарегистрировать все стандартные каналы данных ************************************
            _knownParams = new BrilatoDevice_HistoryParams_Regular[(int)BrilatoDevice_HistoryParams_Regular.tDataSource.Size];
            for (int i = 0; i < _knownParams.Length; i++)
            {
                _knownParams[i] = new BrilatoDevice_HistoryParams_Regular();
                // The cast gives each entry a Type equal to its index; for example, entry 3
                // becomes InductorCurrent.
                _knownParams[i].Type = (BrilatoDevice_HistoryParams_Regular.tDataSource)i;
                _knownParams[i].Name = "";
            }
            // ************************ Зарегистрировать все стандартные каналы данных ******************
            // Зарегистрировать все пользовательские каналы данных *******************************
            _customParams = new List<BrilatoDevice_HistoryParams_Regular>();
            // A null list yields an empty custom channel list instead of an error.
            if (customParams != null)
            {
                for (int i = 0; i < customParams.Count; i++)
                {
                    if (!customParams[i].Name.Equals(""))
                    {
                        BrilatoDevice_HistoryParams_Regular param = new BrilatoDevice_HistoryParams_Regular();
                        // Size is not a real source here; it marks the entry as custom, and
                        // CustomParam keeps the parameter it was built from.
                        param.Type = BrilatoDevice_HistoryParams_Regular.tDataSource.Size;
                        param.Name = customParams[i].Name;
                        param.CustomParam = customParams[i];
                        _customParams.Add(param);
                    }
                }
            }
            // ******************* Зарегистрировать все пользовательские каналы данных ******************
        }
        /// <summary>
        /// Copies slot by slot using this instance's own counts, so src must have at least as many
        /// entries in each collection. That holds when both samples were built from the same custom
        /// parameter list.
        /// </summary>
        public void CopyFrom(BrilatoDevice_HistoryParams_DataPoint src)
        {
            int i;
            // Стандартные каналы данных
            for (i = 0; i < _knownParams.Length; i++)
            {
                _knownParams[i].CopyFrom(src.KnownParams[i]);
            }
            // Пользовательские каналы данных
            for (i = 0; i < _customParams.Count; i++)
            {
                _customParams[i].CopyFrom(src._customParams[i]);
            }

            // The three flags travel with the values, so a copied sample keeps its markings.
            Label1 = src.Label1;
            Label2 = src.Label2;
            NotValid = src.NotValid;
        }

        /// <summary>
        /// Type, Name and CustomParam stay as they are. Only the values become NaN and the flags
        /// false, so the sample can be refilled without being rebuilt.
        /// </summary>
        public void ClearValue()
        {
            int i;
            // Стандартные каналы данных
            for (i = 0; i < _knownParams.Length; i++)
            {
                _knownParams[i].Value = Single.NaN;
            }
            // Пользовательские каналы данных
            for (i = 0; i < _customParams.Count; i++)
            {
                _customParams[i].Value = Single.NaN;
            }
            Label1 = false;
            Label2 = false;
            NotValid = false;
        }

        #region LABELS
        /// <summary>
        /// These flags are internal, so only code in the same assembly can read or set them.
        /// </summary>
        bool m_label1 = false;
        bool m_label2 = false;
        bool m_notvalid = false;
        internal bool Label1
        {
            get { return m_label1; }
            set { m_label1 = value; }
        }
        internal bool Label2
        {
            get { return m_label2; }
            set { m_label2 = value; }
        }
        internal bool NotValid
        {
            get { return m_notvalid; }
            set { m_notvalid = value; }
        }
        #endregion LABELS
    }
}
