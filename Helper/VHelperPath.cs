using System;
using System.IO;

namespace Helper
{
    /// <summary>
    /// Folder layout of the offline store. Every folder path ends with "/", since callers append
    /// to it: users/{login}/{IDNumber}/{attempt}/ for attempts, cache/{IDNumber}/ for courses.
    /// </summary>
    public static class VHelperPath
    {
        /// <summary>
        /// Folder that holds the store; the working directory unless set.
        /// </summary>
        public static string vpRootPath { get; set; } = Directory.GetCurrentDirectory();

        /// <summary>
        /// The learner's folder, created when missing, so a learner with no courses loads empty.
        /// </summary>
        public static string vmGetUserDirectoryPath(string login)
        {
            string path = Path.Combine(vpRootPath, "users", login);
            Directory.CreateDirectory(path);
            return path + "/";
        }

        public static string vmGetUserCourseDirectoryPath(string login, string IDNumber)
        {
            return vmGetUserDirectoryPath(login) + IDNumber + "/";
        }

        public static string vmGetAttemptDirectoryPath(string login, string IDNumber, long attempt)
        {
            return vmGetUserCourseDirectoryPath(login, IDNumber) + attempt + "/";
        }

        public static string vmGetCacheCoursesDirectoryPath()
        {
            return Path.Combine(vpRootPath, "cache") + "/";
        }

        public static string vmGetCacheCoursesDirectoryIDPath(string IDNumber)
        {
            return vmGetCacheCoursesDirectoryPath() + IDNumber + "/";
        }

        public static string vmGetCacheCoursesFileIDPath(string IDNumber)
        {
            return vmGetCacheCoursesDirectoryIDPath(IDNumber) + "structure.json";
        }
    }

    public static class VHelper
    {
        /// <summary>
        /// Unix seconds to a time by the epoch rule of VCMIParams.vmToUnixTime, whose inverse it is.
        /// </summary>
        public static DateTime vmFromLongTime(long value)
        {
            return new DateTime(1970, 1, 1, 0, 0, 0, 0).ToLocalTime().AddSeconds(value);
        }
    }
}
