/*
 * Checks how an offline course attempt takes scores, parameters and enrolments from the platform.
 * Most tests point the store at a fresh root, load the course list, and open course C1 for a
 * learner to create its first attempt and cache. They then feed replies to the VCourse and read
 * back the attempt's course structure, either in memory or from structure.json on disk. One test
 * merges CMI parameters into a bare course structure without the store. The offline store
 * collection keeps them sequential, since the root path is global.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Helper;
using Moodle;
using Pathfinding.Serialization.JsonFx;
using UsersOffline;
using Xunit;

namespace SpeechCourse.Tests
{
    [Collection("Offline store")]
    public class ScoreTests
    {
        /// <summary>
        /// Builds one platform score row; the score is a nullable int, so a row can also carry no
        /// score.
        /// </summary>
        private static VActivitiesScoreJSON Score(long attempt, long id, int? score, string status)
        {
            return new VActivitiesScoreJSON { attempt = attempt, id = id, score = score, status = status };
        }

        [Fact]
        public void PlatformScoresMergeIntoAttempts()
        {
            VMoodleConnect connect = Platform.NewRoot();
            VUser user = Platform.User();
            VCourse course = Platform.OpenCourse(connect, user);
            VCourseOneAttempt first = course.vmGetLastAttempt();
            // A max_attempts of "0" in the activities reply is expected to become 10000, and the
            // CSS file name comes from the skin JSON.
            Assert.Equal(10000, first.vpUserCourse.vpMoodleCourse.maxAttempt);
            Assert.Equal("style.css", first.vpUserCourse.vpMoodleCourse.CSS);

            // Each row names an attempt number. The rows for attempt 2, which does not exist yet,
            // are expected to create it, and the method returns the last attempt.
            VCourseOneAttempt last = course.vmUpdateActivitiesScore(user, new List<VActivitiesScoreJSON>
            {
                Score(1, 10, 60, "passed"),
                Score(1, 10, 40, "failed"),
                Score(2, 10, 90, "completed"),
                Score(2, 11, 30, "passed")
            });

            // Attempt 1 is not uploaded: scores only rise and the status stays local.
            VCMIParams one = first.vpUserCourse.vpMoodleCourse.scos.Single(s => s.id == 10).cmiParam;
            // Of 60 and 40 for unit 10, the higher score is kept.
            Assert.Equal(60, one.Vms_absolute_score);
            Assert.Null(one.Core_lesson_status);
            // Attempt 2 is created from the cache and marked uploaded, so it takes the status.
            Assert.Equal(2, last.vpAttemptID);
            Assert.True(last.vpUserCourse.vmGetIsUploaded());
            Assert.Equal("completed", last.vpUserCourse.vpMoodleCourse.scos.Single(s => s.id == 10).cmiParam.Core_lesson_status);
            Assert.True(course.vmAttemptIsComplete());
            Assert.False(first.vmAttemptIsComplete());
            // The course-wide maximum for unit 10 is attempt 2's 90, and the user course with the
            // highest score is attempt 2's.
            Assert.Equal(90, course.vmGetMaxScoreByActivity(10));
            Assert.Same(last.vpUserCourse, course.vmGetUserCourseByMaxScore());
            // The course counts as uploaded only once both attempts are; marking attempt 1 as
            // uploaded turns the result true.
            Assert.False(course.vmCoursesIsUploaded());
            first.vpUserCourse.vmSetIsUploaded();
            Assert.True(course.vmCoursesIsUploaded());
            Assert.False(course.vmIsRemediationMode());

            // Everything was saved to disk.
            VMoodleCourse stored = Platform.ReadStructure(VHelperPath.vmGetAttemptDirectoryPath("anna", "C1", 2) + "structure.json");
            Assert.Equal(30, stored.scos.Single(s => s.id == 11).cmiParam.Vms_absolute_score);

            // Category parameters are a JSON object of named scores; read and quiz map onto
            // readScore and quizScore, and the stored structure gets them too.
            VHelperUserData.vmUpdateCategoryScoreSimple(new List<VCourse> { course },
                new List<VCategoryScoreJSON> { new VCategoryScoreJSON { courseidnumber = "C1", parameters = @"{""read"":70,""quiz"":20}" } });
            Assert.Equal(70, last.vpUserCourse.vpMoodleCourse.readScore);
            Assert.Equal(20, Platform.ReadStructure(VHelperPath.vmGetAttemptDirectoryPath("anna", "C1", 2) + "structure.json").quizScore);
            // An empty parameters string sets the scores back to null.
            VHelperUserData.vmUpdateCategoryScoreSimple(new List<VCourse> { course },
                new List<VCategoryScoreJSON> { new VCategoryScoreJSON { courseidnumber = "C1", parameters = "" } });
            Assert.Null(last.vpUserCourse.vpMoodleCourse.readScore);
        }

        [Fact]
        public void ActivitiesParametersUpdateKnownUnitsAndLimits()
        {
            VMoodleConnect connect = Platform.NewRoot();
            VUser user = Platform.User();
            VCourse course = Platform.OpenCourse(connect, user);
            var activities = JsonReader.Deserialize<VActivitiesJSON>(Platform.Activities);
            // Changed limits and a partial skin: fields the new skin leaves out, such as the CSS,
            // are expected to keep their old values.
            activities.max_attempts = "3";
            activities.skin = @"{""html"":""other.html""}";
            activities.scos[0].parameters = @"{""idevice_type"":""SAS""}";
            // Unit 11 is left out of the reply and unit 12 is new.
            activities.scos[1].id = 12;
            course.vmUpdateActivitiesParameters(user, activities);

            VMoodleCourse moodleCourse = course.vmGetLastAttempt().vpUserCourse.vpMoodleCourse;
            Assert.Equal(3, moodleCourse.maxAttempt);
            Assert.Equal("other.html", moodleCourse.html);
            Assert.Equal("style.css", moodleCourse.CSS);
            Assert.Equal("SAS", moodleCourse.scos.Single(s => s.id == 10).param.type);
            // Units in the reply are updated by id, a unit left out of the reply stays, and a new
            // id is appended with the name, idnumber and type taken from the reply.
            Assert.Equal(new long[] { 10, 11, 12 }, moodleCourse.scos.Select(s => s.id));
            VMoodleSco added = moodleCourse.scos[2];
            Assert.Equal("Quiz", added.name);
            Assert.Equal("s11", added.idnumber);
            Assert.Equal("LRA", added.param.type);
        }

        [Fact]
        public void CmiParametersKeepTheHighestScoresAndTheLastStatus()
        {
            var course = new VMoodleCourse { scos = new List<VMoodleSco> { new VMoodleSco { id = 10 }, new VMoodleSco { id = 11 } } };
            // Builds a unit 10 activity whose raw score, absolute score and status are strings, as
            // in the platform's replies.
            Func<string, string, string, VScoresActivityAPI> activity = (raw, abs, status) => new VScoresActivityAPI
            {
                vpScoId = 10,
                vpParams = new List<VScoresActivityParameter>
                {
                    new VScoresActivityParameter { name = "cmi.core.score.raw", value = raw },
                    new VScoresActivityParameter { name = "cmi.vms_absolute_score", value = abs },
                    new VScoresActivityParameter { name = "cmi.core.lesson_status", value = status }
                }
            };
            // Merged in order: each score keeps its maximum (raw 70, 55, 80 gives 80; absolute 40,
            // 45, 46 gives 46, since the 90 is skipped), the status is the last one merged, and
            // unit 99 matches no unit.
            course.vmUpdateCMIParameters(new VCMIParamsAPI { vpActivities = new[]
            {
                activity("70", "40", "passed"),
                activity("55", "45", "failed"),
                new VScoresActivityAPI { vpScoId = 99, vpParams = new List<VScoresActivityParameter>() },
                // An activity with a score that is not a number is skipped, and the next is merged.
                activity("n/a", "90", "completed"),
                activity("80", "46", "incomplete")
            } });

            VCMIParams cmi = course.scos[0].cmiParam;
            Assert.Equal(80, cmi.Core_score_raw);
            Assert.Equal(46, cmi.Vms_absolute_score);
            Assert.Equal("incomplete", cmi.Core_lesson_status);
            // Unit 11 received nothing, so it has no CMI parameters at all.
            Assert.Null(course.scos[1].cmiParam);
        }

        [Fact]
        public void EnrolmentIsCheckedByDateStartInclusiveEndExclusive()
        {
            VMoodleConnect connect = Platform.NewRoot();
            VUser user = Platform.User();
            VCourse course = Platform.OpenCourse(connect, user);
            List<VEnrol> enrols = course.vmGetLastAttempt().vpUserCourse.vpMoodleCourse.courseDescription.enrols;
            DateTime today = DateTime.Now.ToUniversalTime().Date;
            // Turns a date into seconds from the epoch taken as local time, the form in which the
            // enrol start and end are compared.
            Func<DateTime, long> unix = d => (long)(d - new DateTime(1970, 1, 1, 0, 0, 0).ToLocalTime()).TotalSeconds;

            enrols.Clear();
            // An empty enrolment list means the learner is not enrolled.
            Assert.False(course.vmCheckCourseEnrol("C1", true));
            enrols.Add(new VEnrol { start = unix(today.AddDays(-3)), end = unix(today) });
            // A window that ends today does not include today: the end is exclusive.
            Assert.False(course.vmCheckCourseEnrol("C1", true));
            enrols.Add(new VEnrol { start = unix(today), end = unix(today.AddDays(1)) });
            // A window that starts today includes today: the start is inclusive.
            Assert.True(course.vmCheckCourseEnrol("C1", true));

            enrols.Clear();
            // Enrolling locally adds one entry marked NotSync, and that entry already counts as
            // enrolled.
            course.vmEnrollCourse();
            Assert.Equal(VEnumSyncState.NotSync, enrols.Single().state);
            Assert.True(course.vmCheckCourseEnrol("C1", true));

            course.vmGetLastAttempt().vpUserCourse.vpMoodleCourse.courseDescription.enrols = null;
            // With the enrolment list null, the check fails when its flag is true and passes when
            // the flag is false.
            Assert.False(course.vmCheckCourseEnrol("C1", true));
            Assert.True(course.vmCheckCourseEnrol("C1", false));
        }
    }
}
