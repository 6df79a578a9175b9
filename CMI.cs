/*
 * Defines a flat record of assessment and session values in which each public property carries two
 * external key strings: one through JsonName for the JsonFx serializer, and one through the
 * MoodleKey attribute defined here. Reflection can read both keys back, so every value maps to a
 * named slot in either format. Every property is a plain get/set pair over a private backing field
 * with no validation, so any value, including null for the nullable and reference types, is stored
 * as given. UnixDate marks a DateTime meant to be expressed as seconds since 1970, and the two
 * private helpers at the end compute such second counts.
 */
using Pathfinding.Serialization.JsonFx;
using System;
using System.Xml.Serialization;

/// <summary>
/// Carries one key string for each member it decorates; with no AttributeUsage declared, C#
/// defaults let it sit on any target, once per member, and be inherited.
/// </summary>
public class MoodleKeyAttribute : Attribute
{
    /// <summary>
    /// Key under which the decorated member is addressed; the syntax MoodleKey(name=...) sets this
    /// public field by name, and it stays null if a usage omits it.
    /// </summary>
    public string name;
}
/// <summary>
/// Marker with no data: its presence alone flags a DateTime member, here X_start_time, as one to
/// express in Unix seconds.
/// </summary>
public class UnixDateAttribute : Attribute
{
}
/// <summary>
/// Serializable lets .NET formatters such as the binary one write the private m_ fields directly,
/// bypassing the properties; XmlSerializer instead works through the public properties and the
/// timeModify field.
/// </summary>
[Serializable]
public class VCMIParams
{
    /// <summary>
    /// Nullable so that an unset score stays null, distinct from a real score of 0; the same holds
    /// for every int?, float? and double? field below.
    /// </summary>
    private int? m_vms_sentence_score;
    /// <summary>
    /// The JSON and Moodle keys are identical here, as they are for most members; the order of
    /// attributes inside the brackets has no effect on either.
    /// </summary>
    [JsonName("cmi.vms_sentence_score"), MoodleKey(name="cmi.vms_sentence_score")]
    public int? Vms_sentence_score
    {
        get
        {
            return this.m_vms_sentence_score;
        }
        set
        {
            this.m_vms_sentence_score = value;
        }
    }

    private int? m_vms_confidence_score;
    [MoodleKey(name="cmi.vms_confidence_score"), JsonName("cmi.vms_confidence_score")]
    public int? Vms_confidence_score
    {
        get
        {
            return this.m_vms_confidence_score;
        }
        set
        {
            this.m_vms_confidence_score = value;
        }
    }

    private int? m_vms_pps;
    [MoodleKey(name="cmi.vms_pps"), JsonName("cmi.vms_pps")]
    public int? Vms_pps
    {
        get
        {
            return this.m_vms_pps;
        }
        set
        {
            this.m_vms_pps = value;
        }
    }

    private int? m_vms_mic_level;
    [MoodleKey(name="cmi.vms_mic_level"), JsonName("cmi.vms_mic_level")]
    public int? Vms_mic_level
    {
        get
        {
            return this.m_vms_mic_level;
        }
        set
        {
            this.m_vms_mic_level = value;
        }
    }

    private int? m_vms_wpm;
    [MoodleKey(name="cmi.vms_wpm"), JsonName("cmi.vms_wpm")]
    public int? Vms_wpm
    {
        get
        {
            return this.m_vms_wpm;
        }
        set
        {
            this.m_vms_wpm = value;
        }
    }

    private int? m_vms_cwpm;
    [MoodleKey(name="cmi.vms_cwpm"), JsonName("cmi.vms_cwpm")]
    public int? Vms_cwpm
    {
        get
        {
            return this.m_vms_cwpm;
        }
        set
        {
            this.m_vms_cwpm = value;
        }
    }

    private int? m_vms_fluency;
    [MoodleKey(name="cmi.vms_fluency"), JsonName("cmi.vms_fluency")]
    public int? Vms_fluency
    {
        get
        {
            return this.m_vms_fluency;
        }
        set
        {
            this.m_vms_fluency = value;
        }
    }

    private int? m_vms_rhythm;
    [MoodleKey(name="cmi.vms_rhythm"), JsonName("cmi.vms_rhythm")]
    public int? Vms_rhythm
    {
        get
        {
            return this.m_vms_rhythm;
        }
        set
        {
            this.m_vms_rhythm = value;
        }
    }

    private int? m_vms_accuracy;
    [MoodleKey(name="cmi.vms_accuracy"), JsonName("cmi.vms_accuracy")]
    public int? Vms_accuracy
    {
        get
        {
            return this.m_vms_accuracy;
        }
        set
        {
            this.m_vms_accuracy = value;
        }
    }

