// Stand-in for Spire.Doc (neither Spire.Doc nor FreeSpire.Doc is served here), over
// DocumentFormat.OpenXml: only the members that the project's files call, written from those
// callers. It reads and writes .docx only: a FileFormat.Doc argument is accepted, but the content
// loaded or saved is still .docx.
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml.Packaging;
using Spire.Doc.Collections;
using Spire.Doc.Documents;
using Spire.Doc.Interface;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace Spire.Doc
{
    /// <summary>
    /// Spire.Doc's FileFormat has many more formats, such as Rtf and Html; only these three exist
    /// here.
    /// </summary>
    public enum FileFormat { Doc, Docx, Auto }

    /// <summary>
    /// Spire.Doc's FieldType covers every kind of Word field, while this one holds only the three
    /// legacy form field kinds and FieldNone.
    /// </summary>
    public enum FieldType { FieldFormTextInput, FieldFormCheckBox, FieldFormDropDown, FieldNone }

    public enum TableRowHeightType { AtLeast, Exactly, Auto }

    public class BuiltinDocumentProperties
    {
        public bool FormFieldShading { get; set; }
    }

    public class Document
    {
        private MemoryStream content;

        public Document()
        {
            Properties = new BuiltinDocumentProperties();
            content = new MemoryStream();
            using (var doc = WordprocessingDocument.Create(content, DocumentFormat.OpenXml.WordprocessingDocumentType.Document))
            {
                doc.AddMainDocumentPart().Document = new W.Document(new W.Body(new W.SectionProperties()));
            }
            Open();
        }

        internal WordprocessingDocument Package { get; private set; }

        public BuiltinDocumentProperties Properties { get; }

        public SectionCollection Sections { get; private set; }

        public void LoadFromStream(Stream stream, FileFormat fileFormat)
        {
            Package.Dispose();
            content = new MemoryStream();
            stream.CopyTo(content);
            Open();
        }

        private void Open()
        {
            Package = WordprocessingDocument.Open(content, true);
            // The whole body becomes one Section here, whereas Spire.Doc gives one Section for
            // each section of the document.
            Sections = new SectionCollection(new[] { new Section(this, Package.MainDocumentPart.Document.Body) });
        }

        public void SaveToStream(Stream stream, FileFormat fileFormat)
        {
            W.Settings settings = Package.MainDocumentPart.DocumentSettingsPart?.Settings;
            if (settings != null && !Properties.FormFieldShading && settings.GetFirstChild<W.DoNotShadeFormData>() == null)
                settings.AppendChild(new W.DoNotShadeFormData());
            WriteMerges(Package.MainDocumentPart.Document.Body);
            Package.Save();
            content.Position = 0;
            content.CopyTo(stream);
        }

        /// <summary>
        /// Writes horizontally merged cells as one cell spanning the grid columns of the merged
        /// ones, the form every reader understands.
        /// </summary>
        private static void WriteMerges(W.Body body)
        {
            foreach (W.TableCell first in body.Descendants<W.TableCell>().Where(c => c.TableCellProperties?.HorizontalMerge?.Val?.Value == W.MergedCellValues.Restart).ToList())
            {
                var rest = first.ElementsAfter().OfType<W.TableCell>().TakeWhile(c => c.TableCellProperties?.HorizontalMerge?.Val?.Value == W.MergedCellValues.Continue).ToList();
                W.TableCellProperties props = first.TableCellProperties;
                int width = new[] { first }.Concat(rest).Sum(c => int.TryParse(c.TableCellProperties.TableCellWidth?.Width?.Value, out int w) ? w : 0);
                if (width > 0) props.TableCellWidth = new W.TableCellWidth { Width = width.ToString(), Type = W.TableWidthUnitValues.Dxa };
                props.GridSpan = new W.GridSpan { Val = rest.Count + 1 };
                props.HorizontalMerge = null;
                foreach (W.TableCell c in rest) c.Remove();
            }
        }

        public void SaveToFile(string fileName)
        {
            using (FileStream file = File.Create(fileName)) SaveToStream(file, FileFormat.Docx);
        }

        public void SaveToFile(string fileName, FileFormat fileFormat)
        {
            SaveToFile(fileName);
        }
    }

    public class Section
    {
        internal Section(Document document, W.Body body)
        {
            Document = document;
            Body = new Body(body);
            HeadersFooters = new HeadersFooters(document, body);
        }

        internal Document Document { get; }

        public Body Body { get; }

        public HeadersFooters HeadersFooters { get; }

        /// <summary>The tables at the top level of the section's body.</summary>
        public TableCollection Tables => new TableCollection(Body.Element.Elements<W.Table>().Select(t => (ITable)new Table(t)));
    }

    public class Body
    {
        internal Body(W.Body element) { Element = element; }

        internal W.Body Element { get; }

        /// <summary>The legacy form fields anywhere in the body, tables included.</summary>
        public FormFieldCollection FormFields => new FormFieldCollection(Element.Descendants<W.FieldChar>()
            .Where(f => f.FieldCharType?.Value == W.FieldCharValues.Begin && f.FormFieldData != null)
            .Select(f => new Fields.FormField(f)));
    }

    public class HeadersFooters
    {
        private readonly Document document;
        private readonly W.Body body;

        internal HeadersFooters(Document document, W.Body body) { this.document = document; this.body = body; }

        /// <summary>The section's default header (the first one when none is marked default).</summary>
        public HeaderFooter Header
        {
            get
            {
                var refs = body.Descendants<W.HeaderReference>().ToList();
                W.HeaderReference r = refs.FirstOrDefault(h => h.Type == null || h.Type.Value == W.HeaderFooterValues.Default) ?? refs.FirstOrDefault();
                if (r == null) return null;
                var part = (HeaderPart)document.Package.MainDocumentPart.GetPartById(r.Id);
                return new HeaderFooter(part.Header);
            }
        }
    }

    public class HeaderFooter
    {
        private readonly W.Header header;
        internal HeaderFooter(W.Header header) { this.header = header; }

        public IParagraph FirstParagraph
        {
            get
            {
                W.Paragraph p = header.Descendants<W.Paragraph>().FirstOrDefault();
                return p == null ? null : new Paragraph(p);
            }
        }
    }

    /// <summary>A part of the document that the callers walk: a paragraph's runs.</summary>
    public class DocumentObject
    {
        internal DocumentObject(DocumentFormat.OpenXml.OpenXmlElement element, DocumentObjectType type)
        {
            Element = element;
            DocumentObjectType = type;
        }

        internal DocumentFormat.OpenXml.OpenXmlElement Element { get; }

        public DocumentObjectType DocumentObjectType { get; }
    }
}
