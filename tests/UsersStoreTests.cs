/*
 * Saves a learner with cohorts and course enrolments to a new SQLite database built from
 * Users.sql, loads it back and checks its fields, the password check and the VDBUsers helpers
 * against the same tables. TestDb.Create makes each new database the library's current connection.
 * The VDBUsers calls take no database name and rely on that connection. NewUser supplies the
 * sample learner both tests start from.
 */
using System.Collections.Generic;
using System.Linq;
using HelperSQLite;
using Moodle;
using UsersOffline;
using Xunit;

namespace SpeechCourse.Tests
{
    /// <summary>
    /// Both tests switch the library's current connection, so they must not run alongside other
    /// classes that do the same.
    /// </summary>
    [Collection("SQLite connections")]
    public class UsersStoreTests
    {
        private static VUser NewUser()
        {
            // The stored password is the MD5 sum of the password followed by the salt, and the
            // check below succeeds with the plain password alone.
            var user = new VUser
            {
                vpName = "anna", vpSalt = "s1", vpPassword = VHelperUserData.vmMd5Sum("secret" + "s1"),
                vpToken = "tok", vpFirstName = "Anna", vpLastName = "Lee", vpEmail = "a@b.c", vpCity = "Oslo",
                vpCountry = "NO", vpLang = "en", vpPhone1 = "1", vpPhone2 = "2", vpAge = "7", vpIdnumber = "42",
                vpLevelcode = "3",
                vpCohorts = new List<VCohort>
                {
                    new VCohort { IdNumber = "c1", name = "RM-Demo", state = VEnumSyncState.SyncFromDB },
                    new VCohort { IdNumber = "c2", name = "RM-Practice", state = VEnumSyncState.NotSync }
                },
                vpUserCoursesDescriptions = new List<VCourseDescription>
                {
                    new VCourseDescription { IDNumber = "C1", attempt = 2, mode = "assessment",
                        enrols = new List<VEnrol> { new VEnrol { start = 100, end = 200 }, new VEnrol { start = 300, end = 0 } } },
                    new VCourseDescription { IDNumber = "C2", attempt = 0, mode = "practice",
                        enrols = new List<VEnrol> { new VEnrol { start = 5, end = 6 } } }
                }
            };
            return user;
        }

        [Fact]
        public void SavedLearnerLoadsBackAndChecksThePassword()
        {
            string db = TestDb.Create("Users.sql");
            VUser saved = NewUser();
            saved.vmUpdateUserDB(db);
            // Saving again replaces the rows rather than adding to them.
            saved.vmUpdateUserDB(db);

            VUser user = VHelperUserData.vmLoadUserDB("anna", db);
            Assert.Equal("Anna", user.vpFirstName);
            Assert.Equal("Lee", user.vpLastName);
            Assert.Equal("tok", user.vpToken);
            Assert.Equal("7", user.vpAge);
            Assert.Equal("42", user.vpIdnumber);
            Assert.Equal("NO", user.vpCountry);
            Assert.Equal("3", user.vpLevelcode);
            // Cohorts and enrolments are sorted before comparing, so the test does not depend on
            // row order; states come back by enum name.
            Assert.Equal(new[] { "c1:RM-Demo:SyncFromDB", "c2:RM-Practice:NotSync" },
                         user.vpCohorts.Select(c => c.IdNumber + ":" + c.name + ":" + c.state).OrderBy(x => x));

            VCourseDescription c1 = user.vpUserCoursesDescriptions.Single(c => c.IDNumber == "C1");
            Assert.Equal(2, c1.attempt);
            Assert.Equal("assessment", c1.mode);
            // An enrolment end of 0 is kept as stored.
            Assert.Equal(new[] { "100-200", "300-0" }, c1.enrols.Select(e => e.start + "-" + e.end).OrderBy(x => x));
            // A stored attempt of 0 is read as the first attempt.
            Assert.Equal(1, user.vpUserCoursesDescriptions.Single(c => c.IDNumber == "C2").attempt);

            Assert.True(user.vmCheckPassword("anna", "secret"));
            Assert.False(user.vmCheckPassword("anna", "wrong"));
            // An unknown user name loads as null rather than an empty user.
            Assert.Null(VHelperUserData.vmLoadUserDB("nobody", db));
        }

        [Fact]
        public void DBUsersHelpersWorkOnTheSameSchema()
        {
            string db = TestDb.Create("Users.sql");
            VUser user = NewUser();
            // Only course C1 is saved, with its two enrolments.
            user.vpUserCoursesDescriptions.RemoveAt(1);
            user.vmUpdateUserDB(db);

            // Each of these helpers reports 1 here.
            Assert.Equal(1L, VDBUsers.vmEdEnrollUser(2, 900, 77, "anna", 800));
            Assert.Equal(1L, VDBUsers.vmDoAddCohort("c3", "RM-New", "anna", "NotSync"));
            // Deleting all of the user's enrolments reports 3: C1's two plus the one just added.
            Assert.Equal(3L, VDBUsers.vmDlUserEnrollsAll("anna"));
            VUser loaded = VHelperUserData.vmLoadUserDB("anna", db);
            // With its enrolments gone the user has no course descriptions, while all three
            // cohorts (two saved, one added) remain.
            Assert.Empty(loaded.vpUserCoursesDescriptions);
            Assert.Equal(3, loaded.vpCohorts.Count);
        }
    }
}
