using System;
using System.Collections.Generic;
using System.Globalization;

namespace Sellano.CodianRemoteManagement
{
    /// <summary>
    /// One named XML-RPC value. Scalars are held as preformatted text in Value; ArrayType and
    /// StructType use Array for their children.
    /// </summary>
    public class XmlRpcMember
    {
        #region Constructors
        /// <summary>
        /// Create a XmlRpcMember designated as an Integer.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="value"></param>
        public XmlRpcMember(String name, int value)
            : this(name, RpcType.IntType, value.ToString(CultureInfo.InvariantCulture))
        {
        }

        /// <summary>
        /// Create a XmlRpcMember designated as a Boolean.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="value"></param>
        public XmlRpcMember(String name, bool value)
            : this(name, RpcType.BoolType, value ? "1" : "0")
        {
        }

        /// <summary>
        /// Create a XmlRpcMember designated as a String.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="value"></param>
        public XmlRpcMember(String name, String value)
            : this(name, RpcType.StringType, value)
        {
        }

        /// <summary>
        /// Create a XmlRpcMember designated as a Double.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="value"></param>
        public XmlRpcMember(String name, Double value)
            : this(name, RpcType.DoubleType, value.ToString(CultureInfo.InvariantCulture))
        {
        }
        #endregion

        #region XMl Rpc Data Types
        public enum RpcType
        {
            /// <summary>
            /// None is the default enum value, and serializing a member of this type throws
            /// UndefinedTypeException.
            /// </summary>
            None,
            IntType,
            BoolType,
            StringType,
            DoubleType,
            DateTimeType,
            /// <summary>
            /// For these two types Value is ignored and the children in Array are serialized
            /// instead.
            /// </summary>
            ArrayType,
            StructType,
        }
        #endregion

        /// <summary>
        /// For ArrayType and StructType members, whose children go in Array.
        /// </summary>
        public XmlRpcMember(String name, RpcType type)
            : this(name, type, "")
        {
        }

        private String _name = "";
        private RpcType _type;
        private String _value = "";

        /// <summary>
        /// The typed constructors pass their value here already converted. Ints and doubles use the
        /// invariant culture, so 2.5 becomes "2.5" whatever the thread culture is, and booleans
        /// become "1" or "0".
        /// </summary>
        public XmlRpcMember(String name, RpcType type, String value)
        {
            _name = name;
            _type = type;
            _value = value;
            // Array starts null, so a list must be assigned before an ArrayType or StructType
            // member is serialized, or its element is written empty.
            Array = null;
        }

        /// <summary>
        /// The name of this member.
        /// </summary>
        public String Name
        {
            get { return _name; }
            set { _name = value; }
        }

        /// <summary>
        /// Type of this XmlRpc member.
        /// </summary>
        public RpcType Type
        {
            get { return _type; }
            set { _type = value; }
        }

        /// <summary>
        /// Value of this XmlRpc member
        /// </summary>
        public String Value
        {
            get { return _value; }
            set { _value = value; }
        }

        /// <summary>
        /// A List of XmlRpcMembers in this array.
        /// </summary>
        public List<XmlRpcMember> Array { get; set; }
    }
}
