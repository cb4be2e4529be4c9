/*
 * Contract for processing a raw command-line argument array.
 */
namespace Obrotro.MSILogAnalyzer
{
    public interface ICommandLine
    {
        void Process(string[] args);
    }
}
