namespace GalvoVio
{
    /// <summary>
    /// One sample of the extra raw-data window: a raw ADC reading plus the graph marks.
    /// </summary>
    class ExtraRawDataSample : IRawSample<ExtraRawDataSample>
    {
        public int ADC;

        public bool Label1;
        public bool Label2;
        public bool NotValid;

        public void CopyFrom(ExtraRawDataSample src)
        {
            ADC = src.ADC;
            Label1 = src.Label1;
            Label2 = src.Label2;
            NotValid = src.NotValid;
        }
    }

    class ExtraRawData_DataPointArray : RawSampleArray<ExtraRawDataSample>
    {
    }
}
