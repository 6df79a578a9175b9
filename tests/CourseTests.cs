/*
 * Exercises the offline store through the public helpers: courses from a fixture connection, the
 * course cache that VHelperUserData writes, attempt folders and their structure.json files, and a
 * reload of everything from disk. Both tests write under the static VHelperPath.vpRootPath, which
 * is why they share an xUnit collection and run one at a time.
 */
using System;
using System.IO;
using System.Linq;
using Helper;
using Moodle;
using UsersOffline;
using Xunit;

namespace SpeechCourse.Tests
{
    [Collection("Offline store")]
    public class CourseTests
    {
        [Fact]
        public void CourseListTurnsIntoCoursesAndCacheFiles()
        {
            VMoodleConnect connect = Platform.NewRoot();
            VMoodleCourse c1 = connect.vmGetCourse("C1");
            Assert.True(c1.isFavorite);
            Assert.Equal("folder1", c1.folder);
            Assert.Equal(2, Convert.ToInt32(c1.parameters["level"]));
            Assert.Equal(new[] { "RM-Demo", "RM-Practice" }, c1.cohorts.Select(c => c.name));
            Assert.Single(c1.courseDescription.enrols);
            Assert.Empty(connect.vmGetCourse("C2").courseDescription.enrols);
            Assert.Null(connect.vmGetCourse("C2").parameters);
            Assert.False(connect.vmGetCourse("C2").isFavorite);

            VHelperUserData.vmUpdateCacheCourses(connect);
            VMoodleCourse cached = Platform.ReadStructure(VHelperPath.vmGetCacheCoursesFileIDPath("C1"));
            // The cache file keeps the course name and parameters but not its description or
            // cohorts.
            Assert.Null(cached.courseDescription);
            Assert.Null(cached.cohorts);
            Assert.Equal("Reading 1", cached.name);
            Assert.Equal(2, Convert.ToInt32(cached.parameters["level"]));

            connect.vmRemoveCourse("C3");
            Assert.Null(connect.vmGetCourse("C3"));
            Assert.Equal(2, connect.courses.Count);
        }

        [Fact]
        public void AttemptsAreCreatedSavedAndReloadedFromDisk()
        {
            VMoodleConnect connect = Platform.NewRoot();
            VUser user = Platform.User();
            VCourse course = Platform.OpenCourse(connect, user);
            VCourseOneAttempt first = course.vmGetLastAttempt();
            Assert.Equal(1, first.vpAttemptID);
            // With attempt 1 in place, asking for a new attempt hands back that same object, and
            // the course folder still holds only folder 1.
            Assert.Same(first, course.vmCreateNewAttempt(user, connect.vmGetCourse("C1")));
            string attemptPath = VHelperPath.vmGetAttemptDirectoryPath("anna", "C1", 1);
            // Each unit gets its own folder under the attempt, named by its unit number (10 and 11
            // here).
            Assert.True(Directory.Exists(attemptPath + "10"));
            Assert.True(Directory.Exists(attemptPath + "11"));
            Assert.Equal(new[] { "1" }, new DirectoryInfo(VHelperPath.vmGetUserCourseDirectoryPath("anna", "C1")).GetDirectories().Select(d => d.Name));

            first.vpUserCourse.vpMoodleCourse.scos[0].vmGetOrCreateCMIParams().Vms_absolute_score = 70;
            first.vmSave();
            VMoodleCourse stored = Platform.ReadStructure(attemptPath + "structure.json");
            Assert.Equal(70, stored.scos[0].cmiParam.Vms_absolute_score);
            // The score is written under its JSON key cmi.vms_absolute_score, not under the
            // property name.
            Assert.Contains("\"cmi.vms_absolute_score\":70", File.ReadAllText(attemptPath + "structure.json"));
            Assert.Equal("practice", stored.scos[0].param.mode);

            // The cached course holds the units but no attempt or unit scores.
            VCourseOneAttempt second = course.vmIncrementAttempt("anna", "tok");
            Assert.Equal(2, second.vpAttemptID);
            Assert.Null(second.vpUserCourse.vpMoodleCourse.scos[0].cmiParam);
            VCourseOneAttempt fifth = course.vmCreateNewAttempt("anna", "tok", 5);
            // An attempt number given outright is used as is and recorded in that attempt's
            // structure.json.
            Assert.Equal(5, Platform.ReadStructure(VHelperPath.vmGetAttemptDirectoryPath("anna", "C1", 5) + "structure.json").attempts);

            // The name is changed in memory only, so seeing it after the reload shows that a
            // loaded attempt takes course data from the connection and unit scores from disk.
            connect.vmGetCourse("C1").name = "Reading One";
            var loaded = VHelperUserData.vmLoadUserData(connect, user);
            VCourse reloaded = Assert.Single(loaded);
            Assert.Equal("C1", reloaded.vpIDNumber);
            Assert.Equal(new long[] { 1, 2, 5 }, reloaded.vpAttempts.Select(a => a.vpAttemptID));
            VCourseOneAttempt one = reloaded.vpAttempts.Single(a => a.vpAttemptID == 1);
            Assert.Equal(70, one.vpUserCourse.vpMoodleCourse.scos[0].cmiParam.Vms_absolute_score);
            Assert.Equal("Reading One", one.vpUserCourse.vpMoodleCourse.name);
            // After a load every unit knows its place: unit 10 of attempt 1.
            Assert.Equal(10, one.vpUserCourse.vpMoodleCourse.scos[0].scoStructure.sco);
            Assert.Equal(1, one.vpUserCourse.vpMoodleCourse.scos[0].scoStructure.attempt);
            // The next attempt follows the highest number, 5, not the count of three attempts.
            Assert.Equal(6, reloaded.vmIncrementAttempt("anna", "tok").vpAttemptID);

            // A learner who never opened a course loads with none.
            Assert.Empty(VHelperUserData.vmLoadUserData(connect, new VUser { vpName = "ben" }));
        }
    }
}
