/*
 * Checks how a learner record is built and updated from logon replies. A token reply creates the
 * user; a profile reply fills the name, roles, paid state and expiry; a cohort list and an enrol
 * call fill its cohorts. The other cases check that a status without a numeric end keeps the
 * default expiry, and that a course's type follows its cohort names. The tests share the offline
 * store collection, so xUnit runs them one at a time with other tests that move the store's root
 * path.
 */
using System;
using System.Collections.Generic;
using Helper;
using Moodle;
using Newtonsoft.Json;
using UsersOffline;
using Xunit;

namespace SpeechCourse.Tests
{
    [Collection("Offline store")]
    public class LearnerTests
    {
        /// <summary>
        /// Parses a JSON reply into the untyped dictionary that the helper methods take, so
        /// strings, numbers, nulls and arrays arrive as the deserializer leaves them.
        /// </summary>
        private static Dictionary<string, object> Reply(string json)
        {
            return JsonConvert.DeserializeObject<Dictionary<string, object>>(json);
        }

        [Fact]
        public void LearnerIsBuiltFromTheLogonReplies()
        {
            // The token string "false" gives no user, while "abc" gives a user that carries that
            // token.
            Assert.Null(VHelperUserData.vmCreateUserSimple(Reply(@"{""token"":""false""}")));
            VUser user = VHelperUserData.vmCreateUserSimple(Reply(@"{""token"":""abc""}"));
            Assert.Equal("abc", user.vpToken);

            DateTime logon = new DateTime(2026, 6, 1, 12, 0, 0);
            VHelperUserData.vmUpdateUserSimple(user, Reply(@"{""firstname"":""Anna"",""lastname"":""Lee"",""roles"":[""Student"",""Tester""],""status"":""PAID"",""status_end"":1780000000}"), logon);
            Assert.Equal("Anna", user.vpFirstName);
            Assert.Equal("Lee", user.vpLastName);
            Assert.Equal(VEnumUserState.paid, user.vpState);
            // status_end is expected to be read as Unix seconds: the expected value adds
            // 1780000000 seconds to the UTC epoch converted to local time, so the check holds in
            // any time zone.
            Assert.Equal(new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).ToLocalTime().AddSeconds(1780000000), user.vpDateExpired);
            Assert.True(user.vmIsExpired());
            // Role checks ignore case: "Student" in the reply matches "student", and a role not in
            // the reply is false.
            Assert.True(user.vmIsRole("student"));
            Assert.False(user.vmIsRole("teacher"));

            // The cohort list sets the first cohort from its id and title, and the enrol call
            // appends a second cohort whose state is the NotSync value passed in.
            VHelperUserData.vmUpdateUserCohortsSimple(user, new List<VCohortListJSON> { new VCohortListJSON { id = "7", title = "RM-Demo" } });
            user.vmEnrollUnEnrollCohort("8", "RM-New", VEnumSyncState.NotSync);
            Assert.Equal("7", user.vpCohorts[0].IdNumber);
            Assert.Equal("RM-Demo", user.vpCohorts[0].name);
            Assert.Equal(VEnumSyncState.NotSync, user.vpCohorts[1].state);
        }

        [Theory]
        [InlineData(@"{""status"":""trial"",""status_end"":null}", VEnumUserState.trial)]
        [InlineData(@"{""status"":""demo"",""status_end"":""soon""}", VEnumUserState.demo)]
        [InlineData(@"{""status"":""card""}", VEnumUserState.card)]
        [InlineData(@"{""status"":""gold"",""status_end"":5}", VEnumUserState.none)]
        public void StatusWithoutAReadableEndNeverExpires(string reply, VEnumUserState state)
        {
            var user = new VUser();
            VHelperUserData.vmUpdateUserSimple(user, Reply(reply), DateTime.Now);
            Assert.Equal(state, user.vpState);
            // Each of these statuses either has no end or an end that is null, text or a number,
            // and each gets the same fixed default expiry date; the unknown status "gold" maps to
            // none.
            Assert.Equal(new DateTime(2100, 1, 1), user.vpDateExpired);
            Assert.False(user.vmIsExpired());
        }

        [Theory]
        [InlineData(@"[""RM-Demo"",""rm-practice""]", VEnumCohort.DemoPractice)]
        [InlineData(@"[""RM-Practice""]", VEnumCohort.Practice)]
        [InlineData(@"[""other""]", VEnumCohort.Regular)]
        public void CourseTypeComesFromItsCohortNames(string cohorts, VEnumCohort type)
        {
            // Points the store at a fresh root so that course loading writes nothing into another
            // test's folder.
            Platform.NewRoot();
            var course = VHelperUserData.vmLoadCourseListFromJSONObject(new List<VCourseJSON> { new VCourseJSON { idNumber = "C9", cohorts = cohorts } }).courses[0];
            var userCourse = new VUserCourse();
            userCourse.vmLoadOrUpdateStorageStructure(course, "anna", "tok", 1);
            Assert.Equal(type, userCourse.vpType);
        }
    }
}
