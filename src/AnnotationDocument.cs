using System.Drawing;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Syvator.DigitalSlide
{
    /// <summary>
    /// Reads and writes the slide's Notes file, an XML document that keeps the annotations' points
    /// in micrometres:
    /// &lt;Annotations&gt;&lt;Annotation Text=""&gt;&lt;Point X="" Y=""/&gt;&lt;/Annotation&gt;&lt;/Annotations&gt;.
    /// </summary>
    public class AnnotationDocument
    {
        #region fields

        private string m_FileName;
        private double m_Scale;

        #endregion

        #region constructors

        /// <summary>
        /// Initializes a new instance of the AnnotationDocument class.
        /// </summary>
        /// <param name="fileName">The local path of the Notes file.</param>
        /// <param name="scale">The slide's scale in micrometres per pixel.</param>
        public AnnotationDocument(string fileName, double scale)
        {
            m_FileName = fileName;
            m_Scale = scale;
        }

        #endregion

        #region public methods

        /// <summary>
        /// Reads every annotation, with its points in slide pixels.
        /// </summary>
        public Annotation[] GetAllAnnotations()
        {
            XElement root = XDocument.Load(m_FileName).Root;
            if (root.Name != "Annotations")
            {
                throw new InvalidDataException(m_FileName + " is not an annotation document.");
            }

            return root.Elements("Annotation").Select(a => new Annotation
            {
                Text = (string)a.Attribute("Text"),
                Points = a.Elements("Point").Select(p => new PointF(
                    (float)((double)p.Attribute("X") / m_Scale),
                    (float)((double)p.Attribute("Y") / m_Scale))).ToArray()
            }).ToArray();
        }

        /// <summary>
        /// Replaces the document with these annotations.
        /// </summary>
        public void SaveAnnotations(Annotation[] annotations)
        {
            XElement root = new XElement("Annotations");
            foreach (Annotation annotation in annotations)
            {
                XElement element = new XElement("Annotation", new XAttribute("Text", annotation.Text ?? string.Empty));
                foreach (PointF point in annotation.Points)
                {
                    element.Add(new XElement("Point",
                        new XAttribute("X", point.X * m_Scale),
                        new XAttribute("Y", point.Y * m_Scale)));
                }
                root.Add(element);
            }

            new XDocument(root).Save(m_FileName);
        }

        #endregion
    }
}
