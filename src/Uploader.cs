/*
 * Delegate type that takes JSON data as a string and returns a string.
 */
namespace Obrotro.MSILogAnalyzer
{
    public delegate string Uploader(string jsonData);
}
