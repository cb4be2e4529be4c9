/*
 * Holds a resolution text and a knowledge base article reference as read-only values, set once
 * through the constructor.
 */
namespace Obrotro.MSILogAnalyzer
{
    public class TroubleshootInfo
    {
        private readonly string _resolutionText;
        private readonly string _kbArticle;
        public string Resolution
        {
            get
            {
                return _resolutionText;
            }
        }
        public string KBArticle
        {
            get
            {
                return _kbArticle;
            }
        }
        /// <summary>
        /// Leaves both values null.
        /// </summary>
        public TroubleshootInfo() { }
        public TroubleshootInfo(string resolutionText, string kbArticle)
        {
            _resolutionText = resolutionText;
            _kbArticle = kbArticle;
        }
    }
}
