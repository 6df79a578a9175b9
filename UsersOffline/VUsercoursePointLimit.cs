/*
 * Value pair of integer begin and end, set through the two-argument constructor.
 */
namespace UsersOffline
{
    public struct VUsercoursePointLimit
    {
        public int begin;
        public int end;

        public VUsercoursePointLimit(int aBegin, int aEnd)
        {
            begin = aBegin;
            end = aEnd;
        }
    }
}
