/*
 * Static helpers that move a user's data between the server's replies, the local SQLite database
 * and per-user folders on disk. Server data arrives as dictionaries or JSON lists and becomes
 * VUser, VCohort and VMoodleCourse objects. vmLoadCourseListFromJSONObject builds the course list
 * that vmLoadUserData then matches against attempt folders, whose stored structure.json files are
 * refreshed in memory with the server's current course fields. vmUpdateCacheCourses and
 * vmUpdateCacheCourse write trimmed copies of courses to a shared cache. vmLoadUserDB rebuilds a
 * user, its cohorts and its enrolments from the database. The class keeps no fields; state lives
 * in the arguments, the files and the database connection that vmLoadUserDB switches.
 */
namespace UsersOffline
{
    using Helper;
    using HelperSQLite;
    using Moodle;
    using Pathfinding.Serialization.JsonFx;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Security.Cryptography;
    using System.Text;

    public static class VHelperUserData
    {
        /// <summary>
        /// Copies read and quiz scores from categoryScores onto the course of each course's last
        /// attempt, matching on the course ID number, and then saves that attempt. Courses with no
        /// matching entry are left as they are, and a matching entry with empty parameters clears
        /// both scores to null.
        /// </summary>
        public static void vmUpdateCategoryScoreSimple(List<VCourse> course, List<VCategoryScoreJSON> categoryScores)
        {
            if ( categoryScores == null || categoryScores.Count == 0) return;

            var lvCourseScore = new VCourseScoreJSON();
            lvCourseScore.quiz = 0;
            lvCourseScore.read = 0;
            VCourseOneAttempt lvAttempt;
            VCategoryScoreJSON lvCat;

            foreach (var item in course)
            {
                lvAttempt = item.vmGetLastAttempt();
                var lvUserCourse = lvAttempt.vpUserCourse;
                lvCat = categoryScores.Find(x => x.courseidnumber == lvUserCourse.vpIDNumber);

                if (lvCat != null)
                {
                    if (!string.IsNullOrEmpty(lvCat.parameters))
                    {
                        // parameters is a JSON text deserialized into VCourseScoreJSON, and its
                        // read and quiz values become the course's scores.
                        lvCourseScore = JsonReader.Deserialize<VCourseScoreJSON>(lvCat.parameters);
                        lvUserCourse.vpMoodleCourse.readScore = lvCourseScore.read;
                        lvUserCourse.vpMoodleCourse.quizScore = lvCourseScore.quiz;
                    }
                    else
                    {
                        lvUserCourse.vpMoodleCourse.readScore = null;
                        lvUserCourse.vpMoodleCourse.quizScore = null;
                    }
                    // Saving happens in both branches, so a cleared score is persisted as well as
                    // a new one.
                    lvAttempt.vmSave();
                }
            }
        }