    private int? m_vms_completeness;
    [JsonName("cmi.vms_completeness"), MoodleKey(name="cmi.vms_completeness")]
    public int? Vms_completeness
    {
        get
        {
            return this.m_vms_completeness;
        }
        set
        {
            this.m_vms_completeness = value;
        }
    }

    /// <summary>
    /// Like the other string fields this defaults to null, and the setter stores empty or null text
    /// unchanged.
    /// </summary>
    private string m_vms_free_speech_topic;
    [MoodleKey(name="cmi.vms_free_speech_topic"), JsonName("cmi.vms_free_speech_topic")]
    public string Vms_free_speech_topic
    {
        get
        {
            return this.m_vms_free_speech_topic;
        }
        set
        {
            this.m_vms_free_speech_topic = value;
        }
    }

    private int? m_vms_sufficiency;
    [MoodleKey(name="cmi.vms_sufficiency"), JsonName("cmi.vms_sufficiency")]
    public int? Vms_sufficiency
    {
        get
        {
            return this.m_vms_sufficiency;
        }
        set
        {
            this.m_vms_sufficiency = value;
        }
    }

    /// <summary>
    /// The only double? member, so unlike the int? scores it can hold fractional values.
    /// </summary>
    private double? m_vms_score_coefficient;
    [JsonName("cmi.vms_score_coefficient"), MoodleKey(name="cmi.vms_score_coefficient")]
    public double? Vms_score_coefficient
    {
        get
        {
            return this.m_vms_score_coefficient;
        }
        set
        {
            this.m_vms_score_coefficient = value;
        }
    }

    private int? m_vms_absolute_score;
    [JsonName("cmi.vms_absolute_score"), MoodleKey(name="cmi.vms_absolute_score")]
    public int? Vms_absolute_score
    {
        get
        {
            return this.m_vms_absolute_score;
        }
        set
        {
            this.m_vms_absolute_score = value;
        }
    }

    private int? m_core_score_raw;
    /// <summary>
    /// The two keys differ in this member: MoodleKey uses cmi.core.score.raw while JsonName uses
    /// cmi.core.score_raw, so a lookup must use the key that belongs to the format at hand.
    /// </summary>
    [MoodleKey(name="cmi.core.score.raw"), JsonName("cmi.core.score_raw")]
    public int? Core_score_raw
    {
        get
        {
            return this.m_core_score_raw;
        }
        set
        {
            this.m_core_score_raw = value;
        }
    }

    /// <summary>
    /// Holds XML text as an ordinary string; nothing in this class parses or checks it.
    /// </summary>
    private string m_vms_xml_result;
    [MoodleKey(name="cmi.vms_xml_result"), JsonName("cmi.vms_xml_result")]
    public string Vms_xml_result
    {
        get
        {
            return this.m_vms_xml_result;
        }
        set
        {
            this.m_vms_xml_result = value;
        }
    }

    private string m_vms_audio_path;
    [JsonName("cmi.vms_audio_path"), MoodleKey(name="cmi.vms_audio_path")]
    public string Vms_audio_path
    {
        get
        {
            return this.m_vms_audio_path;
        }
        set
        {
            this.m_vms_audio_path = value;
        }
    }

    private string m_vms_recognition_applet_save_score_level;
    [MoodleKey(name="cmi.vms_recognition_applet_save_score_level"), JsonName("cmi.vms_recognition_applet_save_score_level")]
    public string Vms_recognition_applet_save_score_level
    {
        get
        {
            return this.m_vms_recognition_applet_save_score_level;
        }
        set
        {
            this.m_vms_recognition_applet_save_score_level = value;
        }
    }

    private string m_vms_text;
    [JsonName("cmi.vms_text"), MoodleKey(name="cmi.vms_text")]
    public string Vms_text
    {
        get
        {
            return this.m_vms_text;
        }
        set
        {
            this.m_vms_text = value;
        }
    }

    private string m_vms_recognition_applet_sco_recognition_status;
    [MoodleKey(name="cmi.vms_recognition_applet_sco_recognition_status"), JsonName("cmi.vms_recognition_applet_sco_recognition_status")]
    public string Vms_recognition_applet_sco_recognition_status
    {
        get
        {
            return this.m_vms_recognition_applet_sco_recognition_status;
        }
        set
        {
            this.m_vms_recognition_applet_sco_recognition_status = value;
        }
    }

