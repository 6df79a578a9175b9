/*
 * Checks the course and unit data types: unit parameters parsed from a JSON string, XML round
 * trips of a course and a parameter list, the mapping from type codes to activity and group, and
 * the tracking payload built from CMI values. Each test builds its own objects, so the tests share
 * no state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Moodle;
using Newtonsoft.Json.Linq;
using Pathfinding.Serialization.JsonFx;
using WelnomexEng;
using Xunit;

namespace SpeechCourse.Tests
{
    public class UnitTests
    {
        [Fact]
        public void UnitSettingsAreParsedFromItsJson()
        {
            // The JSON keys differ from the fields they fill; for example, idevice_type goes to
            // type and recognition_applet_mode to mode.
            var sco = new VMoodleSco { paramStr = @"{""idevice_type"":""SRS"",""greeting"":""hello"",""recognition_applet_mode"":""practice"",
                ""default_difficulty_level_file"":""levels.xml"",""default_difficulty_level_index"":2,""allow_to_change_difficulty_level"":true,
                ""recording_time_limit"":30,""score_coefficient"":2,""layout"":{""a"":1},""task_type"":""read""}" };
            sco.vmParseParamsSCO();
            Assert.Equal("SRS", sco.param.type);
            Assert.Equal("hello", sco.param.greeting);
            Assert.Equal("practice", sco.param.mode);
            Assert.Equal("levels.xml", sco.param.difficultyFile);
            // Numbers and booleans are stored as strings, a boolean in the capitalised form that
            // .NET's ToString gives.
            Assert.Equal("2", sco.param.difficultyLevel);
            Assert.Equal("True", sco.param.allowChangeDifficulty);
            Assert.Equal("30", sco.param.recordingTimeLimit);
            Assert.Equal("2", sco.param.scoreCoefficient);
            // A nested object is kept as JSON text and can be parsed again.
            Assert.Equal(1, JObject.Parse(sco.param.layoutVariant)["a"]);
            Assert.Equal("read", sco.param.taskType);
            // A key absent from the JSON leaves its field null.
            Assert.Null(sco.param.title);

            VCMIParams cmi = sco.vmGetOrCreateCMIParams();
            // Repeated calls hand back the same instance rather than a new one.
            Assert.Same(cmi, sco.vmGetOrCreateCMIParams());
        }

        /// <summary>
        /// Writes to a string and reads it back, so a test fails if a type cannot pass through
        /// XmlSerializer in both directions.
        /// </summary>
        private static T XmlRoundTrip<T>(T value)
        {
            var serializer = new XmlSerializer(typeof(T));
            var writer = new StringWriter();
            serializer.Serialize(writer, value);
            return (T)serializer.Deserialize(new StringReader(writer.ToString()));
        }

        [Fact]
        public void CourseAndParameterListSaveAndLoadAsXml()
        {
            VMoodleCourse course = XmlRoundTrip(new VMoodleCourse
            {
                IDNumber = "C1", parameters = new Dictionary<string, object> { { "level", 2 } },
                scos = new List<VMoodleSco> { new VMoodleSco { id = 10, paramStr = "{}" } }
            });
            Assert.Equal("C1", course.IDNumber);
            Assert.Equal(10, course.scos.Single().id);

            // The constructor takes sco, key and value in that order and leaves timeModified
            // unset.
            VMoodleParam param = XmlRoundTrip(new VMoodleParamList { elements = new[] { new VMoodleParam("s10", "level", "2") } }).elements.Single();
            Assert.Equal("s10 level 2", param.sco + " " + param.key + " " + param.value);
            Assert.Null(param.timeModified);
        }

        /// <summary>
        /// Codes are matched case-sensitively: lower-case srs maps to none and to the Other group.
        /// </summary>
        [Theory]
        [InlineData("SRS", TypeActivity.SRS, TypeActiviyGroup.Reading)]
        [InlineData("OMR", TypeActivity.ObjectMatchR, TypeActiviyGroup.Quiz)]
        [InlineData("MCC", TypeActivity.CheckMicrophone, TypeActiviyGroup.Other)]
        [InlineData("default", TypeActivity.Default, TypeActiviyGroup.Other)]
        [InlineData("srs", TypeActivity.none, TypeActiviyGroup.Other)]
        public void TypeCodesAreClassified(string code, TypeActivity type, TypeActiviyGroup group)
        {
            Assert.Equal(type, VMoodleSco.vmGetTypeActivity(code));
            Assert.Equal(group, VMoodleSco.vmGetTypeActivityGroup(code));
        }

        [Fact]
        public void TrackingPayloadUsesTheCmiKeys()
        {
            var cmi = new VCMIParams
            {
                Core_score_raw = 80,
                Vms_absolute_score = 75,
                Vms_signal_snr = 12.5f,
                Core_lesson_status = "passed",
                Vms_x_amz_version_id = "v1",
                Vms_sco_time_used = new TimeSpan(1, 2, 3, 4),
                Vms_difficulty_level = 2
            };
            var track = new VTrackJSON { sco = 10, attempt = 1 };
            // vmInit copies the CMI values into data under dotted cmi keys; the version id loses
            // its vms_ prefix there.
            track.vmInit(cmi);
            JObject json = JObject.Parse(JsonWriter.Serialize(track));

            Assert.Equal(10, json["sco"]);
            JObject data = (JObject)json["data"];
            Assert.Equal(80, data["cmi.core.score.raw"]);
            Assert.Equal(75, data["cmi.vms_absolute_score"]);
            Assert.Equal(12.5, data["cmi.vms_signal_snr"]);
            Assert.Equal("passed", data["cmi.core.lesson_status"]);
            Assert.Equal("v1", data["cmi.x_amz_version_id"]);
            // A TimeSpan of 1 day 2:03:04 is written as 02:03:04, without the day, and an unset
            // total time gives 00:00:00.
            Assert.Equal("02:03:04", data["cmi.vms_sco_time_used"]);
            Assert.Equal("00:00:00", data["cmi.core.total_time"]);
            Assert.Equal(2, data["cmi.vms_difficulty_level"]);
            // Unset wpm and text produce no key at all, because the JObject indexer returns null
            // only for a missing property.
            Assert.Null(data["cmi.vms_wpm"]);
            Assert.Null(data["cmi.vms_text"]);
        }
    }
}