        /// <summary>
        /// Rebuilds the user's courses from attempt folders on disk, considering only courses
        /// listed in moodleConnect.courses. Each course folder is the user directory plus the
        /// course IDNumber, and each numeric subfolder is one attempt. Courses with no folder, or
        /// with no attempt subfolders, are left out of the result.
        /// </summary>
        public static List<VCourse> vmLoadUserData(VMoodleConnect moodleConnect, VUser user)
        {
           var courseConnect =  moodleConnect.courses;
           var errLog = new List<string>();

           var lvAllcourses = new List<VCourse>();

           var lvUserPath = VHelperPath.vmGetUserDirectoryPath(user.vpName);

           var lvUserCourse = new DirectoryInfo(lvUserPath);
           var lvCourseDirs = lvUserCourse.GetDirectories();

           var lvCourses = new List<string>();
           for (int i = 0; i < courseConnect.Count; i++)
           {
                // The path is built by plain concatenation with a trailing slash, so it only
                // points inside the user directory when vmGetUserDirectoryPath returns a path
                // ending in a separator.
                lvCourses.Add(lvUserPath + courseConnect[i].IDNumber + @"/");

           }

           foreach (var lvCourseUserPath in lvCourses)
           {
                if (!Directory.Exists(lvCourseUserPath))
                {
                    continue;
                }

                var lvCourseAttempts = new DirectoryInfo(lvCourseUserPath);
                var lvAttemptDirs = lvCourseAttempts.GetDirectories();
                if(lvAttemptDirs.Length == 0)
                {
                    continue;
                }

                var lvNewCourse = new VCourse();
                lvNewCourse.vpAttempts = new List<VCourseOneAttempt>();

                // Attempt folders are sorted by their names parsed as numbers, so 9 comes before
                // 10 and the last entry in vpAttempts is the highest-numbered attempt. A folder
                // name that is not a number makes long.Parse throw here, outside the try below.
                foreach (var lvSCODirInfo in lvAttemptDirs.OrderBy(x => long.Parse(x.Name)))
                {
                    string lvStr = string.Empty;

                    try
                    {
                        // Each attempt subfolder holds its own structure.json; an unreadable file
                        // skips only that attempt and logs the folder as an error.
                        var lvStructPath = string.Format("{0}/{1}", lvSCODirInfo.FullName, @"structure.json");
                        lvStr = File.ReadAllText(lvStructPath);
                    }
                    catch (Exception exc)
                    {
                        errLog.Add(string.Format("Error. User:{0}, IDNumber:{1}, SCO:{2}", user.vpName, lvCourseUserPath, lvSCODirInfo.Name));
                        VLog.vmLogError(string.Format("{0}. {1}", errLog[errLog.Count - 1], exc.Message));
                        continue;
                    }


                    // If the course in structure.json is still offered by the server, the server
                    // copy's descriptive fields, enrolments and cohorts replace the stored ones.
                    // Otherwise the stored values are kept unchanged.
                    var lvMoodleCourse = JsonReader.Deserialize<VMoodleCourse>(lvStr);
                    var lvFoundCourse = courseConnect.Find(x => x.IDNumber == lvMoodleCourse.IDNumber);

                    if (lvFoundCourse != null)
                    {
                        // update data in file on actual
                        if (lvMoodleCourse.courseDescription == null)
                            lvMoodleCourse.courseDescription = new VCourseDescription();
                        lvMoodleCourse.courseDescription.enrols = lvFoundCourse.courseDescription.enrols;
                        lvMoodleCourse.cohorts = lvFoundCourse.cohorts;
                        lvMoodleCourse.folder = lvFoundCourse.folder;
                        lvMoodleCourse.name = lvFoundCourse.name;
                        lvMoodleCourse.executionType = lvFoundCourse.executionType;
                        lvMoodleCourse.courseMode = lvFoundCourse.courseMode;
                        lvMoodleCourse.action = lvFoundCourse.action;
                        lvMoodleCourse.summary = lvFoundCourse.summary;
                        lvMoodleCourse.language = lvFoundCourse.language;
                        lvMoodleCourse.localization = lvFoundCourse.localization;
                        lvMoodleCourse.maxAttempt = lvFoundCourse.maxAttempt;
                        lvMoodleCourse.html = lvFoundCourse.html;
                        lvMoodleCourse.parameters = lvFoundCourse.parameters;
                        lvMoodleCourse.description = lvFoundCourse.description;
                    }

                    var lvAttempt = new VCourseOneAttempt();
                    var lvNewUserCourse = new VUserCourse();
                    // The folder name becomes the attempt ID. Because structure.json already
                    // exists in this folder, the call below does not rewrite it; it only stamps
                    // SCO data and makes sure SCO folders exist, so the merged server fields stay
                    // in memory.
                    lvNewUserCourse.vpAttemptID = long.Parse(lvSCODirInfo.Name);

                    lvNewUserCourse.vmLoadOrUpdateStorageStructure(lvMoodleCourse, user.vpName, user.vpToken, lvNewUserCourse.vpAttemptID);

                    lvAttempt.vpRoot = lvNewCourse;
                    lvAttempt.vpAttemptID = lvNewUserCourse.vpAttemptID;
                    lvAttempt.vpUserCourse = lvNewUserCourse;
                    lvNewCourse.vpAttempts.Add(lvAttempt);
                    // This is set on every attempt, so the course takes the ID number of the last
                    // attempt read. If every attempt failed to load, the course is still added,
                    // with no attempts and no ID number.
                    lvNewCourse.vpIDNumber = lvMoodleCourse.IDNumber;
                }
                lvAllcourses.Add(lvNewCourse);
            }

           return lvAllcourses;
        }

