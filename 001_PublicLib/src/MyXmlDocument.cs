/*
 * Parses XML from a file path or a string with external resolution disabled; ReadXmlFile remembers
 * the last non-empty path in __XmlFilePath, and SplitXmlTags shows the /template/head node's text
 * and markup in a message box.
 */
using System.IO;
using System.Xml;

namespace Public_Lib
{
    public class MyXmlDocument
    {
        private string __XmlFilePath = "";

        public MyXmlDocument()
        {
            __XmlFilePath = "";
        }
        public MyXmlDocument(string XmlFilePath)
        {
        }

        public string ReadXmlFile(string XmlFilePath = "")
        {
            // An empty or null argument reuses the stored path.
            if (!string.IsNullOrEmpty(XmlFilePath)) __XmlFilePath = XmlFilePath;

            if (!File.Exists(__XmlFilePath)) return "";

            XmlDocument XmlDoc = new XmlDocument();
            // A null resolver stops external entities or DTDs from being fetched.
            XmlDoc.XmlResolver = null;
            XmlDoc.Load(__XmlFilePath);

            return "";
        }

        public string SplitXmlTags(string XmlString)
        {
            if (XmlString == "") return "";

            XmlDocument XmlDoc = new XmlDocument();
            XmlDoc.XmlResolver = null;
            XmlDoc.LoadXml(XmlString);

            XmlNode __HeadNode = XmlDoc.SelectSingleNode("/template/head");
            // Returns empty when the root isn't template with a head child.
            if (__HeadNode == null) return "";

            System.Windows.Forms.MessageBox.Show("Innertxt: " + __HeadNode.InnerText + "\nInnerXml: " + __HeadNode.InnerXml);

            return "";
        }
    }
}
