/*
 * Holds the diagnostic bit tables for two device variants, labelled SW and T3, and turns raw
 * 32-bit status words into readable text. The constructor builds one descriptor list per variant,
 * with each entry pairing a bit position with display flags, a short code and a localized
 * description; callers walk those lists by index through the count and item methods. Separately,
 * static name arrays map every bit position 0-31 to a label, and the static GetStr methods join
 * the labels of all set bits with ", ". GetStrObsoleteValue decodes a different layout, splitting
 * one word into a hex code, a numeric suffix and named upper-bit tags.
 */
namespace GalvoVio.Brilato
{
    using CommonNamespace;
    using System;
    using System.Collections.Generic;
    using System.Text;

    public class BrilatoDevice_Diagnostics
    {
        /// <summary>
        /// Single-bit masks that are combined into each descriptor's Flags word; they occupy bits
        /// 0-3 of that word and are not NAMUR bit positions, so several can be ORed together as the
        /// constructor does.
        /// </summary>
        public static uint OFF_NAMURFLAG = 0x00000001;
        public static uint F_NAMURFLAG = 0x00000002;
        public static uint F1_NAMURFLAG = 0x00000004;
        public static uint F2_NAMURFLAG = 0x00000008;

        /// <summary>
        /// Describes one NAMUR bit: Bit is its position in the device status word, Name is the
        /// short code shown to users and Description is the localized text. Only Flags can change
        /// after construction, through ClearFlags and SetFlags.
        /// </summary>
        public class BrilatoDevice_Diagnostics_NamurDescr
        {
            private UInt32 _bit;
            private UInt32 _flags;
            private String _name;
            private String _description;
            public UInt32 Bit
            {
                get { return (_bit); }
            }
            public UInt32 Flags
            {
                get { return (_flags); }
            }
            public String Name
            {
                get { return (_name); }
            }
            public String Description
            {
                get { return (_description); }
            }
            internal BrilatoDevice_Diagnostics_NamurDescr(UInt32 bit, UInt32 flags, String name, String description)
            {
                _bit = bit;
                _flags = flags;
                _name = name;
                _description = description;
            }
            /// <summary>
            /// Removes the given mask bits and keeps the rest; for example, flags 0x0D after
            /// ClearFlags(OFF_NAMURFLAG) become 0x0C.
            /// </summary>
            internal void ClearFlags(UInt32 flags)
            {
                _flags &= ~flags;
            }
            /// <summary>
            /// ORs the mask in, so setting a flag that is already present changes nothing.
            /// </summary>
            internal void SetFlags(UInt32 flags)
            {
                _flags |= flags;
            }
        };
        /// <summary>
        /// Descriptors are stored in ascending bit order but not one per bit: positions with no
        /// entry are skipped, so a list index is not a bit number.
        /// </summary>
        List<BrilatoDevice_Diagnostics_NamurDescr> _namurDescriptors_SW;
        List<BrilatoDevice_Diagnostics_NamurDescr> _namurDescriptors_T3;
        /// <summary>
        /// Fills both lists once per instance; each description is fetched from StringProvider here
        /// and stored as a fixed string in its descriptor.
        /// </summary>
        internal BrilatoDevice_Diagnostics()
        {
            _namurDescriptors_SW = new List<BrilatoDevice_Diagnostics_NamurDescr>();
            {
                // Every SW entry carries F1 and F2, and OFF is added only for bits 0, 2, 4, 14, 15
                // and 16. The SW list has 25 entries and leaves out bits 5, 13, 17, 23 and 29-31.
                _namurDescriptors_SW.Add(new BrilatoDevice_Diagnostics_NamurDescr(0, (F1_NAMURFLAG | F2_NAMURFLAG | OFF_NAMURFLAG), "E0", CommonNamespace.StringProvider.GetString("BrilatoDevice_DiagnosticsNamur_b0")));
                _namurDescriptors_SW.Add(new BrilatoDevice_Diagnostics_NamurDescr(1, (F1_NAMURFLAG | F2_NAMURFLAG), "A1", CommonNamespace.StringProvider.GetString("BrilatoDevice_DiagnosticsNamur_b1")));
                _namurDescriptors_SW.Add(new BrilatoDevice_Diagnostics_NamurDescr(2, (F1_NAMURFLAG | F2_NAMURFLAG | OFF_NAMURFLAG), "E2", CommonNamespace.StringProvider.GetString("BrilatoDevice_DiagnosticsNamur_b2")));
                _namurDescriptors_SW.Add(new BrilatoDevice_Diagnostics_NamurDescr(3, (F1_NAMURFLAG | F2_NAMURFLAG), "F3", CommonNamespace.StringProvider.GetString("BrilatoDevice_DiagnosticsNamur_b3")));
                // Bit 4 is the only SW entry that also carries F_NAMURFLAG, which gives it flags
                // 0x0F.
                _namurDescriptors_SW.Add(new BrilatoDevice_Diagnostics_NamurDescr(4, (F1_NAMURFLAG | F2_NAMURFLAG | OFF_NAMURFLAG | F_NAMURFLAG), "E4", CommonNamespace.StringProvider.GetString("BrilatoDevice_DiagnosticsNamur_b4")));
                _namurDescriptors_SW.Add(new BrilatoDevice_Diagnostics_NamurDescr(6, (F1_NAMURFLAG | F2_NAMURFLAG), "E6", CommonNamespace.StringProvider.GetString("BrilatoDevice_DiagnosticsNamur_b6")));
                _namurDescriptors_SW.Add(new BrilatoDevice_Diagnostics_NamurDescr(7, (F1_NAMURFLAG | F2_NAMURFLAG), "A7", CommonNamespace.StringProvider.GetString("BrilatoDevice_DiagnosticsNamur_b7")));
                _namurDescriptors_SW.Add(new BrilatoDevice_Diagnostics_NamurDescr(8, (F1_NAMURFLAG | F2_NAMURFLAG), "F8", CommonNamespace.StringProvider.GetString("BrilatoDevice_DiagnosticsNamur_b8")));
                _namurDescriptors_SW.Add(new BrilatoDevice_Diagnostics_NamurDescr(9, (F1_NAMURFLAG | F2_NAMURFLAG), "A9", CommonNamespace.StringProvider.GetString("BrilatoDevice_DiagnosticsNamur_b9")));
                _namurDescriptors_SW.Add(new BrilatoDevice_Diagnostics_NamurDescr(10, (F1_NAMURFLAG | F2_NAMURFLAG), "A10", CommonNamespace.StringProvider.GetString("BrilatoDevice_DiagnosticsNamur_b10")));
                _namurDescriptors_SW.Add(new BrilatoDevice_Diagnostics_NamurDescr(11, (F1_NAMURFLAG | F2_NAMURFLAG), "E11", CommonNamespace.StringProvider.GetString("BrilatoDevice_DiagnosticsNamur_b11")));
                _namurDescriptors_SW.Add(new BrilatoDevice_Diagnostics_NamurDescr(12, (F1_NAMURFLAG | F2_NAMURFLAG), "E12", CommonNamespace.StringProvider.GetString("BrilatoDevice_DiagnosticsNamur_b12")));
                _namurDescriptors_SW.Add(new BrilatoDevice_Diagnostics_NamurDescr(14, (F1_NAMURFLAG | F2_NAMURFLAG | OFF_NAMURFLAG), "A14", CommonNamespace.StringProvider.GetString("BrilatoDevice_DiagnosticsNamur_b14")));
                _namurDescriptors_SW.Add(new BrilatoDevice_Diagnostics_NamurDescr(15, (F1_NAMURFLAG | F2_NAMURFLAG | OFF_NAMURFLAG), "A15", CommonNamespace.StringProvider.GetString("BrilatoDevice_DiagnosticsNamur_b15")));
                _namurDescriptors_SW.Add(new BrilatoDevice_Diagnostics_NamurDescr(16, (F1_NAMURFLAG | F2_NAMURFLAG | OFF_NAMURFLAG), "A16", CommonNamespace.StringProvider.GetString("BrilatoDevice_DiagnosticsNamur_b16")));
                _namurDescriptors_SW.Add(new BrilatoDevice_Diagnostics_NamurDescr(18, (F1_NAMURFLAG | F2_NAMURFLAG), "A18", CommonNamespace.StringProvider.GetString("BrilatoDevice_DiagnosticsNamur_b18")));
                _namurDescriptors_SW.Add(new BrilatoDevice_Diagnostics_NamurDescr(19, (F1_NAMURFLAG | F2_NAMURFLAG), "F19", CommonNamespace.StringProvider.GetString("BrilatoDevice_DiagnosticsNamur_b19")));
                _namurDescriptors_SW.Add(new BrilatoDevice_Diagnostics_NamurDescr(20, (F1_NAMURFLAG | F2_NAMURFLAG), "F20", CommonNamespace.StringProvider.GetString("BrilatoDevice_DiagnosticsNamur_b20")));
                _namurDescriptors_SW.Add(new BrilatoDevice_Diagnostics_NamurDescr(21, (F1_NAMURFLAG | F2_NAMURFLAG), "F21", CommonNamespace.StringProvider.GetString("BrilatoDevice_DiagnosticsNamur_b21")));
                _namurDescriptors_SW.Add(new BrilatoDevice_Diagnostics_NamurDescr(22, (F1_NAMURFLAG | F2_NAMURFLAG), "A22", CommonNamespace.StringProvider.GetString("BrilatoDevice_DiagnosticsNamur_b22")));
                _namurDescriptors_SW.Add(new BrilatoDevice_Diagnostics_NamurDescr(24, (F1_NAMURFLAG | F2_NAMURFLAG), "A24", CommonNamespace.StringProvider.GetString("BrilatoDevice_DiagnosticsNamur_b24")));
                _namurDescriptors_SW.Add(new BrilatoDevice_Diagnostics_NamurDescr(25, (F1_NAMURFLAG | F2_NAMURFLAG), "A25", CommonNamespace.StringProvider.GetString("BrilatoDevice_DiagnosticsNamur_b25")));
                _namurDescriptors_SW.Add(new BrilatoDevice_Diagnostics_NamurDescr(26, (F1_NAMURFLAG | F2_NAMURFLAG), "A26", CommonNamespace.StringProvider.GetString("BrilatoDevice_DiagnosticsNamur_b26")));
                _namurDescriptors_SW.Add(new BrilatoDevice_Diagnostics_NamurDescr(27, (F1_NAMURFLAG | F2_NAMURFLAG), "A27", CommonNamespace.StringProvider.GetString("BrilatoDevice_DiagnosticsNamur_b27")));
                _namurDescriptors_SW.Add(new BrilatoDevice_Diagnostics_NamurDescr(28, (F1_NAMURFLAG | F2_NAMURFLAG), "F28", CommonNamespace.StringProvider.GetString("BrilatoDevice_DiagnosticsNamur_b28")));
            }

            _namurDescriptors_T3 = new List<BrilatoDevice_Diagnostics_NamurDescr>();
            {
                // The T3 list reuses the SW resource keys by bit number, so the same bit shows the
                // same description in both variants while its short code differs; bit 0 is "E0"
                // for SW and "S0" here.
                _namurDescriptors_T3.Add(new BrilatoDevice_Diagnostics_NamurDescr(0, (F1_NAMURFLAG | F2_NAMURFLAG), "S0", CommonNamespace.StringProvider.GetString("BrilatoDevice_DiagnosticsNamur_b0")));
                _namurDescriptors_T3.Add(new BrilatoDevice_Diagnostics_NamurDescr(1, (F1_NAMURFLAG | F2_NAMURFLAG), "M1", CommonNamespace.StringProvider.GetString("BrilatoDevice_DiagnosticsNamur_b1")));
                // In T3, OFF is set only for bits 2, 14, 15, 16 and 17.
                _namurDescriptors_T3.Add(new BrilatoDevice_Diagnostics_NamurDescr(2, (F1_NAMURFLAG | F2_NAMURFLAG | OFF_NAMURFLAG), "S2", CommonNamespace.StringProvider.GetString("BrilatoDevice_DiagnosticsNamur_b2")));
                _namurDescriptors_T3.Add(new BrilatoDevice_Diagnostics_NamurDescr(3, (F1_NAMURFLAG | F2_NAMURFLAG), "F3", CommonNamespace.StringProvider.GetString("BrilatoDevice_DiagnosticsNamur_b3")));
                _namurDescriptors_T3.Add(new BrilatoDevice_Diagnostics_NamurDescr(5, (F1_NAMURFLAG | F2_NAMURFLAG), "S5", CommonNamespace.StringProvider.GetString("BrilatoDevice_DiagnosticsNamur_b5")));
                _namurDescriptors_T3.Add(new BrilatoDevice_Diagnostics_NamurDescr(6, (F1_NAMURFLAG | F2_NAMURFLAG), "S6", CommonNamespace.StringProvider.GetString("BrilatoDevice_DiagnosticsNamur_b6")));
                _namurDescriptors_T3.Add(new BrilatoDevice_Diagnostics_NamurDescr(9, (F1_NAMURFLAG | F2_NAMURFLAG), "M9", CommonNamespace.StringProvider.GetString("BrilatoDevice_DiagnosticsNamur_b9")));
                _namurDescriptors_T3.Add(new BrilatoDevice_Diagnostics_NamurDescr(11, (F1_NAMURFLAG | F2_NAMURFLAG), "S11", CommonNamespace.StringProvider.GetString("BrilatoDevice_DiagnosticsNamur_b11")));
                _namurDescriptors_T3.Add(new BrilatoDevice_Diagnostics_NamurDescr(12, (F1_NAMURFLAG | F2_NAMURFLAG), "S12", CommonNamespace.StringProvider.GetString("BrilatoDevice_DiagnosticsNamur_b12")));
                _namurDescriptors_T3.Add(new BrilatoDevice_Diagnostics_NamurDescr(13, (F1_NAMURFLAG | F2_NAMURFLAG), "S13", CommonNamespace.StringProvider.GetString("BrilatoDevice_DiagnosticsNamur_b13")));
                _namurDescriptors_T3.Add(new BrilatoDevice_Diagnostics_NamurDescr(14, (F1_NAMURFLAG | F2_NAMURFLAG | OFF_NAMURFLAG), "M14", CommonNamespace.StringProvider.GetString("BrilatoDevice_DiagnosticsNamur_b14")));
                _namurDescriptors_T3.Add(new BrilatoDevice_Diagnostics_NamurDescr(15, (F1_NAMURFLAG | F2_NAMURFLAG | OFF_NAMURFLAG), "M15", CommonNamespace.StringProvider.GetString("BrilatoDevice_DiagnosticsNamur_b15")));
                _namurDescriptors_T3.Add(new BrilatoDevice_Diagnostics_NamurDescr(16, (F1_NAMURFLAG | F2_NAMURFLAG | OFF_NAMURFLAG), "M16", CommonNamespace.StringProvider.GetString("BrilatoDevice_DiagnosticsNamur_b16")));
                _namurDescriptors_T3.Add(new BrilatoDevice_Diagnostics_NamurDescr(17, (F1_NAMURFLAG | F2_NAMURFLAG | OFF_NAMURFLAG), "M17", CommonNamespace.StringProvider.GetString("BrilatoDevice_DiagnosticsNamur_b17")));
                // Bits 30 and 31 are the only T3 entries created with no flags at all; with them
                // the T3 list holds 16 entries.
                _namurDescriptors_T3.Add(new BrilatoDevice_Diagnostics_NamurDescr(30, (0), "C30", CommonNamespace.StringProvider.GetString("BrilatoDevice_DiagnosticsNamur_b30")));
                _namurDescriptors_T3.Add(new BrilatoDevice_Diagnostics_NamurDescr(31, (0), "M31", CommonNamespace.StringProvider.GetString("BrilatoDevice_DiagnosticsNamur_b31")));
            }
        }
        /// <summary>
        /// Upper bound for GetNamurDescriptItemSW; iterate from 0 to count-1 to visit every SW
        /// descriptor.
        /// </summary>
        internal int GetNamurDescriptSWCnt()
        {
            return (_namurDescriptors_SW.Count);
        }
        /// <summary>
        /// Looks up by list position, not by bit number: bit 5 has no entry, so index 5 returns the
        /// bit 6 descriptor "E6". An index below 0, or at or past the count, yields null instead of
        /// throwing, so callers must check the result. The stored object itself is returned, so
        /// SetFlags or ClearFlags on it changes the list entry.
        /// </summary>
        internal BrilatoDevice_Diagnostics_NamurDescr GetNamurDescriptItemSW(int index)
        {
            if (index >= 0 && index < _namurDescriptors_SW.Count)
                return (_namurDescriptors_SW[index]);
            return (null);
        }
        internal int GetNamurDescriptT3Cnt()
        {
            return (_namurDescriptors_T3.Count);
        }
        /// <summary>
        /// Same positional lookup for the T3 list: index 4 returns bit 5 ("S5") because bit 4 has
        /// no entry, and out-of-range indexes give null.
        /// </summary>
        internal BrilatoDevice_Diagnostics_NamurDescr GetNamurDescriptItemT3(int index)
        {
            if (index >= 0 && index < _namurDescriptors_T3.Count)
                return (_namurDescriptors_T3[index]);
            return (null);
        }

