using System;

namespace GalvoVio.DB
{
    /// <summary>
    /// Record of flowmeter database fields. Each value field (m_Calibr, m_Comment, m_Length and so
    /// on) has a matching m_b flag that says whether that value is to be used. The _e strings hold
    /// descriptions kept beside their coded values, for example m_Tempclass_e beside m_TempClass.
    /// m_Packed and m_Shipped are bool values in their own right and are separate from the flags
    /// m_bPacked and m_bShipped. Every member is a public field, so nothing keeps a flag and its
    /// value in step.
    /// </summary>
    public class DBFlowmeterFields
    {
        /// <summary>
        /// Задает - содержать ссылку на объект по калибровке или нет
        /// </summary>
        public bool m_bCalibr;
        /// <summary>
        /// Задает - содержать ссылку на объект по поверке или нет
        /// </summary>
        public bool m_bVerified;
        /// <summary>
        /// Задает - содержать признак упакованности или нет
        /// </summary>
        public bool m_bPacked;
        /// <summary>
        /// Задает - содержать признак отгрузки или нет
        /// </summary>
        public bool m_bShipped;
        /// <summary>
        /// Задает - содержать местоположение или нет
        /// </summary>
        public bool m_bLocation;
        /// <summary>
        /// Задает - содержать комментарий или нет
        /// </summary>
        public bool m_bComment;
        /// <summary>
        /// Задает - содержаитьдату производства или нет
        /// </summary>
        public bool m_bProduced;
        /// <summary>
        /// Задает - содержать тип измерительного участка или нет
        /// </summary>
        public bool m_bChannelType;
        /// <summary>
        /// Задает - содержать класс температуры жидкости или нет
        /// </summary>
        public bool m_bTempClass;
        /// <summary>
        /// Задает - содержать максимальное давление или нет
        /// </summary>
        public bool m_bPMax;
        /// <summary>
        /// Задает - содержать защиту от пыли и влаг или нет
        /// </summary>
        public bool m_bProtection;
        /// <summary>
        /// Задает - содержать тип материала электродов или нет
        /// </summary>
        public bool m_bElectrode;
        /// <summary>
        /// Задает - содержать тип перехода или нет
        /// </summary>
        public bool m_bHardName;
        /// <summary>
        /// Задает - содержать признак использования для технического обслуживания или нет
        /// </summary>
        public bool m_bService;
        /// <summary>
        /// Задает - содержать выделение тока, вызываемое электромагнитным или электрохимическим воздействием на электроды
        /// </summary>
        public bool m_bEml;
        /// <summary>
        /// Задает - содержать описание типа перехода или нет
        /// </summary>
        public bool m_bJoining_e;
        /// <summary>
        /// Задает - содержать область применения или нет
        /// </summary>
        public bool m_bPurpose_e;
        /// <summary>
        /// Задает - содержать описание магнитной системы или нет
        /// </summary>
        public bool m_bMagnsys_e;
        /// <summary>
        /// Задает - содержать описание модификации или нет
        /// </summary>
        public bool m_bModification_e;
        /// <summary>
        /// Задает - содержать описание класса температуры жидкости или нет
        /// </summary>
        public bool m_bTempclass_e;
        /// <summary>
        /// Задает - содержать описание максимального давления или нет
        /// </summary>
        public bool m_bPmax_e;
        /// <summary>
        /// Задает - содержать описание защиты от пыли и влаги или нет
        /// </summary>
        public bool m_bProtection_e;
        /// <summary>
        /// Задает - содержать описание типа материала электродов или нет
        /// </summary>
        public bool m_bElectrode_e;
        /// <summary>
        /// Задает - содержать описание типа выходного сигнала или нет
        /// </summary>
        public bool m_bInterface_e;
        /// <summary>
        /// Задает - содержать описание типа производителя или нет
        /// </summary>
        public bool m_bManufacturer_e;
        /// <summary>
        /// Задает - содержать длину трубы (расчетную) или нет
        /// </summary>
        public bool m_bLength;
        /// <summary>
        /// Задает - содержать описание регистра состояний или нет
        /// </summary>
        public bool m_bStateRegister_e;
        /// <summary>
        /// Задает - содержать описание бокса или нет
        /// </summary>
        public bool m_bPackage_e;
        /// <summary>
        /// Задает - код калибровки
        /// </summary>
        public int m_Calibr;
        /// <summary>
        /// Задает - код поверки
        /// </summary>
        public int m_Verified;
        /// <summary>
        /// Задает - признак, лежит ли расходомер в коробке
        /// </summary>
        public bool m_Packed;
        /// <summary>
        /// Задает - признак, отгружен ли расходомер
        /// </summary>
        public bool m_Shipped;
        /// <summary>
        /// Задает - местоположение расходомера
        /// </summary>
        public int m_Location;
        /// <summary>
        /// Задает - комментарий
        /// </summary>
        public string m_Comment;
        /// <summary>
        /// Задает - дату производства расходомера
        /// </summary>
        public DateTime m_Produced;
        /// <summary>
        /// Задает - дату поверки расходомера
        /// </summary>
        public DateTime m_VerifyDate;
        /// <summary>
        /// Задает - тип измерительного канала
        /// </summary>
        public uint m_ChannelType;
        /// <summary>
        /// Задает - класс температуры жидкости
        /// </summary>
        public uint m_TempClass;
        /// <summary>
        /// Задает - максимальное давление
        /// </summary>
        public uint m_PMax;
        /// <summary>
        /// Задает - защиту от пыли и влаги
        /// </summary>
        public uint m_Protection;
        /// <summary>
        /// Задает - тип материала электродов
        /// </summary>
        public uint m_Electrode;
        /// <summary>
        /// Задает - тип перехода
        /// </summary>
        public string m_HardName;
        /// <summary>
        /// Задает - тип производственного использования
        /// </summary>
        public uint m_Service;
        /// <summary>
        /// Задает - выделение тока, вызываемое электромагнитным или электрохимическим воздействием на электроды
        /// </summary>
        public uint m_Eml;
        /// <summary>
        /// Задает - описание типа перехода
        /// </summary>
        public string m_Joining_e;
        /// <summary>
        /// Задает - область применения
        /// </summary>
        public string m_Purpose_e;
        /// <summary>
        /// Задает - описание магнитной системы
        /// </summary>
        public string m_Magnsys_e;
        /// <summary>
        /// Задает - описание типа модификации
        /// </summary>
        public string m_Modification_e;
        /// <summary>
        /// Задает - описание класса температуры жидкости
        /// </summary>
        public string m_Tempclass_e;
        /// <summary>
        /// Задает - описание максимального давления
        /// </summary>
        public string m_Pmax_e;
        /// <summary>
        /// Задает - описание защиты от пыли и влаги
        /// </summary>
        public string m_Protection_e;
        /// <summary>
        /// Задает - описание типа материала электродов
        /// </summary>
        public string m_Electrode_e;
        /// <summary>
        /// Задает - описание типа выходного сигнала
        /// </summary>
        public string m_Interface_e;
        /// <summary>
        /// Задает - описание типа производителя
        /// </summary>
        public string m_Manufacturer_e;
        /// <summary>
        /// Задает - длину трубы (расчетную)
        /// </summary>
        public int m_Length;
        /// <summary>
        /// Задает - описание регистра состояний
        /// </summary>
        public string m_StateRegister_e;
        /// <summary>
        /// Задает - описание бокса
        /// </summary>
        public string m_Package_e;

