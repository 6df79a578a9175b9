/*
 * Builds a tracking payload with sco and attempt numbers and a data dictionary whose keys are
 * cmi.* names. vmInit fills data from a VCMIParams object. Nullable values go in only when
 * non-null, and strings only when neither null nor empty. The three time fields and the difficulty
 * level are always added. Attributes for JsonFx and Newtonsoft name the keys sco, attempt and
 * data.
 */
using System;
using System.Collections.Generic;
using Pathfinding.Serialization.JsonFx;
using Newtonsoft.Json;

namespace Moodle
{
    public class VTrackJSON
    {
        [JsonProperty("sco")]
        [JsonName("sco")]
        public long sco;

        [JsonName("attempt")]
        [JsonProperty("attempt")]
        public long attempt;

        /// <summary>
        /// Values are object, so a nullable input that has a value is stored boxed as its
        /// underlying type; a Dictionary's enumeration order is not guaranteed, so key order in any
        /// output should not be relied on.
        /// </summary>
        [JsonProperty("data")]
        [JsonName("data")]
        public Dictionary<string, object> data;

        /// <summary>
        /// Replaces data with a new dictionary on each call, dropping earlier entries; because the
        /// dictionary is fresh and every key below is distinct, no Add throws for a duplicate. cmi
        /// must be non-null, since its members are read without a check.
        /// </summary>
        public void vmInit(VCMIParams cmi)
        {
            data = new Dictionary<string, object>();

            if (cmi.Vms_sentence_score != null)
                data.Add("cmi.vms_sentence_score", cmi.Vms_sentence_score);
            if (cmi.Vms_confidence_score != null)
                data.Add("cmi.vms_confidence_score", cmi.Vms_confidence_score);
            if (cmi.Vms_pps != null)
                data.Add("cmi.vms_pps", cmi.Vms_pps);
            if (cmi.Vms_mic_level != null)
                data.Add("cmi.vms_mic_level", cmi.Vms_mic_level);
            if (cmi.Vms_wpm != null)
                data.Add("cmi.vms_wpm", cmi.Vms_wpm);
            if (cmi.Vms_cwpm != null)
                data.Add("cmi.vms_cwpm", cmi.Vms_cwpm);
            if (cmi.Vms_fluency != null)
                data.Add("cmi.vms_fluency", cmi.Vms_fluency);
            if (cmi.Vms_rhythm != null)
                data.Add("cmi.vms_rhythm", cmi.Vms_rhythm);
            if (cmi.Vms_accuracy != null)
                data.Add("cmi.vms_accuracy", cmi.Vms_accuracy);
            if (cmi.Vms_completeness != null)
                data.Add("cmi.vms_completeness", cmi.Vms_completeness);
            // Strings are tested with IsNullOrEmpty, so an empty string is left out just like
            // null.
            if (!string.IsNullOrEmpty(cmi.Vms_free_speech_topic))
                data.Add("cmi.vms_free_speech_topic", cmi.Vms_free_speech_topic);
            if (cmi.Vms_sufficiency != null)
                data.Add("cmi.vms_sufficiency", cmi.Vms_sufficiency);
            if (cmi.Vms_score_coefficient != null)
                data.Add("cmi.vms_score_coefficient", cmi.Vms_score_coefficient);
            if (cmi.Vms_absolute_score != null)
                data.Add("cmi.vms_absolute_score", cmi.Vms_absolute_score);
            if (cmi.Core_score_raw != null)
                data.Add("cmi.core.score.raw", cmi.Core_score_raw);

            if (!string.IsNullOrEmpty(cmi.Vms_audio_path))
                data.Add("cmi.vms_audio_path", cmi.Vms_audio_path);
            // Only the Hours, Minutes and Seconds components are formatted, each padded to at
            // least two digits: components 1, 5 and 9 give 01:05:09.
            data.Add("cmi.vms_sco_time_limit", String.Format("{0:D2}:{1:D2}:{2:D2}", cmi.Vms_sco_time_limit.Hours, cmi.Vms_sco_time_limit.Minutes, cmi.Vms_sco_time_limit.Seconds));
            data.Add("cmi.vms_sco_time_used", String.Format("{0:D2}:{1:D2}:{2:D2}", cmi.Vms_sco_time_used.Hours, cmi.Vms_sco_time_used.Minutes, cmi.Vms_sco_time_used.Seconds));

            if (!string.IsNullOrEmpty(cmi.Vms_text))
                data.Add("cmi.vms_text", cmi.Vms_text);

            // Always added, even when every component is zero, which yields 00:00:00.
            data.Add("cmi.core.total_time", String.Format("{0:D2}:{1:D2}:{2:D2}", cmi.Core_total_time.Hours, cmi.Core_total_time.Minutes, cmi.Core_total_time.Seconds));

            if (!string.IsNullOrEmpty(cmi.Core_lesson_status))
                data.Add("cmi.core.lesson_status", cmi.Core_lesson_status);

            if (!string.IsNullOrEmpty(cmi.Vms_xml_result))
                data.Add("cmi.vms_xml_result", cmi.Vms_xml_result);
            // The key is lowercase vms_agc while the property is Vms_AGC; keys are fixed strings,
            // not derived from property names.
            if (cmi.Vms_AGC != null)
                data.Add("cmi.vms_agc", cmi.Vms_AGC);
            if (cmi.Vms_signal_rms != null)
                data.Add("cmi.vms_signal_rms", cmi.Vms_signal_rms);
            if (cmi.Vms_signal_snr != null)
                data.Add("cmi.vms_signal_snr", cmi.Vms_signal_snr);
            if (cmi.Vms_signal_clipping != null)
                data.Add("cmi.vms_signal_clipping", cmi.Vms_signal_clipping);
            
            if (!string.IsNullOrEmpty(cmi.Vms_comp_facility_id))
                data.Add("cmi.vms_comp_facility_id", cmi.Vms_comp_facility_id);
            if (!string.IsNullOrEmpty(cmi.Vms_comp_ws_id))
                data.Add("cmi.vms_comp_ws_id", cmi.Vms_comp_ws_id);
            if (!string.IsNullOrEmpty(cmi.Vms_build_version))
                data.Add("cmi.vms_build_version", cmi.Vms_build_version);
            if (!string.IsNullOrEmpty(cmi.Vms_lm_version))
                data.Add("cmi.vms_lm_version", cmi.Vms_lm_version);
        
            // The key is cmi.x_amz_version_id, without the vms_ segment the other keys carry.
            if (!string.IsNullOrEmpty(cmi.Vms_x_amz_version_id))
                data.Add("cmi.x_amz_version_id", cmi.Vms_x_amz_version_id);
            
            if (!string.IsNullOrEmpty(cmi.Vms_content))
                data.Add("cmi.vms_content", cmi.Vms_content);
            if (!string.IsNullOrEmpty(cmi.Vms_difficulty_file))
                data.Add("cmi.vms_difficulty_file", cmi.Vms_difficulty_file);
            // Added unconditionally with no null or empty check, unlike its neighbours.
            data.Add("cmi.vms_difficulty_level", cmi.Vms_difficulty_level);
            
            if (!string.IsNullOrEmpty(cmi.Vms_audio_model))
                data.Add("cmi.vms_audio_model", cmi.Vms_audio_model);
            
            if (!string.IsNullOrEmpty(cmi.Vms_quiz_xml))
                data.Add("cmi.vms_quiz_xml", cmi.Vms_quiz_xml);


        }
    }
}