        /// <summary>
        /// Returns the MD5 hash of the input as 32 lowercase hex characters, two per byte via "x2".
        /// The string is encoded as ASCII, so characters outside ASCII become '?' before hashing,
        /// and different non-ASCII strings can give the same hash.
        /// </summary>
        public static string vmMd5Sum(string input)
        {
        	// Use input string to calculate MD5 hash
        	MD5 lvMD5 = System.Security.Cryptography.MD5.Create();
        	byte[] inputBytes = System.Text.Encoding.ASCII.GetBytes(input);
        	byte[] hashBytes = lvMD5.ComputeHash(inputBytes);

        	// Convert the byte array to hexadecimal string
        	StringBuilder sb = new System.Text.StringBuilder();
        	for (int i = 0; i < hashBytes.Length; i++)
        	{
        		sb.Append(hashBytes[i].ToString("x2"));
        	}
        	return sb.ToString();
        }

        /// <summary>
        /// Returns a user holding only the token, or null when data has no "token" key or its value
        /// is the string "false". A token value that is not a string passes the check because as
        /// yields null, and this gives a user with a null token.
        /// </summary>
        public static VUser vmCreateUserSimple(Dictionary<string, object> data)
        {
            VUser lvUser = null;
            if (data.ContainsKey("token") && data["token"] as string != "false")
            {
                lvUser = new VUser();
                lvUser.vpToken = data["token"] as string;

            }
            return lvUser;
        }

        /// <summary>
        /// Appends one VCohort per server entry, using id as IdNumber and title as name. Existing
        /// cohorts are kept and nothing is deduplicated, so calling it twice with the same data
        /// adds each cohort twice.
        /// </summary>
        public static void vmUpdateUserCohortsSimple(VUser user, List<VCohortListJSON> data)
        {
            if (user.vpCohorts == null)
                user.vpCohorts = new List<VCohort>();

            VCohort lvCohortUser;
            foreach (var lvCohortFromServer in data)
            {
                lvCohortUser = new VCohort();
                lvCohortUser.IdNumber = lvCohortFromServer.id;
                lvCohortUser.name = lvCohortFromServer.title;
                user.vpCohorts.Add(lvCohortUser);
            }
        }

        /// <summary>
        /// Applies profile fields from the server's reply to user. firstname and lastname are set
        /// only when their keys are present, and they become null if the value is not a string.
        /// </summary>
        public static void vmUpdateUserSimple(VUser user, Dictionary<string, object> data, DateTime dateLogon)
        {
            user.vpDateLogon = dateLogon;
            if (data.ContainsKey("firstname"))
                user.vpFirstName = data["firstname"] as string;
            if (data.ContainsKey("lastname"))
                user.vpLastName = data["lastname"] as string;
            try
            {
                // roles is converted only when it arrives as a Json.NET container, such as a
                // JArray of strings; any other shape leaves vpRoles unchanged.
                if (data.ContainsKey("roles") && data["roles"] is Newtonsoft.Json.Linq.JContainer)
                {
                       var lvJR =data["roles"] as Newtonsoft.Json.Linq.JContainer;
                        user.vpRoles = lvJR.ToObject<List<string>>();
                }
                if (data.ContainsKey("status"))
                    user.vpState = (VEnumUserState)Enum.Parse(typeof(VEnumUserState), (string)data["status"], true);

                // A missing key, a null value or a string value all mean no expiry and give 1
                // January 2100. An int or long is converted by VHelper.vmFromLongTime. Any other
                // type leaves vpDateExpired unchanged.
                if (data.ContainsKey("status_end"))
                {
                    if (data["status_end"] == null)
                        user.vpDateExpired = new DateTime(2100, 1, 1);
                    else if (data["status_end"] is string)
                        user.vpDateExpired = new DateTime(2100, 1, 1);
                    else if (data["status_end"] is int)
                        user.vpDateExpired = VHelper.vmFromLongTime((int)data["status_end"]);
                    else if (data["status_end"] is long)
                        user.vpDateExpired = VHelper.vmFromLongTime((long)data["status_end"]);
                }
                else
                    user.vpDateExpired = new DateTime(2100, 1, 1);

              }
            catch(Exception)
            {
                // Any failure in the block resets the state to none and the expiry to 2100. Roles
                // already assigned before the failure are kept.
                user.vpState = VEnumUserState.none;
                user.vpDateExpired = new DateTime(2100, 1, 1);
            }
        }

