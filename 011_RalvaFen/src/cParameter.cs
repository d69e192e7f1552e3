/*
 * Describes one command parameter by name, value, optional type and optional size; cCommand turns
 * it into a provider DbParameter.
 */
namespace RalvaFen
{
    public sealed class cParameter
    {
        public enum enDataType
        {
            /// <summary>
            /// Default, like a ParameterSize of 0, means the provider's own choice, which is what
            /// the constructors without those arguments give.
            /// </summary>
            Default, Text, Bool, Date, DateTime, Memo, Number, FloatingPointNumber, Binary, DateOLEDB
        }
        public string Parametername { get; set; }
        public object Parametervalue { get; set; }
        public int ParameterSize { get; set; }
        public enDataType DataType { get; set; }

        /// <summary>
        /// Name and value stay null until set.
        /// </summary>
        public cParameter ()
        {
            DataType = enDataType.Default;
        }


        public cParameter(string name, object value)
        {
            Parametername = name;
            Parametervalue = value;
            DataType = enDataType.Default;
        }

        public cParameter(string name, object value, enDataType datatype)
        {
            Parametername = name;
            Parametervalue = value;
            DataType = datatype;
        }

        public cParameter(string name, object value, enDataType datatype,int size)
        {
            Parametername = name;
            Parametervalue = value;
            DataType = datatype;
            ParameterSize = size;
        }
        
    }
}
