/*
 * Wraps an XmlDocument and an optional file path, and reads and writes objects at XPath locations
 * through a Serializer. The serializer starts as Serializer.Default and can be replaced. The
 * constructors that load a file or take a document strip every XML comment from the whole tree, so
 * later saves leave out comments. Save writes to the last path given, either by the constructor or
 * by SaveAs.
 */
using System;
using System.Xml;
using System.IO;
using Ixmeno.Serialization;
using DorsaTor;

namespace Ixmeno.Xml
{
    public class XmlFile : IDataFile
    {
        private XmlDocument doc;
        private AbsolutePath filepath;
        private Serializer ser = Serializer.Default;

        public XmlFile()
        {
            doc = new XmlDocument();
        }
        public XmlFile(string filepath)
        {
            this.filepath = new AbsolutePath(filepath);
            doc = new XmlDocument();
            // Setting XmlResolver to null stops Load from resolving external resources such as
            // DTDs or external entities.
            doc.XmlResolver = null;
            // A missing file is not an error. The document just stays empty until it is written to
            // and saved.
            if (System.IO.File.Exists(this.filepath))
            {
                doc.Load(this.filepath);
            }
            removeComments(doc);
        }
        public XmlFile(XmlDocument doc)
        {
            this.doc = doc;
            // Strips comments from the document that the caller passed in, not from a copy.
            removeComments(doc);
        }

        public void WriteTo(TextWriter stream)
        {
            doc.Save(stream);
        }

        public void Save()
        {
            SaveAs(this.filepath);
        }
        public void SaveAs(string filepath)
        {
            // Stores the new path before writing, so later calls to Save go to this file. The
            // StreamWriter replaces any existing contents.
            this.filepath = new AbsolutePath(filepath);
            using (StreamWriter w = new StreamWriter(this.filepath))
            {
                WriteTo(w);
            }
        }

        public void Write(string xpath, object obj)
        {
            ser.XmlSerialize(doc, xpath, obj);
        }
        public void Write(string xpath, object obj, ProgressTracker progressTracker)
        {
            // Uses the same flags the reader side uses for XmlDeserialize, with both skip flags
            // false, and adds the progress tracker.
            ser.XmlSerialize(doc, xpath, obj, false, false, progressTracker);
        }
        public object Read(string xpath, Type type)
        {
            return ser.XmlDeserialize(doc, xpath, type);
        }
        public object Read(string xpath, Type type, ProgressTracker progressTracker)
        {
            return ser.XmlDeserialize(doc, xpath, type, false, false, false, progressTracker);
        }
        public T Read<T>(string xpath)
        {
            return (T)Read(xpath, typeof(T));
        }
        public T Read<T>(string xpath, ProgressTracker progressTracker)
        {
            return (T)Read(xpath, typeof(T), progressTracker);
        }

        public T Fill<T>(T target, string xpath, bool forceNoOption)
        {
            return Fill<T>(target, xpath, forceNoOption, null);
        }
        public T Fill<T>(T target, string xpath, bool forceNoOption, ProgressTracker progressTracker)
        {
            // Returns the filled object, which matters when T is a value type.
            return ser.XmlFill<T>(target, doc, xpath, forceNoOption, progressTracker);
        }

        //access

        public XmlDocument Document
        {
            get { return doc; }
        }

        public Serializer Serializer
        {
            get { return ser; }
            set { ser = value; }
        }

        public AbsolutePath FilePath
        {
            get { return filepath; }
        }

        //internal methods

        private void removeComments(XmlNode node)
        {
            // Removing a child while looping over ChildNodes would disturb the loop, so each pass
            // removes one comment and starts over. For children [comment, element, comment], two
            // passes remove the comments, a third finds none, and then the method recurses into
            // the element.
            bool removed = true;
            while (removed)
            {
                removed = false;
                foreach (XmlNode n in node.ChildNodes)
                {
                    if (n is XmlComment)
                    {
                        node.RemoveChild(n);
                        removed = true;
                        break;
                    }
                }
            }
            foreach (XmlNode n in node.ChildNodes)
            {
                removeComments(n);
            }
        }
    }
}