        /// <summary>
        /// Doubles each single quote so the value fits inside a quoted SQL literal; for example,
        /// O'Neil becomes O''Neil. A null value stays null.
        /// </summary>
        private static string vmEscapeSql(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Loads a user by login from the SQLite database named by aConnectionName, and returns
        /// null when no row matches. The user row fills the profile fields, and further queries
        /// then read the user's cohorts and course enrolments.
        /// </summary>
        public static VUser vmLoadUserDB(string aLogin, string aConnectionName)
        {
            // The connection is switched before any query runs.
            VHelperSQLite.vmSwithConnection(aConnectionName);
            long lvCount = 0;
            VUser lvUser = new VUser();

            string lvSQLUsers = string.Format("SELECT * FROM user u WHERE u.login = '{0}'", vmEscapeSql(aLogin));

            using (var reader = VHelperSQLite.vmExecuteQuery(lvSQLUsers, aConnectionName))
            {

                // If several rows share the login, each row overwrites the fields and the last row
                // read wins. lvCount only tells whether any row was found.
                while (reader.Read())
                {
                 lvCount++;
                        lvUser.vpName = (String)reader["Login"];
                        lvUser.vpPassword = (String)reader["Password"];
                        lvUser.vpToken = (String)reader["token"];
                        lvUser.vpFirstName = (String)reader["Name_First"];
                        lvUser.vpLastName = (String)reader["Name_Last"];
                        lvUser.vpEmail = (String)reader["email"];
                        lvUser.vpCity = (String)reader["city"];
                        lvUser.vpLang = (String)reader["lang"];
                        lvUser.vpPhone1 = (String)reader["phone_1"];
                        lvUser.vpPhone2 = (String)reader["phone_2"];
                        lvUser.vpAge = reader["model"]!= null ? reader["model"].ToString() :null;
                        lvUser.vpIdnumber = reader["id_number"] != null ? reader["id_number"].ToString() : null;
                        lvUser.vpCountry = (String)reader["Country"];
                        lvUser.vpSalt = (String)reader["Salt"];
                        lvUser.vpLevelcode = (String)reader["difficulty_level"];
                }

                reader.Close();
            }

            // Returning here means no cohort or enrolment query runs for an unknown login.
            if(lvCount == 0)
                    return null;

            // Cohorts loading
            var lvCohortsDBUser = new List<VCohort>();
            {
                      lvSQLUsers =  string.Format(@"SELECT c.""ID"",c.""Name"",uc.""state_sync""
                                         FROM ""User"" u 
                                               JOIN ""Users_Cohorts"" uc ON (uc.""id_login"" = u.""Login"") 
                                               JOIN ""Cohort"" c ON (c.""Id"" = uc.""ID_Cohort"")
                                        WHERE u.""Login"" = '{0}'", vmEscapeSql(aLogin));

                using (var reader = VHelperSQLite.vmExecuteQuery(lvSQLUsers))
                {

                    while (reader.Read())
                    {
                        var lvCohort = new VCohort();
                        lvCohort.IdNumber = (String)reader["ID"];
                        lvCohort.name = (String)reader["Name"];
                        // state_sync text is parsed into VEnumSyncState ignoring case; a value
                        // that names no member throws.
                        lvCohort.state = (VEnumSyncState)Enum.Parse(typeof(VEnumSyncState),(String)reader["state_sync"],true);
                        lvCohortsDBUser.Add(lvCohort);
                    }
                    lvUser.vpCohorts = lvCohortsDBUser;
                    reader.Close();
                }
            }

            lvUser.vpUserCoursesDescriptions = new List<VCourseDescription>();

            // Yields one description per distinct combination of course, attempt, attempt maximum
            // and mode, so repeated enrolment rows with the same values collapse into one.
            lvSQLUsers = string.Format(@"SELECT ue.""ID_Course"" 
                                           ,ue.""Attempt""
                                           ,cr.""Attempt_Max""
                                           ,cr.""Mode""
                                           ,cr.""ID""
                                      FROM ""user"" u
                                           JOIN ""Users_Enrols"" ue ON (ue.""ID_Login"" = u.""Login"")
                                           JOIN ""Course"" cr ON (cr.""Id"" = ue.""ID_Course"")
                                     WHERE u.""Login"" = '{0}'
                                     GROUP BY ue.""ID_Course"" 
                                           ,ue.""Attempt""
                                           ,cr.""Attempt_Max""
                                           ,cr.""Mode""
                                           ,cr.""ID""", vmEscapeSql(lvUser.vpName));
            using (var reader = VHelperSQLite.vmExecuteQuery(lvSQLUsers))
            {
                while(reader.Read())
                {

                    var lvCourse = new VCourseDescription();
                    lvCourse.IDNumber = (String)reader["ID_Course"];
                    lvCourse.attempt = (long)reader["Attempt"];
                    // A stored attempt of 0 counts as the first attempt; for example, Attempt 0
                    // gives attempt 1.
                    if (lvCourse.attempt == 0)
                        lvCourse.attempt = 1;

                    lvCourse.mode = (String)reader["Mode"];
                    lvCourse.enrols = new List<VEnrol>();

                    // читаем подробности
                     lvSQLUsers = string.Format(@"SELECT ue.""Start""
                                               ,ue.""End""
                                          FROM ""user"" u
                                               JOIN ""Users_Enrols"" ue ON (ue.""ID_Login"" = u.""Login"")
                                         WHERE u.""Login"" = '{0}'
                                           AND ue.""ID_Course"" = '{1}' ", vmEscapeSql(lvUser.vpName), vmEscapeSql(lvCourse.IDNumber));


                    // This nested query, run once per course while the outer reader is still open,
                    // collects every start and end pair for this user and course, each read as a
                    // long.
                    using (var readerEnrol = VHelperSQLite.vmExecuteQuery(lvSQLUsers))
                    {
                        while(readerEnrol.Read())
                        {
                            var lvEnrol = new VEnrol();
                            lvEnrol.start = (long)readerEnrol["start"];
                            lvEnrol.end = (long)readerEnrol["end"];
                            lvCourse.enrols.Add(lvEnrol);
                        }
                    }

                        lvUser.vpUserCoursesDescriptions.Add(lvCourse);

                }
            }

            return lvUser;
        }

        /// <summary>
        /// Converts the server's course list into a VMoodleConnect. Each course starts at attempt 1
        /// with a new, empty description.
        /// </summary>
        public static VMoodleConnect vmLoadCourseListFromJSONObject(List<VCourseJSON> jsonObject)
        {
            var lvMoodleConnect = new VMoodleConnect();
            lvMoodleConnect.courses = new List<VMoodleCourse>();
            foreach (VCourseJSON lvJsonCourse in jsonObject)
            {
                var lvCourse = new VMoodleCourse();
                lvCourse.courseDescription = new VCourseDescription();
                lvCourse.courseDescription.attempt = 1;
                lvCourse.categoryidnumber = lvJsonCourse.categoryidnumber;
                lvCourse.IDNumber = lvJsonCourse.idNumber;
                lvCourse.folder = lvJsonCourse.content;
                lvCourse.courseMode = lvJsonCourse.mode;

                lvCourse.executionType = lvJsonCourse.executiontype; // поступает с сервера
                lvCourse.name = lvJsonCourse.name;

                lvCourse.curriculumType = lvJsonCourse.curriculumtype;
                lvCourse.description = lvJsonCourse.description;
                var lvFavorite = false;
                // TryParse leaves false for missing or unparsable text, so only text that
                // bool.TryParse reads as true, such as "true" or "True", marks a favourite.
                bool.TryParse(lvJsonCourse.isfavorite, out lvFavorite);
                lvCourse.isFavorite = lvFavorite;
                // parameters is deserialized only when it contains a '{', so plain text leaves the
                // course parameters unset.
                if (!string.IsNullOrEmpty(lvJsonCourse.parameters) && lvJsonCourse.parameters.Contains('{'))
                    lvCourse.parameters = JsonReader.Deserialize<Dictionary<string, object>>(lvJsonCourse.parameters);

                if (!string.IsNullOrEmpty(lvJsonCourse.cohorts))
                {
                    lvCourse.cohorts = new List<VCohort>();
                    // cohorts holds a JSON array of strings, and each string is used as both
                    // IdNumber and name; for example, ["Demo"] gives one cohort with both set to
                    // Demo.
                    var lvCohorts = JsonReader.Deserialize<List<String>>(lvJsonCourse.cohorts);
                    foreach (var i in lvCohorts)
                    {
                        var lvCoh = new VCohort();
                        lvCoh.IdNumber = i;
                        lvCoh.name = i;
                        lvCourse.cohorts.Add(lvCoh);
                    }
                }

                // The enrol text decides the enrol list. Null or empty leaves enrols null, "0" or
                // "[]" gives an empty list, and any other value gives one placeholder enrolment
                // with start and end 0, marked SyncFromDB.
                if (!string.IsNullOrEmpty(lvJsonCourse.enrol))
                {
                    lvCourse.courseDescription.enrols = new List<VEnrol>();
                    if (lvJsonCourse.enrol != "0" && lvJsonCourse.enrol != "[]")
                    {
                        var lvEnrol = new VEnrol();
                        lvEnrol.start = 0;
                        lvEnrol.end = 0;
                        lvEnrol.state = VEnumSyncState.SyncFromDB;
                        lvCourse.courseDescription.enrols.Add(lvEnrol);
                    }
                }

                lvMoodleConnect.courses.Add(lvCourse);
            }
            return lvMoodleConnect;
        }

        /// <summary>
        /// Writes one course to its cache file as a copy with attempts reset to 0 and every SCO's
        /// cmiParam cleared. Unlike vmUpdateCacheCourses, it creates no directories, so the cache
        /// folder for this IDNumber must already exist or File.WriteAllText throws.
        /// </summary>
        public static void vmUpdateCacheCourse(VMoodleCourse course  )
        {
            // Serializing and then deserializing gives a separate object graph, so the changes
            // below do not reach course or its SCOs.
            var lvBase = JsonWriter.Serialize(course);
            var lvMoodleCourse = JsonReader.Deserialize<VMoodleCourse>(lvBase);

            lvMoodleCourse.attempts = 0;
            // These fields are then taken straight from course instead of from the round-trip
            // copy.
            lvMoodleCourse.folder = course.folder;
            lvMoodleCourse.summary = course.summary;
            lvMoodleCourse.name = course.name;
            lvMoodleCourse.executionType = course.executionType;
            lvMoodleCourse.courseMode = course.courseMode;
            lvMoodleCourse.action = course.action;
            lvMoodleCourse.language = course.language;
            lvMoodleCourse.localization = course.localization;
            lvMoodleCourse.maxAttempt = course.maxAttempt;
            lvMoodleCourse.html = course.html;
            lvMoodleCourse.parameters = course.parameters;
            lvMoodleCourse.description = course.description;

            if (lvMoodleCourse.scos != null)
            {
                foreach (var item in lvMoodleCourse.scos)
                    item.cmiParam = null;
            }

            lvBase = JsonWriter.Serialize(lvMoodleCourse);
            File.WriteAllText(VHelperPath.vmGetCacheCoursesFileIDPath(course.IDNumber), lvBase);
        }

        /// <summary>
        /// Writes every course to the cache in the same way as vmUpdateCacheCourse, creating the
        /// cache directory and each course's directory first. These copies also drop
        /// courseDescription and cohorts, so enrolments and cohort membership never reach the
        /// cache.
        /// </summary>
        public static void vmUpdateCacheCourses(VMoodleConnect moodleConnect)
        {
            Directory.CreateDirectory(VHelperPath.vmGetCacheCoursesDirectoryPath());
            foreach (VMoodleCourse course in moodleConnect.courses)
            {
                Directory.CreateDirectory(VHelperPath.vmGetCacheCoursesDirectoryIDPath(course.IDNumber));
                var lvBase = JsonWriter.Serialize(course);
                var lvMoodleCourse = JsonReader.Deserialize<VMoodleCourse>(lvBase);
                lvMoodleCourse.attempts = 0;
                lvMoodleCourse.courseDescription = null;
                lvMoodleCourse.cohorts = null;

                lvMoodleCourse.folder = course.folder;
                lvMoodleCourse.summary = course.summary;
                lvMoodleCourse.name = course.name;
                lvMoodleCourse.executionType = course.executionType;
                lvMoodleCourse.courseMode = course.courseMode;
                lvMoodleCourse.action = course.action;
                lvMoodleCourse.language = course.language;
                lvMoodleCourse.localization = course.localization;
                lvMoodleCourse.maxAttempt = course.maxAttempt;
                lvMoodleCourse.html = course.html;
                lvMoodleCourse.parameters = course.parameters;
                lvMoodleCourse.description = course.description;

                if (lvMoodleCourse.scos != null)
                {
                    foreach (var item in lvMoodleCourse.scos)
                        item.cmiParam = null;
                }

                lvBase = JsonWriter.Serialize(lvMoodleCourse);
                File.WriteAllText(VHelperPath.vmGetCacheCoursesFileIDPath(course.IDNumber), lvBase);
            }
        }
    }
}
