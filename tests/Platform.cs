using System.Collections.Generic;
using System.IO;
using Helper;
using Moodle;
using Pathfinding.Serialization.JsonFx;
using UsersOffline;

namespace SpeechCourse.Tests
{
    /// <summary>Replies shaped like the learning platform's, and a learner in a temporary root.</summary>
    public static class Platform
    {
        public const string CourseList = @"[
          {""categoryidnumber"":""cat1"",""name"":""Reading 1"",""id"":""C1"",""content"":""folder1"",""description"":""First"",
           ""enrol"":""[{\""start\"":1}]"",""cohorts"":""[\""RM-Demo\"",\""RM-Practice\""]"",""executiontype"":""free"",""curriculumtype"":""std"",
           ""mode"":""assessment"",""isfavorite"":""True"",""params"":""{\""level\"":2,\""voice\"":\""f\""}""},
          {""categoryidnumber"":""cat1"",""name"":""Reading 2"",""id"":""C2"",""content"":""folder2"",""enrol"":""0"",""cohorts"":""[]"",
           ""mode"":""remediation"",""isfavorite"":""yes"",""params"":""plain""},
          {""categoryidnumber"":""cat2"",""name"":""Reading 3"",""id"":""C3"",""enrol"":""[]""}
        ]";

        public const string Activities = @"{""ss_model"":""default"",""mode"":""assessment"",""max_attempts"":""0"",
          ""skin"":""{\""html\"":\""skin.html\"",\""skin\"":\""style.css\"",\""localization\"":\""loc.xml\"",\""action\"":\""action.js\""}"",
          ""scos"":[
            {""idnumber"":""s10"",""id"":10,""name"":""Read"",""type"":""SRS"",""params"":""{\""idevice_type\"":\""SRS\"",\""greeting\"":\""hi\"",\""recognition_applet_mode\"":\""practice\"",\""default_difficulty_level_file\"":\""levels.xml\""}"",""props"":""{}""},
            {""idnumber"":""s11"",""id"":11,""name"":""Quiz"",""type"":""LRA"",""params"":""{\""idevice_type\"":\""LRA\""}"",""props"":""{}""}
          ]}";

        public static VUser User()
        {
            return new VUser { vpName = "anna", vpToken = "tok" };
        }

        /// <summary>Points the store at a new temporary root and returns the platform's course list.</summary>
        public static VMoodleConnect NewRoot()
        {
            VHelperPath.vpRootPath = TestDb.NewFolder();
            return VHelperUserData.vmLoadCourseListFromJSONObject(JsonReader.Deserialize<List<VCourseJSON>>(CourseList));
        }

        /// <summary>
        /// What a host does when a learner opens course C1: cache the list, create the first attempt,
        /// take the course's activities, save the attempt and cache the course with its units.
        /// </summary>
        public static VCourse OpenCourse(VMoodleConnect connect, VUser user)
        {
            VHelperUserData.vmUpdateCacheCourses(connect);
            var course = new VCourse { vpIDNumber = "C1" };
            VCourseOneAttempt attempt = course.vmCreateNewAttempt(user, connect.vmGetCourse("C1"));
            course.vmUpdateActivities(user, JsonReader.Deserialize<VActivitiesJSON>(Activities));
            attempt.vmSave();
            VHelperUserData.vmUpdateCacheCourse(attempt.vpUserCourse.vpMoodleCourse);
            return course;
        }

        public static VMoodleCourse ReadStructure(string path)
        {
            return JsonReader.Deserialize<VMoodleCourse>(File.ReadAllText(path));
        }
    }
}
