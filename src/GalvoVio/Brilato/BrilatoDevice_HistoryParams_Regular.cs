/*
 * Describes one history channel as a plain mutable record: its source kind, name, current value
 * and, for user-defined channels, the custom parameter it came from.
 */
using System;

namespace GalvoVio.Brilato
{
    public class BrilatoDevice_HistoryParams_Regular
	{
		/// <summary>
		/// Size counts the real sources, which gives 8, and sets the length of the standard channel
		/// array. Custom channels also carry Size as their Type.
		/// </summary>
		public enum tDataSource
		{
			None		            = 0,
			Discharge	            = 1,
			ADC		                = 2,
            InductorCurrent         = 3,
            Etalon1                 = 4,
            Etalon2                 = 5,
            Etalon3                 = 6,
            Etalon4                 = 7,
			Size
		};

		public tDataSource Type;
		public String Name;
		public float Value;
		public BrilatoDevice_CustomParam CustomParam;

        public BrilatoDevice_HistoryParams_Regular()
        {
        }

        public void CopyFrom(BrilatoDevice_HistoryParams_Regular src)
        {
            Type = src.Type;
            Name = src.Name;
            Value = src.Value;
            CustomParam = src.CustomParam;
        }

        /// <summary>
        /// Two entries are equal only when all four fields match. Because NaN != NaN is true in C#,
        /// two entries whose Value is NaN, as after ClearValue, never compare equal.
        /// </summary>
        public bool Equals(BrilatoDevice_HistoryParams_Regular cmp)
        {
            int cnt = 0;
            if (Type != cmp.Type)
                cnt++;
            if (Value != cmp.Value)
                cnt++;
            if (!Name.Equals(cmp.Name))
                cnt++;
            if (CustomParam != cmp.CustomParam)
                cnt++;
            return cnt == 0;
        }
	}
}
