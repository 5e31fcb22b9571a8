/*
 * Holds one link record as public fields, built either empty or from a URL with every other field
 * defaulted.
 */
namespace LinkDust
{
    /// <summary>
    /// 反向链接
    /// </summary>
    public class Backlink
    {
        public string url;
        public bool state;
        public string title;
        public int PR;
        public string backUrl;
        public string backTitle;
        public string backPosition;
        public int outLinkCount;

        /// <summary>
        /// Leaves all string fields null, unlike the URL constructor.
        /// </summary>
        public Backlink()
        {
           
        }

        /// <summary>
        /// Sets the other strings to empty rather than null, state to false and counts to zero.
        /// </summary>
        public Backlink(string url)
        {
            this.url = url;
            this.state = false;
            this.title = "";
            this.PR = 0;
            this.backUrl = "";
            this.backTitle = "";
            this.backPosition = "";
            this.outLinkCount = 0;
        }
    }
}
