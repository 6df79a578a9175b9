/*
 * Maps the XML root element Connect, in its own namespace, to a token and a Courses list. The
 * Course items in that list use a second namespace. Attributes for XmlSerializer drive the mapping
 * through the public properties.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;

namespace Moodle
{
    [Serializable]
    [XmlRoot("Connect", Namespace = "http://welnomex.com/moodle")]
    public class VMoodleConnect
    {
        private string _Token;
        private List<VMoodleCourse> _Courses;

        [XmlElement("Token")]
        public string token
        {
            get { return _Token; }
            set { _Token = value; }
        }

        [XmlArray("Courses")]
        [XmlArrayItem("Course", Namespace = "http://welnomex.com/moodle/course")]
        public List<VMoodleCourse> courses
        {
            get { return _Courses; }
            set { _Courses = value; }
        }

        /// <summary>
        /// Returns the first course whose IDNumber matches, or null; courses must be non-null.
        /// </summary>
        public VMoodleCourse vmGetCourse(string IDNumber)
        {
            VMoodleCourse res = courses.Find(x => x.IDNumber == IDNumber);
            return res;
        }
        /// <summary>
        /// Only the first match is removed, so duplicates with the same IDNumber remain; no match
        /// is a no-op.
        /// </summary>
        public void vmRemoveCourse(string IDNumber)
        {
            VMoodleCourse res = courses.Find(x => x.IDNumber == IDNumber);
            if (res != null)
                courses.Remove(res);

        }

    }
}