        /// <summary>
        /// Конструктор
        /// </summary>
        public DBFlowmeterFields()
        {
            // Every instance starts through SetDefaults, so a new record and one reset later have
            // the same flag state.
            SetDefaults();
        }

        /// <summary>
        /// Сборос настроек к умолчательным
        /// </summary>
        public void SetDefaults()
        {
            // Only flags are assigned here, and only to constants, so calling this again is
            // harmless. Value fields keep whatever was last assigned to them. On a fresh instance
            // they hold the language defaults: null strings, zero numbers, and DateTime.MinValue
            // for m_Produced and m_VerifyDate. A reader that takes a value without checking its
            // flag can therefore get null or zero.
            this.m_bCalibr = false;
            this.m_bVerified = false;
            this.m_bPacked = false;
            this.m_bShipped = false;
            this.m_bLocation = false;
            this.m_bComment = false;
            this.m_bProduced = false;
            this.m_bChannelType = false;
            this.m_bTempClass = false;
            this.m_bPMax = false;
            this.m_bProtection = false;
            this.m_bElectrode = false;
            this.m_bHardName = false;
            this.m_bService = false;
            this.m_bEml = false;
            // From here on the flags cover the _e description strings.
            this.m_bJoining_e = false;
            this.m_bPurpose_e = false;
            this.m_bMagnsys_e = false;
            this.m_bModification_e = false;
            this.m_bTempclass_e = false;
            this.m_bPmax_e = false;
            this.m_bProtection_e = false;
            this.m_bElectrode_e = false;
            this.m_bInterface_e = false;
            this.m_bManufacturer_e = false;
            // m_bLength sits among the description flags but governs m_Length, which is an int and
            // not a description.
            this.m_bLength = false;
            this.m_bStateRegister_e = false;
            this.m_bPackage_e = false;
        }
    }
}
