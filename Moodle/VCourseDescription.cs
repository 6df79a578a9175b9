/*
 * Public-field course record: IDNumber, attempt, mode, lastSCO and a list of VEnrol entries.
 */
using System.Collections.Generic;

namespace Moodle
{
    public class VCourseDescription
    {
        public string IDNumber;
        public long attempt;
        public string mode;
        public long lastSCO;
        public List<VEnrol> enrols;
    }
}
