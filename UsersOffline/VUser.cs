/*
 * Holds one user's profile, roles, cohorts and course data, and checks and stores it.
 * vmUpdateUserDB switches the SQLite helper to a named connection. It then writes the user row,
 * each cohort, and batched Course and users_enrols rows built from vpUserCoursesDescriptions. The
 * folder and last-attempt methods walk vpCourses, so that list must be set before they run.
 * vmEnrollUnEnrollCohort only changes the in-memory cohort list; nothing reaches the database
 * until vmUpdateUserDB runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using HelperSQLite;
using Moodle;
using Newtonsoft.Json.Serialization;
using Newtonsoft.Json;

namespace UsersOffline
{
    public enum VEnumUserState { none, demo, trial, paid, card }
    public enum VEnumCohort { Test, New, Demo, Recommended, Regular, Practice, DemoPractice, RMCurriculum } 
    public enum VEnumCourseState { Wait, Passed, Failed }

    public class VUser
    {
        #region constants for user
        /// <summary>
        /// Account state and the two dates below are plain pass-through properties; vmIsExpired
        /// compares the dates.
        /// </summary>
        public VEnumUserState vpState { get { return m_state; } set { m_state = value; } }
        public DateTime vpDateExpired { get { return m_dateExpired; } set { m_dateExpired = value; } }
        public DateTime vpDateLogon { get { return m_dateLogon; } set { m_dateLogon = value; } }
        public string vpCountry { get { return m_country; } set { m_country = value; } }
        #endregion

        #region private fields
        string m_salt;
        string m_name;
        string m_password;
        string m_token;
        string m_folder;
        string m_firstName;
        string m_lastName;
        string m_email;
        string m_city;
        string m_lang;
        string m_phone1;
        string m_phone2;
        string m_age;
        string m_levelcode;
        string m_idnumber;
        string m_country;
        VEnumUserState m_state;
        DateTime m_dateExpired;
        DateTime m_dateLogon;

        /// <summary>
        /// These lists start out null; callers must assign them before the methods that iterate
        /// them run.
        /// </summary>
        List<VCourse> m_courses;
        List<VCourseDescription> m_userCoursesDescriptions;
        List<VCohort> m_cohorts;
        List<string> m_roles;
        #endregion

        #region public access
        public string vpSalt { get { return m_salt; } set { m_salt = value; } }
        public string vpIdnumber{ get { return m_idnumber; } set { m_idnumber = value; } }
        public string vpLevelcode{ get { return m_levelcode; } set { m_levelcode = value; } }

        public string vpName { get { return m_name; } set { m_name = value; } }
        public string vpPassword { get { return m_password; } set { m_password = value; } }
        public string vpToken { get { return m_token; } set { m_token = value; } }
        public string vpFolder { get { return m_folder; } set { m_folder = value; } }
        public string vpFirstName { get { return m_firstName; } set { m_firstName = value; } }
        public string vpLastName { get { return m_lastName; } set { m_lastName = value; } }
        public string vpEmail { get { return m_email; } set { m_email = value; } }
        public string vpCity { get { return m_city; } set { m_city = value; } }
        public string vpLang { get { return m_lang; } set { m_lang = value; } }
        public string vpPhone1 { get { return m_phone1; } set { m_phone1 = value; } }
        public string vpPhone2 { get { return m_phone2; } set { m_phone2 = value; } }
        public string vpAge { get { return m_age; } set { m_age = value; } }
        public List<VCourse> vpCourses { get { return m_courses; } set { m_courses = value; } }
        public List<VCohort> vpCohorts { get { return m_cohorts; } set { m_cohorts = value; } }
        public List<VCourseDescription> vpUserCoursesDescriptions { get { return m_userCoursesDescriptions; } set { m_userCoursesDescriptions = value; } }
        public List<string> vpRoles { get { return m_roles; } set { m_roles = value; } }
        #endregion

        #region Methods

        /// <summary>
        /// Matches ignoring case by lowering both sides, so "Admin" finds "admin"; a null or empty
        /// role list gives false.
        /// </summary>
        public bool vmIsRole(string aRoleName)
        {
            bool result = false;
            if (vpRoles != null && vpRoles.Count > 0)
            {
                if (vpRoles.Find(x => x.ToLower() == aRoleName.ToLower()) != null)
                    result = true;
            }
            return result;
        }



        /// <summary>
        /// Returns the distinct non-empty folders of each course's last attempt. For example, three
        /// courses with folders "a", "", "a" give { "a" }.
        /// </summary>
        public string[] vmGetFolderCoursesContent()
        {
            List<VCourseOneAttempt> attempts = vmGetCoursesLastAttempt();
            List<string> res = new List<string>();
            foreach (VCourseOneAttempt attempt in attempts)
            {
                if (!string.IsNullOrEmpty(attempt.vpUserCourse.vpMoodleCourse.folder))
                    res.Add(attempt.vpUserCourse.vpMoodleCourse.folder);
            }
            return res.Distinct().ToArray();
        }

        /// <summary>
        /// Returns one entry per course, in vpCourses order, taken from each course's
        /// vmGetLastAttempt.
        /// </summary>
        public List<VCourseOneAttempt> vmGetCoursesLastAttempt()
        {
            List<VCourseOneAttempt> attempts = new List<VCourseOneAttempt>();
            foreach (VCourse course in this.vpCourses)
            {
                attempts.Add(course.vmGetLastAttempt());
            }
            return attempts;
        }




        /// <summary>
        /// Expired when the expiry date falls before the logon date; for example, expiring on the
        /// 1st and logging on the 2nd gives true. Equal dates give false.
        /// </summary>
        public bool vmIsExpired()
        {
            return vpDateExpired < vpDateLogon;
        }
        /// <summary>
        /// Writes the whole user to the database picked by aConnectionName and returns null on
        /// success; any failure propagates to the caller.
        /// </summary>
        public string vmUpdateUserDB(string aConnectionName)
        {
            // Must run first, because every helper call below uses whichever connection is
            // current.
            HelperSQLite.VHelperSQLite.vmSwithConnection(aConnectionName);

            try
            {
                // Note the column mapping: "Model" stores vpAge and "difficulty_level" stores
                // vpLevelcode.
                var wColumns = new VHelperSQLite.VTableColumnCollection()
                {
                  {"City",vpCity},
                  {"Country", vpCountry},
                  {"difficulty_level", vpLevelcode},
                  {"EMail", vpEmail},
                  {"ID_Number", vpIdnumber},
                  {"Lang", vpLang},
                  {"Login",vpName},
                  {"Model",vpAge},
                  {"Name_First",vpFirstName},
                  {"Name_Last",vpLastName},
                  {"Password",vpPassword},
                  {"Phone_1",vpPhone1},
                  {"Phone_2",vpPhone2},
                  {"Salt",vpSalt},
                  {"Token",vpToken}
              };

                // The "or replace" argument makes rewriting an existing login overwrite its row
                // instead of adding a second one.
                VHelperSQLite.vmInsert(@"User", wColumns, "or replace");

                // Each cohort is stored against this login, with its sync state written as the
                // enum name.
                for (int i = 0; i < vpCohorts.Count; i++)
                {
                    VDBUsers.vmDoAddCohort(vpCohorts[i].IdNumber, vpCohorts[i].name, vpName, vpCohorts[i].state.ToString());
                }


                // Both statements are built as one multi-row insert: each row appends " select
                // ?,?,?... union all", and its values go into the matching argument list in column
                // order.
                StringBuilder SqlUsersEnrols = new StringBuilder(@"insert or replace into ""users_enrols"" (Attempt,End,ID_Course,ID_Login,Start)  ");
                StringBuilder SqlCourse = new StringBuilder(@"insert or replace into ""Course"" (Attempt_Max,ID,Mode)  ");

                var ArgsUsersEnrols = new List<object>();
                var ArgsCourse = new List<object>();
                foreach (VCourseDescription course in vpUserCoursesDescriptions)
                {
                    SqlCourse.Append(" select ?,?,? union all");
                    // For example, two course descriptions give "select ?,?,? union all select
                    // ?,?,?" with six arguments.
                    ArgsCourse.AddRange(new object[] { course.attempt, course.IDNumber, course.mode });
                    foreach (VEnrol enrol in course.enrols)
                    {
                        SqlUsersEnrols.Append(" select ?,?,?,?,? union all");
                        // One row per enrol, so a course with two enrols adds ten arguments.
                        ArgsUsersEnrols.AddRange(new object[] { course.attempt, enrol.end, course.IDNumber, vpName, enrol.start });
                    }
                }
                // Removes the last 9 characters, which are the trailing "union all" after the
                // final row.
                SqlUsersEnrols.Remove(SqlUsersEnrols.Length - 9, 9);
                SqlCourse.Remove(SqlCourse.Length - 9, 9);

                int rowsAffectedCourse = 0;
                int rowsAffectedEnrol = 0;

                rowsAffectedCourse = VHelperSQLite.vmExecuteNonQuery(SqlCourse.ToString(), VHelperSQLite.vpDbConnection, true, ArgsCourse.ToArray());
                rowsAffectedEnrol = VHelperSQLite.vmExecuteNonQuery(SqlUsersEnrols.ToString(), VHelperSQLite.vpDbConnection, true, ArgsUsersEnrols.ToArray());

                // A zero row count is treated as failure, and the exception message includes the
                // SQL text.
                if (rowsAffectedCourse <= 0)
                    throw new Exception(string.Format(@"ERROR: No rows were affected. Table:Course. SQL[{0}]", SqlCourse));
                if (rowsAffectedEnrol <= 0)
                    throw new Exception(string.Format(@"ERROR: No rows were affected. Table:Enrol. SQL[{0}]", SqlUsersEnrols));

            }
            catch (Exception)
            {
                throw;
            }
            return null;
        }

        /// <summary>
        /// Succeeds only when the login equals vpName exactly, case included. The stored vpPassword
        /// must also equal vmMd5Sum of the password followed by the salt. Any exception while
        /// hashing gives false.
        /// </summary>
        public bool vmCheckPassword(string login, string password)
        {
            try
            {
                string passwd = VHelperUserData.vmMd5Sum(password + m_salt);

                if (login == m_name && passwd == m_password)
                    return true;
            }
            catch
            {
                return false;
            }
            return false;
        }

        # endregion

        /// <summary>
        /// Appends a cohort entry without checking for duplicates. The given state is persisted
        /// later by vmUpdateUserDB.
        /// </summary>
        public void vmEnrollUnEnrollCohort(string aIdNumber, string aName, Moodle.VEnumSyncState aState)
        {
            vpCohorts.Add(new VCohort { IdNumber=aIdNumber, name=aName, state=aState});
        }

    }
}