    /// <summary>
    /// A public field rather than a property, and the only member with no MoodleKey; XmlAttribute
    /// makes XmlSerializer write it as an attribute named timeModify on the element instead of as a
    /// child element.
    /// </summary>
    [XmlAttribute("timeModify"), JsonName("timeModify")]
    public long timeModify;

    /// <summary>
    /// Non-nullable, so a start time that was never set reads as DateTime.MinValue rather than
    /// null.
    /// </summary>
    private DateTime m_x_start_time;
    /// <summary>
    /// The sole member tagged UnixDate; vmToUnixTime below produces that seconds form from a
    /// DateTime.
    /// </summary>
    [MoodleKey(name="x.start.time"), UnixDate, JsonName("x.start.time")]
    public DateTime X_start_time
    {
        get
        {
            return this.m_x_start_time;
        }
        set
        {
            this.m_x_start_time = value;
        }
    }

    private string m_core_lesson_status;
    [MoodleKey(name="cmi.core.lesson_status"), JsonName("cmi.core.lesson_status")]
    public string Core_lesson_status
    {
        get
        {
            return this.m_core_lesson_status;
        }
        set
        {
            this.m_core_lesson_status = value;
        }
    }

    /// <summary>
    /// TimeSpan is a value type, so this reads as a zero duration until set.
    /// </summary>
    private TimeSpan m_core_total_time;
    /// <summary>
    /// XmlIgnore drops this member from XmlSerializer output while the JSON and Moodle keys still
    /// name it; all three TimeSpan members carry XmlIgnore.
    /// </summary>
    [MoodleKey(name="cmi.core.total_time"), XmlIgnore, JsonName("cmi.core.total_time")]
    public TimeSpan Core_total_time
    {
        get
        {
            return this.m_core_total_time;
        }
        set
        {
            this.m_core_total_time = value;
        }
    }

    private float? m_vms_AGC;
    /// <summary>
    /// The keys use lowercase cmi.vms_agc while the property name keeps AGC in capitals, so lookups
    /// by key must use the lowercase form.
    /// </summary>
    [MoodleKey(name="cmi.vms_agc"), JsonName("cmi.vms_agc")]
    public float? Vms_AGC
    {
        get
        {
            return this.m_vms_AGC;
        }
        set
        {
            this.m_vms_AGC = value;
        }
    }

    private float? m_vms_signal_rms;
    [JsonName("cmi.vms_signal_rms"), MoodleKey(name="cmi.vms_signal_rms")]
    public float? Vms_signal_rms
    {
        get
        {
            return this.m_vms_signal_rms;
        }
        set
        {
            this.m_vms_signal_rms = value;
        }
    }

    private float? m_vms_signal_snr;
    [JsonName("cmi.vms_signal_snr"), MoodleKey(name="cmi.vms_signal_snr")]
    public float? Vms_signal_snr
    {
        get
        {
            return this.m_vms_signal_snr;
        }
        set
        {
            this.m_vms_signal_snr = value;
        }
    }

    private float? m_vms_signal_clipping;
    [JsonName("cmi.vms_signal_clipping"), MoodleKey(name="cmi.vms_signal_clipping")]
    public float? Vms_signal_clipping
    {
        get
        {
            return this.m_vms_signal_clipping;
        }
        set
        {
            this.m_vms_signal_clipping = value;
        }
    }

    private string m_vms_comp_facility_id;
    [MoodleKey(name="cmi.vms_comp_facility_id"), JsonName("cmi.vms_comp_facility_id")]
    public string Vms_comp_facility_id
    {
        get
        {
            return this.m_vms_comp_facility_id;
        }
        set
        {
            this.m_vms_comp_facility_id = value;
        }
    }

    private string m_vms_comp_ws_id;
    [JsonName("cmi.vms_comp_ws_id"), MoodleKey(name="cmi.vms_comp_ws_id")]
    public string Vms_comp_ws_id
    {
        get
        {
            return this.m_vms_comp_ws_id;
        }
        set
        {
            this.m_vms_comp_ws_id = value;
        }
    }

    private string m_vms_build_version;
    [MoodleKey(name="cmi.vms_build_version"), JsonName("cmi.vms_build_version")]
    public string Vms_build_version
    {
        get
        {
            return this.m_vms_build_version;
        }
        set
        {
            this.m_vms_build_version = value;
        }
    }

    private string m_vms_lm_version;
    [JsonName("cmi.vms_lm_version"), MoodleKey(name="cmi.vms_lm_version")]
    public string Vms_lm_version
    {
        get
        {
            return this.m_vms_lm_version;
        }
        set
        {
            this.m_vms_lm_version = value;
        }
    }

