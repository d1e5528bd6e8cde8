// Stand-in for iText 7, which is not served. The print classes import these three namespaces
// and call nothing in them; PDF work is done by PdfPig (LanviLor.Generate).
namespace iText.Kernel.Font
{
}

namespace iText.Kernel.Pdf
{
}

namespace iText.Kernel.Pdf.Canvas.Draw
{
}
