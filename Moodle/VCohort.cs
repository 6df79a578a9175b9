/*
 * Public-field cohort record: IdNumber, name and a VEnumSyncState value.
 */
namespace Moodle
{
    public class VCohort
    {
        public string IdNumber;
        public string name;
        public VEnumSyncState state;
    }
}
