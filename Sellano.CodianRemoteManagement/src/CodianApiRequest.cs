/*
 * Builds an XML-RPC methodCall document from a method name and a list of named, typed members.
 * Callers set the method name, add members through the AddParam overloads, then call
 * SerializeToXml. SerializeToXml puts all members in one struct inside a single param and returns
 * the XML as a string. Nested arrays and structs are written by ConstructXmlMemberList recursing
 * into each member's Array list.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace Sellano.CodianRemoteManagement
{
    public class CodianApiRequest
    {

        /// <summary>
        /// Members written into the struct, in insertion order; the constructor creates it empty,
        /// but the RequestParams setter can replace it, even with null.
        /// </summary>
        private List<XmlRpcMember> _requestParams;

        /// <summary>
        /// Default Contructor.
        /// </summary>
        public CodianApiRequest()
            : this("")
        {
        }

        private String _methodName = "";
        public CodianApiRequest(String methodName)
        {
            _methodName = methodName;
            _requestParams = new List<XmlRpcMember>();
        }


        public String MethodName
        {
            get { return _methodName; }
            set { _methodName = value; }
        }

        public List<XmlRpcMember> RequestParams
        {
            get { return _requestParams; }
            set { _requestParams = value; }
        }

        /// <summary>
        /// Each overload appends one member; XmlRpcMember converts int and double with the
        /// invariant culture and bool to 1 or 0, so AddParam("x", 2.5) stores "2.5" whatever the
        /// thread culture.
        /// </summary>
        public void AddParam(String name, int value)
        {
            _requestParams.Add(new XmlRpcMember(name, value));
        }

        public void AddParam(String name, bool value)
        {
            _requestParams.Add(new XmlRpcMember(name, value));
        }

        public void AddParam(String name, String value)
        {
            _requestParams.Add(new XmlRpcMember(name, value));
        }

        public void AddParam(String name, double value)
        {
            _requestParams.Add(new XmlRpcMember(name, value));
        }

        /// <summary>
        /// The only way to add array, struct or dateTime members, since no typed overload creates
        /// them.
        /// </summary>
        public void AddParam(XmlRpcMember reqParam)
        {
            _requestParams.Add(reqParam);
        }

        /// <summary>
        /// Create an XML representation of the Xml RPC request.
        /// </summary>
        /// <returns></returns>
        public String SerializeToXml()
        {

            // Two members username and password give methodCall/params/param/value/struct holding
            // two member elements; with no members the struct is left empty.
            XmlDocument xmlDoc = new XmlDocument();

            // Create eltments for the base structure of an XML RPC methodCall.
            XmlElement eltMethodCall = xmlDoc.CreateElement("methodCall");
            xmlDoc.AppendChild(eltMethodCall);

            xmlDoc.CreateXmlDeclaration("1.0", "UTF-8", null);

            XmlElement eltMethodName = xmlDoc.CreateElement("methodName");
            eltMethodName.AppendChild(xmlDoc.CreateTextNode(_methodName));
            eltMethodCall.AppendChild(eltMethodName);

            XmlElement eltParameters = xmlDoc.CreateElement("params");
            eltMethodCall.AppendChild(eltParameters);

            XmlElement eltParam = xmlDoc.CreateElement("param");
            eltParameters.AppendChild(eltParam);

            XmlElement eltParamValue = xmlDoc.CreateElement("value");
            eltParam.AppendChild(eltParamValue);

            XmlElement eltStruct = xmlDoc.CreateElement("struct");
            eltParamValue.AppendChild(eltStruct);

            // A RequestParams set to null leaves the struct empty instead of failing.
            if (null != _requestParams)
            {
                /* Build a member node.
                 * 
                 * <member>
                 *   <name>username</name>
                 *   <value><string>admin</string></value>
                 * </member>
                 * 
                 */
                ConstructXmlMemberList(ref xmlDoc, ref eltStruct, _requestParams);
            }

            return xmlDoc.OuterXml;
        }

        /// <summary>
        /// Appends one member element per item, each with a name and a value holding a typed child;
        /// array and struct items recurse on their Array list. A NullReferenceException, such as
        /// from a null item or a null Array, is caught and printed, keeping the members already
        /// written; an outer call then carries on with the next sibling.
        /// </summary>
        private void ConstructXmlMemberList(ref XmlDocument doc
                    , ref XmlElement eltStruct, IEnumerable<XmlRpcMember> memberList)
        {
            try
            {
                foreach (XmlRpcMember param in memberList)
                {
                    XmlElement eltMember = doc.CreateElement("member");
                    eltStruct.AppendChild(eltMember);

                    XmlElement eltName = doc.CreateElement("name");
                    eltName.AppendChild(doc.CreateTextNode(param.Name));
                    eltMember.AppendChild(eltName);

                    XmlElement eltValue = doc.CreateElement("value");
                    eltMember.AppendChild(eltValue);

                    String type;
                    XmlElement eltType;
                    switch (param.Type)
                    {
                        case (XmlRpcMember.RpcType.IntType):
                            type = "int";
                            break;

                        case (XmlRpcMember.RpcType.BoolType):
                            type = "boolean";
                            break;

                        case (XmlRpcMember.RpcType.StringType):
                            type = "string";
                            break;

                        case (XmlRpcMember.RpcType.DoubleType):
                            type = "double";
                            break;

                        case (XmlRpcMember.RpcType.DateTimeType):
                            type = "dateTime.iso8601";
                            break;

                        case (XmlRpcMember.RpcType.ArrayType):
                            type = "array";
                            {
                                eltType = doc.CreateElement(type);
                                XmlElement eltData = doc.CreateElement("data");
                                eltType.AppendChild(eltData);
                                // Scratch container: the recursive call wraps each item in
                                // member/name/value, and the loop below moves only each item's
                                // value element (the member's last child) under data, dropping
                                // item names, so [1, 2] becomes data with two value/int elements.
                                XmlElement eltItems = doc.CreateElement("data");
                                ConstructXmlMemberList(ref doc, ref eltItems, param.Array);
                                // RemoveChild detaches the member before its value is moved, so
                                // the loop ends once the scratch element is empty.
                                while (eltItems.FirstChild != null)
                                {
                                    XmlNode eltItem = eltItems.RemoveChild(eltItems.FirstChild);
                                    eltData.AppendChild(eltItem.LastChild);
                                }
                                eltValue.AppendChild(eltType);
                            }

                            break;

                        case (XmlRpcMember.RpcType.StructType):
                            type = "struct";
                            {
                                eltType = doc.CreateElement(type);
                                ConstructXmlMemberList(ref doc, ref eltType, param.Array);
                                eltValue.AppendChild(eltType);
                            }
                            break;

                        default:
                        case (XmlRpcMember.RpcType.None):
                            // Not handled by the catch below, so it leaves SerializeToXml and no
                            // XML is returned.
                            throw new UndefinedTypeException("UndefinedTypeException: Untyped parameter");
                    }

                    // For non-array and non-struct elements, add the value element and text node.
                    if (param.Type != XmlRpcMember.RpcType.ArrayType && param.Type != XmlRpcMember.RpcType.StructType)
                    {
                        eltType = doc.CreateElement(type);
                        eltType.AppendChild(doc.CreateTextNode(param.Value));
                        eltValue.AppendChild(eltType);
                    }

                }
            }
            catch (System.NullReferenceException nex)
            {
                System.Console.WriteLine("CodianApiRequest.ConstructXmlMemberList() caught a NullReferenceException");
                System.Console.WriteLine(nex.Message);
            }
        }
    }

    /// <summary>
    /// Raised for a member typed None or with an unhandled type; it sets HelpLink and Source to
    /// fixed text.
    /// </summary>
    public sealed class UndefinedTypeException : ApplicationException
    {
        public UndefinedTypeException(String message)
            : base(message)
        {
            HelpLink = "See the Readme.txt file";
            Source = "VideoACD CodianApiRequest class";
        }
    }
}
