/*
 * Holds the course data model exchanged with the server as XML through XmlSerializer, and as JSON
 * through both Newtonsoft.Json and JsonFx attributes. A VMoodleCourse owns a list of VMoodleSco
 * entries, and vmUpdateCMIParameters merges incoming CMI activity results into the matching SCO's
 * cmiParam, keeping the higher score. Each SCO carries its settings as a raw JSON string,
 * paramStr, which vmParseParamsSCO unpacks into a VMoodleScoParams object. Two static methods map
 * an activity type code to a TypeActivity value and then to a coarser group. Runtime-only members
 * are excluded from serialization with XmlIgnore and both JsonIgnore attributes.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using WelnomexEng;
using System.Xml;
using Newtonsoft.Json;
using JsonNameAttribute = Pathfinding.Serialization.JsonFx.JsonNameAttribute;

namespace Moodle
{
    /// <summary>
    /// Wrapper for a flat parameter list: XmlArray writes an Items element that holds one Parameter
    /// element per entry. It has the same root name, namespace and shape as VMoodleParams below, so
    /// the same XML document deserializes into either class.
    /// </summary>
    [XmlRoot("Parameters", Namespace = "http://welnomex.com/moodle")]
    public class VMoodleParamList
    {
        [XmlArray("Items"), XmlArrayItem("Parameter")]
        public VMoodleParam[] elements;
    }

    /// <summary>
    /// Same root, namespace and array mapping as VMoodleParamList, so the two classes are
    /// interchangeable for XmlSerializer.
    /// </summary>
    [XmlRoot("Parameters", Namespace = "http://welnomex.com/moodle")]
    public class VMoodleParams
    {
        [XmlArray("Items"), XmlArrayItem("Parameter")]
        public VMoodleParam[] elements;
    }

    /// <summary>
    /// One key/value pair tied to an SCO by the sco string, with an optional modification time.
    /// </summary>
    [Serializable]
    [XmlRoot("Parameter", Namespace = "http://welnomex.com/moodle")]
    public class VMoodleParam
    {
        [XmlElement("SCO")]
        public string sco { get; set; }

        [XmlElement("Key")]
        public string key { get; set; }

        [XmlElement("Value")]
        public string value { get; set; }
        /// <summary>
        /// Nullable, so a parameter built with the three-argument constructor carries no time at
        /// all rather than zero.
        /// </summary>
        [XmlElement("TimeModified")]
        public long? timeModified { get; set; }

        /// <summary>
        /// For the XML serializer, which needs a parameterless constructor.
        /// </summary>
        public VMoodleParam() { }

        /// <summary>
        /// Sets sco, key and value only; timeModified stays null.
        /// </summary>
        public VMoodleParam(string sco, string key, string value)
        {
            this.key = key;
            this.value = value;
            this.sco = sco;
        }
    }

    /// <summary>
    /// Root object for one course. It holds the SCO list that vmUpdateCMIParameters searches by id,
    /// plus display, skin and scoring settings.
    /// </summary>
    [Serializable]
    [XmlRoot("Course", Namespace = "http://welnomex.com/moodle/course")]
    public class VMoodleCourse
    {
        /// <summary>
        /// Backing field for isDrop. It only ever moves from false to true (see the setter).
        /// </summary>
        private bool m_isDrop;

        /// <summary>
        /// vmUpdateCMIParameters calls Find on this list with no null check, so it must be
        /// populated before CMI results are merged; otherwise each activity with parameters throws
        /// inside the try and is only logged.
        /// </summary>
        [XmlArray("Scos"), XmlArrayItem("Sco", Namespace = "http://welnomex.com/moodle/sco")]
        public List<VMoodleSco> scos;

        [XmlArray("diffFiles"), XmlArrayItem("diffFile", Namespace = "http://welnomex.com/moodle")]
        public List<string> difficultyFile;

        /// <summary>
        /// Both the wrapper and each item element are named Cohorts, in the moodle namespace.
        /// </summary>
        [XmlArray("Cohorts"), XmlArrayItem("Cohorts", Namespace = "http://welnomex.com/moodle")]
        public List<VCohort> cohorts;

        /// <summary>
        /// Properties with no XmlElement attribute are serialized under their member names. The XML
        /// serializer cannot write a dictionary, so this one is left out of the XML.
        /// </summary>
        [XmlIgnore]
        public Dictionary<string, object> parameters { get; set; }
        public int? quizScore { get; set; }
        public int? readScore { get; set; }
        public int maxAttempt { get; set; }
        public string courseMode { get; set; }
        public VCourseDescription courseDescription { get; set; }
        public string description { get; set; }
        public bool isActual { get; set; }

        /// <summary>
        /// One-way latch: the setter stores a value only when the flag is currently false and the
        /// new value is true. Example: set true gives true; a later set to false leaves it true.
        /// XmlSerializer goes through this setter too, so deserialized XML can raise the flag but
        /// never clear it.
        /// </summary>
        public bool isDrop
        {
            get
            {
                return m_isDrop;
            }
            set
            {
                if (!m_isDrop && value)
                    m_isDrop = value;
            }
        }
        public bool isUpload { get; set; }
        public string token { get; set; }
        [XmlElement("IDNumber")]
        public string IDNumber { get; set; }

        [XmlElement("Name")]
        public string name { get; set; }

        [XmlElement("Timelimit")]
        public float? timeLimit { get; set; }

        [XmlElement("Summary")]
        public string summary { get; set; }

        [XmlElement("Folder")]
        public string folder { get; set; }

        [XmlElement("Categoryidnumber")]
        public string categoryidnumber { get; set; }

        /// <summary>
        /// Non-nullable long, so a missing Attempts element leaves it at 0.
        /// </summary>
        [XmlElement("Attempts")]
        public long attempts { get; set; }

        /// <summary>
        /// The Layoutskin element lands in html; Localizationskin, Styleskin and Actionsskin below
        /// follow the same pattern into localization, CSS and action.
        /// </summary>
        [XmlElement("Layoutskin")]
        public string html { get; set; }

        [XmlElement("Localizationskin")]
        public string localization { get; set; }

        [XmlElement("Styleskin")]
        public string CSS { get; set; }

        [XmlElement("Actionsskin")]
        public string action { get; set; }

        [XmlElement("Executiontype")]
        public string executionType { get; set; }

        [XmlElement("Curriculumtype")]
        public string curriculumType { get; set; } 

        [XmlElement("isFavorite")]
        public bool isFavorite { get; set; }

        [XmlElement("Language")]
        public string language { get; set; }

        /// <summary>
        /// Kept as an unparsed JSON string; nothing in this class reads it.
        /// </summary>
        [XmlElement("CourseScore")]
        public string courseScoreJSON { get; set; }

        /// <summary>
        /// Merges one CMI result set into this course's SCOs. For each activity with parameters, it
        /// finds the SCO whose id equals vpScoId, makes sure that SCO has a cmiParam, and then
        /// updates raw score, absolute score and lesson status from the named cmi parameters.
        /// Scores only ever rise, while lesson status is overwritten. An activity with no matching
        /// SCO is ignored silently.
        /// </summary>
        public void vmUpdateCMIParameters(VCMIParamsAPI cmi)
        {
            // A null result set or a null activity list makes the call a no-op.
            if (cmi == null || cmi.vpActivities == null)
                return;

            string lvCourseRawScore = cmi.vpCourseScore;
            // A non-numeric score makes int.Parse throw. The catch below logs it and skips the
            // rest of that activity only, so later activities are still merged.
            foreach (var lvScoresActivity in cmi.vpActivities)
            {
                // The try sits inside the loop, so a failure such as a non-numeric score or a null
                // scos list aborts only the current activity.
                try
                {
                    // Activities with no parameter list contribute nothing.
                    if (lvScoresActivity.vpParams == null)
                        continue;

                    // List.Find returns the first SCO with that id, or null when none matches.
                    VMoodleSco lvCourseSco = scos.Find(x => x.id == lvScoresActivity.vpScoId);
                    if (lvCourseSco != null)
                    {
                        // Created lazily, so the max comparisons below start from null instead of
                        // a prior value.
                        if (lvCourseSco.cmiParam == null)
                            lvCourseSco.cmiParam = new VCMIParams();

                        // Parameter names are matched exactly and case-sensitively; if several
                        // share a name, Find takes the first.
                        VScoresActivityParameter lvCoreScoreRaw = lvScoresActivity.vpParams.Find(x => x.name == "cmi.core.score.raw");
                        if (lvCoreScoreRaw != null)
                        {
                            // int.Parse rejects decimals, so a value like "75.5" throws here; the
                            // catch logs it and skips the absolute score and status for this
                            // activity.
                            int lvRawScore = int.Parse(lvCoreScoreRaw.value);
                            // Keeps the best raw score: an unset score takes the incoming value,
                            // otherwise it is replaced only by a strictly higher one. Example:
                            // stored 60 with incoming 45 stays 60; incoming 80 becomes 80.
                            if (lvCourseSco.cmiParam.Core_score_raw == null || (lvRawScore > lvCourseSco.cmiParam.Core_score_raw.GetValueOrDefault() && lvCourseSco.cmiParam.Core_score_raw != null))
                                lvCourseSco.cmiParam.Core_score_raw = lvRawScore;
                        }

                        VScoresActivityParameter lvCoreScoreAbs = lvScoresActivity.vpParams.Find(x => x.name == "cmi.vms_absolute_score");
                        if (lvCoreScoreAbs != null)
                        {
                            int lvAbsScore = int.Parse(lvCoreScoreAbs.value);
                            // Same keep-the-highest rule as the raw score, applied to the absolute
                            // score.
                            if (lvCourseSco.cmiParam.Vms_absolute_score == null || (lvAbsScore > lvCourseSco.cmiParam.Vms_absolute_score.GetValueOrDefault() && lvCourseSco.cmiParam.Vms_absolute_score != null))
                                lvCourseSco.cmiParam.Vms_absolute_score = lvAbsScore;
                        }

                        // Status is not compared. When several activities map to the same SCO, the
                        // last one processed wins.
                        VScoresActivityParameter lvCoreLessonStatus = lvScoresActivity.vpParams.Find(x => x.name == "cmi.core.lesson_status");
                        if (lvCoreLessonStatus != null)
                            lvCourseSco.cmiParam.Core_lesson_status = lvCoreLessonStatus.value;
                    }
                }
                catch (Exception exc)
                {
                    // Reports the SCO id and the exception message, then continues with the next
                    // activity.
                    VLog.vmLogError(string.Format("ERROR: vmUpdateCMIParameters : SCO {0} : {1}.", lvScoresActivity.vpScoId, exc.Message));
                }
            }
        }
    }

    /// <summary>
    /// One course item (SCO). Its id links it to CMI results, paramStr holds its JSON settings, and
    /// param and cmiParam hold the parsed settings and the tracked results.
    /// </summary>
    [Serializable, XmlRoot("Sco", Namespace = "http://welnomex.com/moodle/sco")]
    public class VMoodleSco
    {
        [XmlElement("idnumber")]
        public string idnumber;

        [XmlElement("Id")]
        public long id;

        [XmlElement("Name")]
        public string name;

        [XmlElement("ParentKey")]
        public string parentKey;

        [XmlElement("Key")]
        public string key;

        /// <summary>
        /// JSON object text that vmParseParamsSCO reads into param.
        /// </summary>
        [XmlElement("ScoParams")]
        public string paramStr;

        [XmlElement("ScoProperties")]
        public string propertiesStr;

        /// <summary>
        /// Runtime-only structure, excluded from XML and from both JSON libraries, so it never
        /// survives a round trip.
        /// </summary>
        [JsonIgnore]
        [XmlIgnore]
        [Pathfinding.Serialization.JsonFx.JsonIgnore]
        public VStructureSCO scoStructure;

        /// <summary>
        /// Filled by vmParseParamsSCO. It has no XML attribute, so XmlSerializer writes it under
        /// the field name.
        /// </summary>
        public VMoodleScoParams param;
        /// <summary>
        /// Created on demand by vmGetOrCreateCMIParams or vmUpdateCMIParameters, and updated there
        /// with the best scores and the latest lesson status.
        /// </summary>
        public VCMIParams cmiParam;

        // activity
        [JsonIgnore]
        [XmlIgnore]
        [Pathfinding.Serialization.JsonFx.JsonIgnore]
        public List<VActivityCondition> ppConditions { get; set; }

        #region methods
        /// <summary>
        /// Rebuilds param from paramStr on every call, discarding any earlier parsed values. Each
        /// known JSON key is copied as text into the field with the matching XML element name, and
        /// keys that are absent leave their field null. Values go through object.ToString, so a
        /// JSON number 3 becomes "3" and true becomes "True". paramStr must hold a JSON object, and
        /// a key present with a JSON null value makes ToString throw.
        /// </summary>
        public void vmParseParamsSCO()
        {
            param = new VMoodleScoParams();
            // Newtonsoft parses into a string-keyed dictionary. Scalar values arrive boxed
            // (string, long, double, bool) and nested values as JSON tokens, which ToString turns
            // back into JSON text.
            Dictionary<string, object> deserializedObject = JsonConvert.DeserializeObject<Dictionary<string, object>>(paramStr);
            if (deserializedObject.ContainsKey("idevice_type"))
                param.type = deserializedObject["idevice_type"].ToString();

            if (deserializedObject.ContainsKey("title_id"))
                param.title = deserializedObject["title_id"].ToString();

            if (deserializedObject.ContainsKey("show_title_name"))
                param.showTitle = deserializedObject["show_title_name"].ToString();

            if (deserializedObject.ContainsKey("local_content"))
                param.localFolder = deserializedObject["local_content"].ToString();

            if (deserializedObject.ContainsKey("show_title_author"))
                param.showAuthor = deserializedObject["show_title_author"].ToString();

            if (deserializedObject.ContainsKey("recording_time_out"))
                param.recordingTimeOut = deserializedObject["recording_time_out"].ToString();

            if (deserializedObject.ContainsKey("recording_time_limit"))
                param.recordingTimeLimit = deserializedObject["recording_time_limit"].ToString();

            if (deserializedObject.ContainsKey("number_of_recording_attempts"))
                param.numberOfRecordingAttempts = deserializedObject["number_of_recording_attempts"].ToString();

            if (deserializedObject.ContainsKey("greeting"))
                param.greeting = deserializedObject["greeting"].ToString();

            if (deserializedObject.ContainsKey("recognition_applet_mode"))
                param.mode = deserializedObject["recognition_applet_mode"].ToString();

            if (deserializedObject.ContainsKey("default_difficulty_level_file"))
                param.difficultyFile = deserializedObject["default_difficulty_level_file"].ToString();

            if (deserializedObject.ContainsKey("default_difficulty_level_index"))
                param.difficultyLevel = deserializedObject["default_difficulty_level_index"].ToString();

            if (deserializedObject.ContainsKey("allow_to_change_difficulty_level"))
                param.allowChangeDifficulty = deserializedObject["allow_to_change_difficulty_level"].ToString();

            if (deserializedObject.ContainsKey("time_limit"))
                param.timeLimit = deserializedObject["time_limit"].ToString();

            if (deserializedObject.ContainsKey("play_intro_audio"))
                param.playIntroAudio = deserializedObject["play_intro_audio"].ToString();

            if (deserializedObject.ContainsKey("playback_limit"))
                param.playbackLimit = deserializedObject["playback_limit"].ToString();

            if (deserializedObject.ContainsKey("auto_play_passage_audio"))
                param.autoPlayPassageAudio = deserializedObject["auto_play_passage_audio"].ToString();

            if (deserializedObject.ContainsKey("auto_play_question_audio"))
                param.autoPlayQuestionAudio = deserializedObject["auto_play_question_audio"].ToString();

            if (deserializedObject.ContainsKey("allow_to_play_question_answer_in_native_language"))
                param.allowToPlayQuestionAnswerInNativeLanguage = deserializedObject["allow_to_play_question_answer_in_native_language"].ToString();

            if (deserializedObject.ContainsKey("allow_to_play_text_in_native_language"))
                param.allowToPlayTextInNativeLanguage = deserializedObject["allow_to_play_text_in_native_language"].ToString();

            if (deserializedObject.ContainsKey("question_type"))
                param.questionType = deserializedObject["question_type"].ToString();

            if (deserializedObject.ContainsKey("answer_type"))
                param.answerType = deserializedObject["answer_type"].ToString();

            if (deserializedObject.ContainsKey("audio_format"))
                param.audioFormat = deserializedObject["audio_format"].ToString();

            if (deserializedObject.ContainsKey("random_question"))
                param.randomQuestion = deserializedObject["random_question"].ToString();

            if (deserializedObject.ContainsKey("random_match"))
                param.randomMatch = deserializedObject["random_match"].ToString();

            if (deserializedObject.ContainsKey("random_target"))
                param.randomTarget = deserializedObject["random_target"].ToString();

            if (deserializedObject.ContainsKey("random_task"))
                param.randomTask = deserializedObject["random_task"].ToString();

            if (deserializedObject.ContainsKey("task_number"))
                param.taskNumber = deserializedObject["task_number"].ToString();

            if (deserializedObject.ContainsKey("question_number"))
                param.questionNumber = deserializedObject["question_number"].ToString();

            if (deserializedObject.ContainsKey("passage_type"))
                param.passageType = deserializedObject["passage_type"].ToString();

            if (deserializedObject.ContainsKey("match_type"))
                param.matchType = deserializedObject["match_type"].ToString();

            if (deserializedObject.ContainsKey("target_type"))
                param.targetType = deserializedObject["target_type"].ToString();

            if (deserializedObject.ContainsKey("score_coefficient"))
                param.scoreCoefficient = deserializedObject["score_coefficient"].ToString();

            if (deserializedObject.ContainsKey("layout"))
                param.layoutVariant = deserializedObject["layout"].ToString();

            if (deserializedObject.ContainsKey("completeness_threshold"))
                param.completenessThreshold = deserializedObject["completeness_threshold"].ToString();

            if (deserializedObject.ContainsKey("complete_threshold"))
                param.completeThreshold = deserializedObject["complete_threshold"].ToString();

            if (deserializedObject.ContainsKey("task_type"))
                param.taskType = deserializedObject["task_type"].ToString();
        }

        /// <summary>
        /// Lazy accessor: creates cmiParam on the first call and returns the same instance on later
        /// ones, so callers can write scores into it directly.
        /// </summary>
        public VCMIParams vmGetOrCreateCMIParams()
        {
            if (cmiParam == null)
                cmiParam = new VCMIParams();

            return cmiParam;
        }

        /// <summary>
        /// Maps a type code to a coarse group by first resolving it with vmGetTypeActivity.
        /// Example: "FCA" gives FlashCardA and then Reading; "OMR" gives ObjectMatchR and then
        /// Quiz; "VSCO" or an unknown code falls to Other.
        /// </summary>
        public static TypeActiviyGroup vmGetTypeActivityGroup(string aType)
        {
            TypeActivity lvType = vmGetTypeActivity(aType);
            switch (lvType)
            {
                case TypeActivity.SRS:
                case TypeActivity.SAS:
                case TypeActivity.FlashCardA:
                case TypeActivity.FlashCardR:
                case TypeActivity.DGR:
                    return TypeActiviyGroup.Reading;
                case TypeActivity.LRA:
                case TypeActivity.LAA:
                case TypeActivity.ObjectMatchA:
                case TypeActivity.ObjectMatchR:
                    return TypeActiviyGroup.Quiz;
                default:
                    return TypeActiviyGroup.Other;
            }
        }

        /// <summary>
        /// Exact, case-sensitive code lookup in which several codes share a result ("MCSA", "MCS"
        /// and "MCC" all give CheckMicrophone). The literal strings "default" and "completed" are
        /// real codes with their own values. Unmatched input, including null, reaches the default
        /// branch and returns TypeActivity.none.
        /// </summary>
        public static TypeActivity vmGetTypeActivity(string type)
        {
            switch (type)
            {
                case "MCSA":
                case "MCS":
                case "MCC":
                    return TypeActivity.CheckMicrophone;
                case "NSCO":
                    return TypeActivity.Next;
                case "SRS":
                    return TypeActivity.SRS;
                case "SAS":
                    return TypeActivity.SAS;
                case "FC":
                case "FSCO":
                    return TypeActivity.Finish;
                case "VSCO":
                    return TypeActivity.Video;
                case "EULA":
                    return TypeActivity.EULA;
                case "LSCO":
                    return TypeActivity.Logon;
                case "TDSCO":
                    return TypeActivity.Profile;
                case "TFSSCO":
                    return TypeActivity.FreeTopicQ;
                case "LRA":
                    return TypeActivity.LRA;
                case "LAA":
                    return TypeActivity.LAA;
                case "TISCO":
                    return TypeActivity.Instruction;
                case "FCR":
                    return TypeActivity.FlashCardR;
                case "FCA":
                    return TypeActivity.FlashCardA;
                case "OMR":
                    return TypeActivity.ObjectMatchR;
                case "OMA":
                    return TypeActivity.ObjectMatchA;
                case "default":
                    return TypeActivity.Default;
                case "completed":
                    return TypeActivity.Completed;
                case "DGR":
                    return TypeActivity.DGR;
                default:
                    return TypeActivity.none;
            }
        }

        #endregion
    }

    /// <summary>
    /// Parsed SCO settings, every field kept as a string exactly as text. Each XmlElement name
    /// equals the JSON key that vmParseParamsSCO reads into that field, so the XML and JSON forms
    /// use the same names.
    /// </summary>
    [Serializable]
    [XmlRoot("ScoParams", Namespace = "http://welnomex.com/moodle/sco")]
    public class VMoodleScoParams
    {
        [XmlElement("idevice_type")]
        public string type;

        [XmlElement("title_id")]
        public string title;

        [XmlElement("show_title_name")]
        public string showTitle;

        [XmlElement("local_content")]
        public string localFolder;

        [XmlElement("show_title_author")]
        public string showAuthor;

        [XmlElement("recording_time_out")]
        public string recordingTimeOut;

        [XmlElement("recording_time_limit")]
        public string recordingTimeLimit;

        [XmlElement("number_of_recording_attempts")]
        public string numberOfRecordingAttempts;

        [XmlElement("greeting")]
        public string greeting;

        [XmlElement("recognition_applet_mode")]
        public string mode;

        [XmlElement("default_difficulty_level_file")]
        public string difficultyFile;

        [XmlElement("default_difficulty_level_index")]
        public string difficultyLevel;

        [XmlElement("allow_to_change_difficulty_level")]
        public string allowChangeDifficulty;

        [XmlElement("time_limit")]
        public string timeLimit;

        [XmlElement("play_intro_audio")]
        public string playIntroAudio;

        [XmlElement("playback_limit")]
        public string playbackLimit;

        [XmlElement("auto_play_question_audio")]
        public string autoPlayQuestionAudio;

        [XmlElement("auto_play_passage_audio")]
        public string autoPlayPassageAudio;

        [XmlElement("allow_to_play_question_answer_in_native_language")]
        public string allowToPlayQuestionAnswerInNativeLanguage;

        [XmlElement("allow_to_play_text_in_native_language")]
        public string allowToPlayTextInNativeLanguage;

        [XmlElement("question_type")]
        public string questionType;

        [XmlElement("answer_type")]
        public string answerType;

        [XmlElement("audio_format")]
        public string audioFormat;

        [XmlElement("random_question")]
        public string randomQuestion;

        [XmlElement("question_number")]
        public string questionNumber;

        [XmlElement("passage_type")]
        public string passageType;

        [XmlElement("match_type")]
        public string matchType;

        [XmlElement("target_type")]
        public string targetType;

        [XmlElement("score_coefficient")]
        public string scoreCoefficient;

        [XmlElement("layout")]
        public string layoutVariant;

        [XmlElement("completeness_threshold")]
        public string completenessThreshold;

        [XmlElement("complete_threshold")]
        public string completeThreshold;

        [XmlElement("random_match")]
        public string randomMatch;

        [XmlElement("random_target")]
        public string randomTarget;

        [XmlElement("random_task")]
        public string randomTask;

        [XmlElement("task_number")]
        public string taskNumber;

        [XmlElement("task_type")]
        public string taskType;
    }

    /// <summary>
    /// A condition record read from JSON. Each property carries both a Newtonsoft JsonProperty and
    /// a JsonFx JsonName with the same wire name, so either library maps the same JSON. VMoodleSco
    /// keeps a list of these in ppConditions, which is excluded from all serialization.
    /// </summary>
    public class VActivityCondition
    {
        /// <summary>
        /// The JSON field scoIds holds the list of SCO ids that the condition refers to.
        /// </summary>
        [JsonProperty("scoIds")]
        [JsonName("scoIds")]
        public string[] ppActivities { get; set; }

        [JsonName("operation")]
        [JsonProperty("operation")]
        public string ppOperation { get; set; }

        /// <summary>
        /// Non-nullable float, so a missing controlValue deserializes as 0.
        /// </summary>
        [JsonName("controlValue")]
        [JsonProperty("controlValue")]
        public float ppValueControl { get; set; }

        [JsonProperty("result")]
        [JsonName("result")]
        public string ppResult { get; set; }

        /// <summary>
        /// Non-nullable int, so a missing order deserializes as 0.
        /// </summary>
        [JsonName("order")]
        [JsonProperty("order")]
        public int ppOrder { get; set; }
    }
}
