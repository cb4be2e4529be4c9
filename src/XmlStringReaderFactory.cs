namespace Obrotro.MSILogAnalyzer
{
    using System.IO;
    using System.Xml;

    /// <summary>
    /// Reads XML held in a string, such as the schema kept in the resources.
    /// </summary>
    public class XmlStringReaderFactory : IXmlReaderFactory
    {
        private readonly string mXml;

        public XmlStringReaderFactory(string xml)
        {
            mXml = xml;
        }

        public XmlReader Create()
        {
            return XmlReader.Create(new StringReader(mXml));
        }
    }
}
