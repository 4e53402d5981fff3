// Stand-in for Spire.Doc (not served here): paragraphs, text runs, pictures and legacy text form
// fields over DocumentFormat.OpenXml, written from the project's callers. Sizes are in points.
using System.Drawing;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using Spire.Doc.Collections;
using Spire.Doc.Fields;
using Spire.Doc.Formatting;
using Spire.Doc.Interface;
using W = DocumentFormat.OpenXml.Wordprocessing;
using DW = DocumentFormat.OpenXml.Drawing.Wordprocessing;
using A = DocumentFormat.OpenXml.Drawing;

namespace Spire.Doc.Documents
{
    /// <summary>
    /// Spire.Doc's DocumentObjectType names many more kinds of object; only these five exist here.
    /// </summary>
    public enum DocumentObjectType { Paragraph, TextRange, Picture, Table, FormField }

    /// <summary>
    /// Spire.Doc's BorderStyle has many more styles, such as Double and Dot; here there are three,
    /// and Border.BorderType reads any other stored style as None.
    /// </summary>
    public enum BorderStyle { None, Single, Thick }

    public class Paragraph : DocumentObject, IParagraph
    {
        internal Paragraph(W.Paragraph element) : base(element, DocumentObjectType.Paragraph) { ParagraphElement = element; }

        internal W.Paragraph ParagraphElement { get; }

        public string Text
        {
            get { return string.Concat(ParagraphElement.Descendants<W.Text>().Select(t => t.Text)); }
            set
            {
                foreach (W.Run run in ParagraphElement.Elements<W.Run>().ToList()) run.Remove();
                if (!string.IsNullOrEmpty(value)) AppendText(value);
            }
        }

        public TextRange AppendText(string text)
        {
            var run = new W.Run(new W.RunProperties(), new W.Text(text ?? "") { Space = SpaceProcessingModeValues.Preserve });
            ParagraphElement.AppendChild(run);
            return new TextRange(run);
        }

        /// <summary>The paragraph's runs: pictures and text ranges.</summary>
        public DocumentObjectCollection ChildObjects => new DocumentObjectCollection(ParagraphElement.Elements<W.Run>()
            .Select(r => r.Descendants<W.Drawing>().Any() ? (DocumentObject)new DocPicture(r) : new TextRange(r)));
    }
}

namespace Spire.Doc.Formatting
{
    public class CharacterFormat
    {
        private readonly W.Run run;
        internal CharacterFormat(W.Run run) { this.run = run; }

        private W.RunProperties Props => run.RunProperties ?? run.PrependChild(new W.RunProperties());

        public float FontSize
        {
            get { return float.Parse(Props.FontSize?.Val?.Value ?? "20") / 2f; }
            set
            {
                string half = ((int)(value * 2)).ToString();
                Props.FontSize = new W.FontSize { Val = half };
                Props.FontSizeComplexScript = new W.FontSizeComplexScript { Val = half };
            }
        }

        public string FontName
        {
            get { return Props.RunFonts?.Ascii?.Value; }
            set { Props.RunFonts = new W.RunFonts { Ascii = value, HighAnsi = value, EastAsia = value, ComplexScript = value }; }
        }

        public bool Bold
        {
            get { return Props.Bold != null && (Props.Bold.Val == null || Props.Bold.Val.Value); }
            set { Props.Bold = value ? new W.Bold() : null; }
        }

        public Color TextColor
        {
            get { return Colors.Parse(Props.Color?.Val?.Value); }
            set { Props.Color = new W.Color { Val = Colors.Hex(value) }; }
        }
    }
}

namespace Spire.Doc.Fields
{
    public class TextRange : DocumentObject
    {
        internal TextRange(W.Run run) : base(run, Documents.DocumentObjectType.TextRange) { CharacterFormat = new CharacterFormat(run); }

        public CharacterFormat CharacterFormat { get; }
    }

    /// <summary>A picture run: its title, its size in points, and the image it shows.</summary>
    public class DocPicture : DocumentObject
    {
        private readonly W.Run run;
        internal DocPicture(W.Run run) : base(run, Documents.DocumentObjectType.Picture) { this.run = run; }

        private DW.Extent Extent => run.Descendants<DW.Extent>().First();

        public string Title => run.Descendants<DW.DocProperties>().FirstOrDefault()?.Title?.Value ?? "";

        public float Width
        {
            get { return Extent.Cx / 12700f; }
            set { SetSize((long)(value * 12700), Extent.Cy); }
        }

