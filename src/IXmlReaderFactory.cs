/*
 * Abstracts XmlReader creation behind a parameterless factory method that callers can substitute.
 */
namespace Obrotro.MSILogAnalyzer
{
    using System.Xml;

    public interface IXmlReaderFactory
    {
        XmlReader Create();
    }
}