        /// <summary>
        /// Values equal SW bit positions and match StrNamurNames_SW for 0-29; 30 and 31 are named
        /// N30 and N31 here, while the string table prints "#30" and "#31". Size is the bit count,
        /// not a bit.
        /// </summary>
        public enum NamurBitNames
        {
            E0 = 0,
            A1 = 1,
            E2 = 2,
            F3 = 3,
            E4 = 4,
            E5 = 5,
            E6 = 6,
            A7 = 7,
            F8 = 8,
            A9 = 9,
            A10 = 10,
            E11 = 11,
            E12 = 12,
            E13 = 13,
            A14 = 14,
            A15 = 15,
            A16 = 16,
            A17 = 17,
            A18 = 18,
            F19 = 19,
            F20 = 20,
            F21 = 21,
            A22 = 22,
            A23 = 23,
            A24 = 24,
            A25 = 25,
            A26 = 26,
            A27 = 27,
            F28 = 28,
            A29 = 29,
            N30 = 30,
            N31 = 31,
            Size = 32
        };

        /// <summary>
        /// Indexed directly by bit position, so it must keep exactly 32 entries in bit order;
        /// unlike the descriptor list it covers every bit, including those with no descriptor.
        /// </summary>
        public static string[] StrNamurNames_SW = new string[]{"E0", "A1", "E2", "F3", "E4", "E5", "E6", "A7", "F8", "A9", "A10",
				"E11", "E12", "E13", "A14", "A15", "A16", "A17", "A18", "F19", "F20", "F21", "A22", "A23",
				"A24", "A25", "A26", "A27", "F28", "A29", "#30", "#31"};

