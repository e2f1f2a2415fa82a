// Stand-in for Syncfusion Essential DocIO (Syncfusion.DocIO.DLS): the entity tree of a Word document. Each
// entity is a live view of one element of the DOCX body held by DocumentFormat.OpenXml, so changes go
// straight into the document that is saved.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DocumentFormat.OpenXml;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace Syncfusion.DocIO.DLS
{
    public interface IEntity
    {
        Entity Owner { get; }

        EntityType EntityType { get; }

        WordDocument Document { get; }

        Entity Clone();
    }

    public interface ICompositeEntity : IEntity
    {
        EntityCollection ChildEntities { get; }
    }

    public abstract class Entity : IEntity
    {
        internal Entity(WordDocument document, OpenXmlElement element)
        {
            Document = document;
            Element = element;
        }

        /// <summary>The DOCX element this entity shows (null for the document and its section).</summary>
        internal OpenXmlElement Element { get; private set; }

        public WordDocument Document { get; internal set; }

        public abstract EntityType EntityType { get; }

        /// <summary>The entity holding this one, or null when it is not in the document.</summary>
        public virtual Entity Owner
        {
            get { return Document.OwnerOf(Element); }
        }

        /// <summary>A deep copy, not yet in the document.</summary>
        public virtual Entity Clone()
        {
            return Document.Wrap(Element.CloneNode(true));
        }
    }

    /// <summary>The child entities of a composite entity, read from its element each time.</summary>
    public class EntityCollection : IEnumerable<Entity>
    {
        private readonly Func<IList<Entity>> _items;
        private readonly Action<Entity> _add;

        internal EntityCollection(Func<IList<Entity>> items, Action<Entity> add)
        {
            _items = items;
            _add = add;
        }

        public int Count
        {
            get { return _items().Count; }
        }

        public Entity this[int index]
        {
            get { return _items()[index]; }
        }

        public Entity FirstItem
        {
            get { return _items().FirstOrDefault(); }
        }

        public Entity LastItem
        {
            get { return _items().LastOrDefault(); }
        }

        /// <summary>Appends the entity, taking it out of where it was before.</summary>
        public int Add(IEntity entity)
        {
            var e = (Entity)entity;
            if (e.Element.Parent != null)
                e.Element.Remove();
            _add(e);
            return Count - 1;
        }

        public void Remove(IEntity entity)
        {
            var e = (Entity)entity;
            if (_items().Contains(e))
                e.Element.Remove();
        }

        public void RemoveAt(int index)
        {
            _items()[index].Element.Remove();
        }

        public void Clear()
        {
            foreach (var item in _items())
                item.Element.Remove();
        }

        public int IndexOf(IEntity entity)
        {
            return _items().IndexOf((Entity)entity);
        }

        public IEnumerator<Entity> GetEnumerator()
        {
            return _items().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>A typed view of part of a child collection (rows, cells, paragraphs, tables).</summary>
    public class EntitySubCollection<T> : IEnumerable<T> where T : class, IEntity
    {
        private readonly Func<IList<T>> _items;
        private readonly Action<T> _add;

        internal EntitySubCollection(Func<IList<T>> items, Action<T> add)
        {
            _items = items;
            _add = add;
        }

        public int Count
        {
            get { return _items().Count; }
        }

        public T this[int index]
        {
            get { return _items()[index]; }
        }

        public T FirstItem
        {
            get { return _items().FirstOrDefault(); }
        }

        public T LastItem
        {
            get { return _items().LastOrDefault(); }
        }

        public int Add(T entity)
        {
            var e = (Entity)(object)entity;
            if (e.Element.Parent != null)
                e.Element.Remove();
            _add(entity);
            return Count - 1;
        }

        public void Remove(T entity)
        {
            if (_items().Contains(entity))
                ((Entity)(object)entity).Element.Remove();
        }

        public void RemoveAt(int index)
        {
            ((Entity)(object)_items()[index]).Element.Remove();
        }

        public void Clear()
        {
            foreach (var item in _items())
                ((Entity)(object)item).Element.Remove();
        }

        public int IndexOf(T entity)
        {
            return _items().IndexOf(entity);
        }

        public IEnumerator<T> GetEnumerator()
        {
            return _items().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>Body text: paragraphs and tables (a section's body or a table cell).</summary>
    public class WTextBody : Entity, ICompositeEntity
    {
        internal WTextBody(WordDocument document, OpenXmlElement element)
            : base(document, element)
        {
        }

        public override EntityType EntityType
        {
            get { return EntityType.TextBody; }
        }

        public EntityCollection ChildEntities
        {
            get { return new EntityCollection(() => Items().ToList(), e => AppendBlock(e.Element)); }
        }

        public EntitySubCollection<WParagraph> Paragraphs
        {
            get { return new EntitySubCollection<WParagraph>(() => Items().OfType<WParagraph>().ToList(), p => AppendBlock(p.Element)); }
        }

        public EntitySubCollection<IWTable> Tables
        {
            get { return new EntitySubCollection<IWTable>(() => Items().OfType<IWTable>().ToList(), t => AppendBlock(((Entity)t).Element)); }
        }

        public IWParagraph LastParagraph
        {
            get { return Items().OfType<WParagraph>().LastOrDefault(); }
        }

        public IWParagraph AddParagraph()
        {
            var p = new W.Paragraph();
            AppendBlock(p);
            return (WParagraph)Document.Wrap(p);
        }

        internal IEnumerable<Entity> Items()
        {
            return Document.BlockElements(Element).Select(e => Document.Wrap(e));
        }

        /// <summary>Appends a paragraph or table, before the body's own section properties.</summary>
        internal void AppendBlock(OpenXmlElement block)
        {
            var sectPr = Element.ChildElements.OfType<W.SectionProperties>().LastOrDefault();
            if (sectPr != null)
                sectPr.InsertBeforeSelf(block);
            else
                Element.AppendChild(block);
        }
    }

    /// <summary>A section of the document; this stand-in sees the whole body as one section.</summary>
    public class WSection : Entity, ICompositeEntity
    {
        private readonly WTextBody _body;

        internal WSection(WordDocument document, WTextBody body)
            : base(document, null)
        {
            _body = body;
        }

        public override EntityType EntityType
        {
            get { return EntityType.Section; }
        }

        public override Entity Owner
        {
            get { return Document; }
        }

        public WTextBody Body
        {
            get { return _body; }
        }

        public EntitySubCollection<IWTable> Tables
        {
            get { return _body.Tables; }
        }

        public EntitySubCollection<WParagraph> Paragraphs
        {
            get { return _body.Paragraphs; }
        }

        public EntityCollection ChildEntities
        {
            get { return new EntityCollection(() => new List<Entity> { _body }, e => { throw new NotSupportedException("A section holds one body."); }); }
        }

        /// <summary>
        /// Throws in this stub, unlike DocIO, where cloning a section gives a deep copy that can
        /// then be added to a document's sections.
        /// </summary>
        public override Entity Clone()
        {
            throw new NotSupportedException("Sections are not cloned by this stand-in.");
        }
    }

    /// <summary>
    /// Read-only in this stub; DocIO's section collection also has Add and Remove, so no section
    /// can be added or taken out here.
    /// </summary>
    public class WSectionCollection : IEnumerable<WSection>
    {
        private readonly List<WSection> _sections;

        internal WSectionCollection(List<WSection> sections)
        {
            _sections = sections;
        }

        public int Count
        {
            get { return _sections.Count; }
        }

        public WSection this[int index]
        {
            get { return _sections[index]; }
        }

        public IEnumerator<WSection> GetEnumerator()
        {
            return _sections.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