        public float Height
        {
            get { return Extent.Cy / 12700f; }
            set { SetSize(Extent.Cx, (long)(value * 12700)); }
        }

        private void SetSize(long cx, long cy)
        {
            Extent.Cx = cx;
            Extent.Cy = cy;
            foreach (A.Extents e in run.Descendants<A.Extents>()) { e.Cx = cx; e.Cy = cy; }
        }

        /// <summary>Shows the image file instead, at the image's own size (96 dpi).</summary>
        public void LoadImage(string fileName)
        {
            byte[] data = File.ReadAllBytes(fileName);
            OpenXmlPart host = ((OpenXmlPartRootElement)run.Ancestors().Last()).OpenXmlPart;
            int width, height;
            string contentType;
            using (var image = System.Drawing.Image.FromStream(new MemoryStream(data)))
            {
                width = image.Width;
                height = image.Height;
                contentType = image.RawFormat.Equals(System.Drawing.Imaging.ImageFormat.Jpeg) ? "image/jpeg"
                    : image.RawFormat.Equals(System.Drawing.Imaging.ImageFormat.Gif) ? "image/gif"
                    : image.RawFormat.Equals(System.Drawing.Imaging.ImageFormat.Bmp) ? "image/bmp" : "image/png";
            }
            ImagePart part = host is HeaderPart hp ? hp.AddImagePart(contentType) : ((MainDocumentPart)host).AddImagePart(contentType);
            using (var ms = new MemoryStream(data)) part.FeedData(ms);
            run.Descendants<A.Blip>().First().Embed = host.GetIdOfPart(part);
            SetSize(width * 9525L, height * 9525L);
        }
    }

    /// <summary>A legacy form field: the field's begin mark, with its name and its result text.</summary>
    public class FormField : DocumentObject
    {
        private readonly W.FieldChar begin;
        internal FormField(W.FieldChar begin) : base(begin, Documents.DocumentObjectType.FormField) { this.begin = begin; }

        public string Name => begin.FormFieldData.GetFirstChild<W.FormFieldName>()?.Val?.Value ?? "";

        public FieldType Type
        {
            get
            {
                W.FormFieldData data = begin.FormFieldData;
                if (data.GetFirstChild<W.TextInput>() != null) return FieldType.FieldFormTextInput;
                if (data.GetFirstChild<W.CheckBox>() != null) return FieldType.FieldFormCheckBox;
                if (data.GetFirstChild<W.DropDownListFormField>() != null) return FieldType.FieldFormDropDown;
                return FieldType.FieldNone;
            }
        }

        private static bool Is(W.Run run, W.FieldCharValues type)
        {
            return run.Elements<W.FieldChar>().Any(f => f.FieldCharType?.Value == type);
        }

        /// <summary>The runs between the field's separate and end marks in its paragraph.</summary>
        private System.Collections.Generic.List<W.Run> ResultRuns(out W.Run separate)
        {
            var beginRun = (W.Run)begin.Parent;
            var after = beginRun.ElementsAfter().OfType<W.Run>().TakeWhile(r => !Is(r, W.FieldCharValues.End)).ToList();
            W.Run mark = after.FirstOrDefault(r => Is(r, W.FieldCharValues.Separate));
            separate = mark;
            return mark == null ? new System.Collections.Generic.List<W.Run>() : after.SkipWhile(r => r != mark).Skip(1).ToList();
        }

        public string Text
        {
            get { return string.Concat(ResultRuns(out _).SelectMany(r => r.Elements<W.Text>()).Select(t => t.Text)); }
            set
            {
                var runs = ResultRuns(out W.Run separate);
                if (separate == null) return;
                OpenXmlElement format = (runs.FirstOrDefault()?.RunProperties ?? ((W.Run)begin.Parent).RunProperties)?.CloneNode(true);
                foreach (W.Run r in runs) r.Remove();
                // a line break in the text ("\r" or "\n") becomes a line break in the document
                var run = new W.Run((value ?? "").Replace("\r\n", "\n").Split('\r', '\n').SelectMany((line, i) =>
                    i == 0 ? new OpenXmlElement[] { new W.Text(line) { Space = SpaceProcessingModeValues.Preserve } }
                    : new OpenXmlElement[] { new W.Break(), new W.Text(line) { Space = SpaceProcessingModeValues.Preserve } }));
                if (format != null) run.PrependChild(format);
                separate.InsertAfterSelf(run);
            }
        }
    }
}