        /// <summary>
        /// Masks for a separate flags word; ALGO_TEST_WATER is bit 4 and CONDUCTIVITY_ON is bit 5,
        /// although they are declared in the opposite order.
        /// </summary>
        public static uint MG_ERROR = 0x00000001;
        public static uint MG_WARNING = 0x00000002;
        public static uint NO_WATER = 0x00000004;
        public static uint DIRTY_WARNING = 0x00000008;
        public static uint CONDUCTIVITY_ON = 0x00000020;
        public static uint ALGO_TEST_WATER = 0x00000010;
        /// <summary>
        /// Scans bits 0 to 31 upward and appends the SW label of each set bit, so labels come out
        /// in ascending bit order. A value of 0 returns an empty string, and 0x00000005 gives "E0,
        /// E2".
        /// </summary>
        internal static string GetStrNamurValue_SW(UInt32 val)
        {
            int i;
            int cnt = 0;
            String res = "";
            for (i = 0; i < 32; i++)
            {
                // 1 << 31 is a negative int, but uint & int promotes both sides to long, so bit 31
                // is still tested correctly against val.
                if ((val & (1 << i)) != 0)
                {
                    // The separator goes before every label except the first, so the result never
                    // has a leading or trailing comma.
                    if ((cnt) > 0)
                        res += ", ";
                    res += StrNamurNames_SW[i];
                    cnt++;
                }
            }
            return (res);
        }

