/*
 * Object categories; Other, listed first, is the enum's zero default value.
 */
namespace Obrotro.MSILogAnalyzer
{
    public enum ObjectCategory
    {
        Other,
        StackTrace,
        File,
        Registry,
        Service,
        Machine,
        User
    }
}
