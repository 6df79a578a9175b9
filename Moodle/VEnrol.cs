/*
 * Enrolment record: a VEnumSyncState value plus start and end longs.
 */
namespace Moodle
{
    public class VEnrol
    {
        public VEnumSyncState state;
        public long start;
        public long end;
    }
}