        /// <summary>
        /// Bit positions that match the MG masks above: MgErrorFl 0 is 0x01, AlgoTestWarnFl 4 is
        /// 0x10 and ConductOnFl 5 is 0x20. SizeFl is the number of flags.
        /// </summary>
        private enum tMgFlags
        {
            MgErrorFl = 0,
            MgWarningFl = 1,
            NoWaterFl = 2,
            DirtyWarningFl = 3,
            AlgoTestWarnFl = 4,
            ConductOnFl = 5,
            SizeFl = 6
        };

        /// <summary>
        /// T3 labels indexed by bit position; the array must hold 32 entries because
        /// GetStrNamurValue_T3 indexes it with every bit from 0 to 31.
        /// </summary>
        public static string[] StrNamurNames_T3 = new string[]{"S0", "M1", "S2", "F3", "S4", "S5", "S6", "M7", "F8", "M9", "M10", "S11", "S12", "S13", "M14", "M15", "M16", "M17", "M18",
				"F19", "F20", "F21", "M22", "M23", "M24", "M25", "M26", "C27", "M28", "M29", "C30", "M31"};

        /// <summary>
        /// Works like GetStrNamurValue_SW but uses the T3 labels; 0x00004001 gives "S0, M14" and 0
        /// gives an empty string.
        /// </summary>
        internal static string GetStrNamurValue_T3(UInt32 val)
        {
            int i;
            int cnt = 0;
            String res = "";
            for (i = 0; i < 32; i++)
            {
                if ((val & (1 << i)) != 0)
                {
                    if ((cnt) > 0)
                        res += ", ";
                    res += StrNamurNames_T3[i];
                    cnt++;
                }
            }
            return (res);
        }

