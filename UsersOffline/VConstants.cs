/*
 * Holds the lesson status strings that count as finishing a lesson.
 */
namespace UsersOffline
{
    public static class VConstants
    {
        public const string cLessonStatusCompleted = "completed";
        public const string cLessonStatusPassed = "passed";
    }
}