    private string m_x_amz_version_id;
    /// <summary>
    /// The keys lack the vms_ prefix that the property name carries, so the key cannot be derived
    /// from the property name.
    /// </summary>
    [MoodleKey(name="cmi.x_amz_version_id"), JsonName("cmi.x_amz_version_id")]
    public string Vms_x_amz_version_id
    {
        get
        {
            return this.m_x_amz_version_id;
        }
        set
        {
            this.m_x_amz_version_id = value;
        }
    }

    private TimeSpan m_vms_sco_time_limit;
    /// <summary>
    /// Like Core_total_time, this is excluded from XML by XmlIgnore and reads as zero until set.
    /// </summary>
    [MoodleKey(name="cmi.vms_sco_time_limit"), JsonName("cmi.vms_sco_time_limit"), XmlIgnore]
    public TimeSpan Vms_sco_time_limit
    {
        get
        {
            return this.m_vms_sco_time_limit;
        }
        set
        {
            this.m_vms_sco_time_limit = value;
        }
    }

    /// <summary>
    /// Paired with Vms_sco_time_limit under the same XmlIgnore rule; no code here compares the two.
    /// </summary>
    private TimeSpan m_vms_sco_time_used;
    [MoodleKey(name="cmi.vms_sco_time_used"), XmlIgnore, JsonName("cmi.vms_sco_time_used")]
    public TimeSpan Vms_sco_time_used
    {
        get
        {
            return this.m_vms_sco_time_used;
        }
        set
        {
            this.m_vms_sco_time_used = value;
        }
    }
    private string m_vms_content;
    [MoodleKey(name="cmi.vms_content"), JsonName("cmi.vms_content")]
    public string Vms_content
    {
        get
        {
            return this.m_vms_content;
        }
        set
        {
            this.m_vms_content = value;
        }
    }

    private string m_vms_difficulty_file;
    [JsonName("cmi.vms_difficulty_file"), MoodleKey(name="cmi.vms_difficulty_file")]
    public string Vms_difficulty_file
    {
        get
        {
            return this.m_vms_difficulty_file;
        }
        set
        {
            this.m_vms_difficulty_file = value;
        }
    }

    /// <summary>
    /// Plain int, not nullable: a missing difficulty level reads as 0 and cannot be told apart from
    /// an explicit level 0.
    /// </summary>
    private int m_vms_difficulty_level;
    [MoodleKey(name="cmi.vms_difficulty_level"), JsonName("cmi.vms_difficulty_level")]
    public int Vms_difficulty_level
    {
        get
        {
            return this.m_vms_difficulty_level;
        }
        set
        {
            this.m_vms_difficulty_level = value;
        }
    }

    private string m_vms_audio_model;
    [MoodleKey(name="cmi.vms_audio_model"), JsonName("cmi.vms_audio_model")]
    public string Vms_audio_model
    {
        get
        {
            return this.m_vms_audio_model;
        }
        set
        {
            this.m_vms_audio_model = value;
        }
    }

    private string m_vms_quiz_xml;
    [JsonName("cmi.vms_quiz_xml"), MoodleKey(name="cmi.vms_quiz_xml")]
    public string Vms_quiz_xml
    {
        get
        {
            return this.m_vms_quiz_xml;
        }
        set
        {
            this.m_vms_quiz_xml = value;
        }
    }
    /// <summary>
    /// Converts a DateTime to whole seconds since the 1970 epoch as seen in the machine's local
    /// time zone; being private, it is reachable only from inside this class.
    /// </summary>
    private long vmToUnixTime(DateTime value)
    {
        // The epoch is built with unspecified Kind, which ToLocalTime treats as UTC and shifts to
        // local time, and DateTime subtraction ignores Kind, so value is read as local time.
        // Example at UTC+2: the epoch becomes 02:00 local, and a value of 02:01:30 local on that
        // day gives 90 seconds. The cast truncates toward zero, so 90.9 seconds gives 90, and
        // times before the epoch give negative counts.
        return (long) (value - new DateTime(1970, 1, 1, 0, 0, 0, 0).ToLocalTime()).TotalSeconds;
    }
    /// <summary>
    /// Turns a duration into whole seconds, the form suited to the TimeSpan members such as
    /// Core_total_time.
    /// </summary>
    private long vmToUnixTimeTimeSpan(TimeSpan value)
    {
        // TotalSeconds folds in days, hours and minutes, so 1 hour 2 minutes 3.7 seconds gives
        // 3723.7, cast down to 3723; negative spans give negative counts, also truncated toward
        // zero.
        return (long) value.TotalSeconds;
    }
}