        /// <summary>
        /// One name per bit of the T3 hardware status word, in the same order as tT3HardwareStatus;
        /// GetStrHardwareStatus_T3 relies on each index equalling its bit position.
        /// </summary>
        public static string[] StrT3HardwareStatus = new string[]{"NE1_I2C_PinsZero","NE1_I2C_ER_Int",
				"NE1_I2C_TX_TO",
				"NE1_I2C_AddrDetect_Busy","NE1_I2C_AddrDetect_SOF","NE1_I2C_AddrDetect_Addr",
				"NE1_ADS_CONFIG_START_FAIL", "NE1_ADS_CONFIG_FAIL",
				"NE1_ADS_TIMEOUT_FAIL","NE1_ANALOG_PART_ITG","NE1_Fuze_Lost","NE1_I2C_Rd","Bit12","Bit13",
				"NE1_ADS_FAIL",
				"NE1_V3_Regul","NE1_Fatal","NE1_eEEPROM_Fail","NE1_V_GS_DROP",
				"NE1_HFXO","NE1_VREG_Driver","NE1_OW_Disconnect","NE1_OW_Bad_Data",
				"NE1_OW_ID","NE1_MCU_FLASH_FP","NE1_MCU_FLASH_UP","NE1_MCU_Flash_Backup",
				"NE1_MCU_FLASH_UP_FACTORY","NE1_I2C","NE1_MCU_Flash_Event_Log",
				"NE1_MCU_FLASH_SRAM_CONFIG","NE1_DEBUG"
		};

