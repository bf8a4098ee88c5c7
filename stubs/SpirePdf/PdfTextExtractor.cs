// Replacement for Spire.Pdf.Texts (PdfTextExtractor, PdfTextExtractOptions) used by
// 001_solvaZa/src/machine/ManFile.cs: the page text in reading order, one line of the page a
// line, through PdfPig's ContentOrderTextExtractor.
using UglyToad.PdfPig.DocumentLayoutAnalysis.TextExtractor;

namespace Spire.Pdf.Texts
{
    public class PdfTextExtractOptions
    {
        /// <summary>
        /// All the text of the page is always extracted.
        /// </summary>
        public bool IsExtractAllText { get; set; }
    }

    public class PdfTextExtractor
    {
        private PdfPageBase page;

        public PdfTextExtractor(PdfPageBase epage)
        {
            page = epage;
        }

        public string ExtractText(PdfTextExtractOptions options)
        {
            return ContentOrderTextExtractor.GetText(page.page);
        }
    }
}
