/*
 * Holds one named string value with a public type tag; name and value start at the "---"
 * placeholder and can be set freely.
 */
using System;

namespace GalvoVio.Brilato
{
    class BrilatoDevice_StringParameter
    {
        public const String DEFAULT_NAME = "---";
        public const String DEFAULT_VALUE = "---";

        public String Name { get { return _name; } set { _name = value; } }
        public String Value { get { return _value; } set { _value = value; } }
        private String _name=DEFAULT_NAME;
        private String _value=DEFAULT_VALUE;
        private BrilatoDevice_ParamsDescr.Param.tPublicType _publicType;
        internal BrilatoDevice_ParamsDescr.Param.tPublicType PublicType{get{return _publicType;}set{_publicType=value;}}

        public BrilatoDevice_StringParameter()
        {
            // Without an argument the type defaults to tPublicType.Size.
            _publicType = BrilatoDevice_ParamsDescr.Param.tPublicType.Size;
            _name = DEFAULT_NAME;
            _value = DEFAULT_VALUE;
        }
        public BrilatoDevice_StringParameter(BrilatoDevice_ParamsDescr.Param.tPublicType param)
        {
            _publicType = param;
            _name = DEFAULT_NAME;
            _value = DEFAULT_VALUE;
        }
        /// <summary>
        /// Restores both strings to the placeholder but leaves PublicType unchanged.
        /// </summary>
        internal void ClearStrValues()
        {
            _name = DEFAULT_NAME;
            _value = DEFAULT_VALUE;
        }
    }
}