        /// <summary>
        /// Each member's value is its bit position in the hardware status word, so its mask is 1
        /// &lt;&lt; value, as the trailing comments list; NE1_Size is the bit count.
        /// </summary>
        private enum tT3HardwareStatus
        {
            NE1_I2C_PinsZero = 0,               //      => 0, 0x00000001 - все выводы шины на 0
			NE1_I2C_ER_Int = 1,               //      => 1, 0x00000002 - прерывание по ошибке
			NE1_I2C_TX_TO = 2,               //      => 2, 0x00000004 - таймаут передачи 1 байта
			NE1_I2C_AddrDetect_Busy = 3,               //      => 3, 0x00000008 - Busy in I2C_SR1
			NE1_I2C_AddrDetect_SOF = 4,               //      => 4, 0x00000010 - SOF in I2C_SR1
			NE1_I2C_AddrDetect_Addr = 5,               //      => 5, 0x00000020 - ADDR in I2C_SR1
			NE1_ADS_CONFIG_START_FAIL = 6,               //      => 6, 0x00000040  - ошибка запуска задачи конфигурации чипа
			NE1_ADS_CONFIG_FAIL = 7,               //      => 7, 0x00000080  - ошибка при выполнении задачи конфигурации
			NE1_ADS_TIMEOUT_FAIL = 8,               //      => 8, 0x00000100
			NE1_ANALOG_PART_ITG = 9,               //      => 9, 0x00000200
			NE1_Fuze_Lost = 10,               //      => 10, 0x00000400
			NE1_I2C_Rd = 11,               //      => 11, 0x00000800
            Bit12 = 12,   //      => 12, 0x00001000
            Bit13 = 13,//      => 13, 0x00002000
            NE1_ADS_FAIL = 14,//      => 14, 0x00004000
            NE1_V3_Regul = 15, //      => 15, 0x00008000
            NE1_Fatal = 16,               //      => 16, 0x00010000
            NE1_eEEPROM_Fail = 17,               //      => 17, 0x00020000
            NE1_V_GS_DROP = 18,               //      => 18, 0x00040000
            NE1_HFXO = 19,               //      => 19, 0x00080000 - Внешний высокочастотный генератор
            NE1_VREG_Driver = 20,               //      => 20, 0x00100000

