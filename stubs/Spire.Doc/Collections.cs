// Stand-in for Spire.Doc (not served here): the collections that the project's files walk and
// index, written from those callers.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Spire.Doc.Fields;
using Spire.Doc.Interface;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace Spire.Doc.Collections
{
    public class DocumentCollection<T> : IEnumerable<T>
    {
        internal DocumentCollection(IEnumerable<T> items) { Items = items.ToList(); }
        internal List<T> Items { get; }
        public T this[int index] => Items[index];
        public int Count => Items.Count;
        public IEnumerator<T> GetEnumerator() { return Items.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class SectionCollection : DocumentCollection<Section> { internal SectionCollection(IEnumerable<Section> s) : base(s) { } }

    public class TableCollection : DocumentCollection<ITable> { internal TableCollection(IEnumerable<ITable> t) : base(t) { } }

    public class CellCollection : DocumentCollection<TableCell> { internal CellCollection(IEnumerable<TableCell> c) : base(c) { } }

    public class ParagraphCollection : DocumentCollection<Documents.Paragraph> { internal ParagraphCollection(IEnumerable<Documents.Paragraph> p) : base(p) { } }

    public class FormFieldCollection : DocumentCollection<FormField> { internal FormFieldCollection(IEnumerable<FormField> f) : base(f) { } }

    public class DocumentObjectCollection : DocumentCollection<DocumentObject> { internal DocumentObjectCollection(IEnumerable<DocumentObject> o) : base(o) { } }

    public class RowCollection : DocumentCollection<TableRow>
    {
        private readonly W.Table table;
        internal RowCollection(W.Table table) : base(table.Elements<W.TableRow>().Select(r => new TableRow(r))) { this.table = table; }

        /// <summary>Puts the row at the index, moving it there when it is already in a table.</summary>
        public void Insert(int index, TableRow row)
        {
            // Only the table element changes here. Items stays the list built when the collection
            // was created, so Count and the indexer do not show the inserted row, unlike
            // Spire.Doc's live collection.
            W.TableRow element = row.Element;
            element.Remove();
            List<W.TableRow> rows = table.Elements<W.TableRow>().ToList();
            if (index < rows.Count) table.InsertBefore(element, rows[index]);
            else table.AppendChild(element);
        }
    }
}
