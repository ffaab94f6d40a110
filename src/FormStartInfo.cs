using System.Collections.Generic;

namespace AndroidHtmlUi
{
    /// <summary>
    /// What Show hands the host, as JSON after "{StartHtmlUI}".
    /// </summary>
    public class FormStartInfo
    {
        public string Id { get; set; }
        public int PortOffset { get; set; }
        public string UiHtml { get; set; }
        public List<string> AssetsToLoad { get; set; } = new List<string>();
        public List<string> StyleToRun { get; set; } = new List<string>();
    }
}