            NE1_OW_Disconnect = 21,               //      => 21, 0x00200000
            NE1_OW_Bad_Data = 22,               //      => 22, 0x00400000
            NE1_OW_ID = 23,               //      => 23, 0x00800000
            NE1_MCU_FLASH_FP = 24,               //      => 24, 0x01000000
            NE1_MCU_FLASH_UP = 25,               //      => 25, 0x02000000 - CORE FLASH UPDATING     
            NE1_MCU_Flash_Backup = 26,               //      => 26, 0x04000000
            NE1_MCU_FLASH_UP_FACTORY = 27,               //      => 27, 0x08000000 - FACTORY FLASH UPDATING  
            NE1_I2C = 28,               //      => 28, 0x10000000 - I2C error                    
            NE1_MCU_Flash_Event_Log = 29,               //      => 29, 0x20000000
            NE1_MCU_FLASH_SRAM_CONFIG = 30,               //      => 30, 0x40000000
            NE1_DEBUG = 31,                //      => 31, 0x80000000
            NE1_Size = 32
        };

        /// <summary>
        /// Lists the hardware status name of every set bit from low to high, separated by comma and
        /// space; 0x10000001 gives "NE1_I2C_PinsZero, NE1_I2C" and 0 gives an empty string.
        /// </summary>
        internal static string GetStrHardwareStatus_T3(UInt32 val)
        {
            int i;
            int cnt = 0;
            String res = "";
            for (i = 0; i < 32; i++)
            {
                if ((val & (1 << i)) != 0)
                {
                    if ((cnt) > 0)
                        res += ", ";
                    res += StrT3HardwareStatus[i];
                    cnt++;
                }
            }
            return (res);
        }

