// Replacement for Spire.Pdf (PdfDocument, PdfPageBase and the page list) used by
// 001_solvaZa/src/machine/ManFile.cs, over PdfPig: the file is read into memory, so no handle
// stays open on it.
using System.IO;
using UglyToad.PdfPig.Content;

namespace Spire.Pdf
{
    public class PdfDocument
    {
        public PdfPageCollection Pages { get; private set; }

        public void LoadFromFile(string fileName)
        {
            Pages = new PdfPageCollection(UglyToad.PdfPig.PdfDocument.Open(File.ReadAllBytes(fileName)));
        }
    }

    public class PdfPageCollection
    {
        private UglyToad.PdfPig.PdfDocument doc;

        public PdfPageCollection(UglyToad.PdfPig.PdfDocument edoc)
        {
            doc = edoc;
        }

        public int Count { get { return doc.NumberOfPages; } }

        /// <summary>
        /// Pages are numbered from 0.
        /// </summary>
        public PdfPageBase this[int index] { get { return new PdfPageBase(doc.GetPage(index + 1)); } }
    }

    public class PdfPageBase
    {
        internal Page page;

        public PdfPageBase(Page epage)
        {
            page = epage;
        }
    }
}
