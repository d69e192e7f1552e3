using System.Collections.Generic;

namespace RALBETOAccountingExport.Schema
{
    /// <summary>
    /// One booking: its header and its posting lines, handed to an export's Post.
    /// </summary>
    public class cPostingRecord
    {
        private readonly List<cPostingLine> m_Lines = new List<cPostingLine>();

        public cPostingHeader PostingHeader { get; set; }

        public int NoOfPostingLines
        {
            get { return m_Lines.Count; }
        }

        public cPostingLine AddPostingLine()
        {
            cPostingLine line = new cPostingLine();
            m_Lines.Add(line);
            return line;
        }

        public cPostingLine GetPostingLine(int index)
        {
            return m_Lines[index];
        }
    }
}