        /// <summary>
        /// Passes the raw value unchanged to BrilatoDevice_WCHResetCause, which does all of the
        /// formatting.
        /// </summary>
        internal static string GetStrResetCauseWCH_T3(UInt32 val)
        {
            return (BrilatoDevice_WCHResetCause.GetStrResetCause(val));
        }

        /// <summary>
        /// Decodes one 32-bit word in three fields: bits 0-7 as a two-digit hex code, bits 8-11 as
        /// a decimal suffix after a dot, and bits 16-31 as comma-separated tags. Bits 12-15 are
        /// never read. For 0x20000305 the result is "05.3,MG".
        /// </summary>
        internal static string GetStrObsoleteValue(UInt32 error)
        {
            int i;
            UInt32 msgval, fuze1val;
            string msg = "";
            string fuze1 = "";
            string ERR = "";
            try
            {
                // arr1[i] names the mask arr[i], so both arrays must keep the same length and the
                // same order. Bits 31 and 21-23 have no tag and fall through to the hex remainder.
                string[] arr1 = new string[]{	   "RTC", "MG", "W", "IN", "IC",
					"MX", "OF", "GR", "WC", "FR", "RR", "K"};
                UInt32[] arr =
					{
						0x40000000, 0x20000000, 0x10000000, 0x08000000, 0x04000000,
                        0x02000000, 0x01000000, 0x00100000, 0x00080000, 0x00040000,
						0x00020000, 0x00010000
					};
                msg = "";
                fuze1 = "";
                // The low byte and bits 8-11 are taken separately; the suffix is printed only when
                // the low byte is non-zero, so 0x00000300 contributes nothing here.
                msgval = (error & (0x000000ff));
                fuze1val = (error & (0x00000f00)) >> 8;
                if (msgval != 0)
                {
                    // The suffix is written in decimal, so 0x00000C2A gives "2A.12"; a zero suffix
                    // is left off, so 0x0000002A gives just "2A".
                    if (fuze1val == 0)
                        msg = String.Format("{0}", msgval.ToString("X2"));
                    else
                        msg = String.Format("{0}.{1}", msgval.ToString("X2"), fuze1val.ToString());
                }
                // msgval is reused for the upper half; each matched tag clears its bit, so
                // whatever remains afterwards is exactly the set of untagged bits.
                msgval = (error & (0xffff0000));
                if (msgval != 0)
                {
                    // Tags are emitted in array order, highest bit first, and joined by commas
                    // without spaces.
                    for (i = 0; i < arr.Length; i++)
                    {
                        if ((msgval & arr[i]) != 0)
                        {
                            if (!fuze1.Equals(""))
                                fuze1 += ",";
                            fuze1 += arr1[i];
                            msgval &= ~(arr[i]);
                        }
                    }
                    // Untagged bits are appended as one 8-digit hex mask after the tags; for
                    // example, 0x80010000 gives "K,0x80000000".
                    if (msgval != 0)
                    {
                        ERR = String.Format("0x{0}", msgval.ToString("X8"));
                        if (fuze1 != "")
                            fuze1 += ",";
                        fuze1 += ERR;
                    }
                    // The low-byte code comes before the tags; when the low byte was zero, the
                    // tags stand alone with no leading comma.
                    if (msg != "")
                        msg += "," + fuze1;
                    else
                        msg = fuze1;
                }
                // A word with nothing printable in bits 0-7 and 16-31 shows the localized
                // BrilatoDevice_Values_None text instead of an empty string.
                if (msg.Equals(""))
                    msg = StringProvider.GetString("BrilatoDevice_Values_None");
            }
            catch (Exception)
            {
            }
            // If anything in the try block throws, msg is returned as it was built up to that
            // point, which may be empty.
            return (msg);
        }
    }
}
