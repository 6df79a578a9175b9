/*
 * Wraps a native speech-recognizer handle in an event-driven API. vmInitSRI builds the recognizer
 * from model files under the working directory and attaches two native callbacks: one for init
 * completion and one for the final result. vmRecognize sets the scoring value and grammar, then
 * starts recognition of a file; the outcome arrives later through vmRecognizeCompleted, which
 * assembles a VSentenceScore and raises veRecognizeCompleted. Init must come before recognition,
 * and both events may fire on a thread other than the caller's. The enums list audio-check levels
 * and the native event, result, scoring and status codes.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.IO;

namespace Welnomex.SpeechScoring.SRI
{
    public class VSRINativ
    {
        /// <summary>
        /// Stays IntPtr.Zero until a non-debug vmInitSRI runs; every VSRIHelper call in this class
        /// passes this handle.
        /// </summary>
        IntPtr m_recognizer = IntPtr.Zero;
        VModel m_model = null;
        /// <summary>
        /// Reset before init and before each recognition, and set first thing in each native
        /// callback, so it signals that the latest pending native request has reported back.
        /// </summary>
        AutoResetEvent _resetEvent = new AutoResetEvent(false);
        public delegate void VSRIInitCompletedDelegate();
        public event VSRIInitCompletedDelegate veInitCompleted;
        public delegate void VSRIRecognizeCompletedDelegate(VSentenceScore score, string message);
        public event VSRIRecognizeCompletedDelegate veRecognizeCompleted;
        /// <summary>
        /// Held in fields so the callback delegates stay referenced for the recognizer's lifetime
        /// rather than only during vmAttachEvent; a delegate that has been garbage collected cannot
        /// be called back.
        /// </summary>
        VSRIHelper.NuanceCallback _dlgSRIInitializationComplete;
        VSRIHelper.NuanceCallback _dlgSRIRecognizeFinished;
        public IntPtr vpRecognizer
        {
            get
            {
                return this.m_recognizer;
            }
        }
        private bool m_initCompleted;

        public bool vpInitCompleted
        {
            get { return m_initCompleted; }
            set { m_initCompleted = value; }
        }

        public VModel vpModel
        {
            get
            {
                return this.m_model;
            }
        }
        private double[] m_smoothKoef = new double[] { 0, 0.2857, 0.4444, 0.5455, 0.6154, 0.6667, 0.7059, 0.7368, 0.7619, 0.7826, 0.8, 0.8148, 0.8276, 0.8387, 0.8485, 0.8571, 0.8649, 0.8718, 0.878, 0.8837, 0.8889 };
        /// <summary>
        /// Handler for the native INIT_COMPLETE event; its three pointer arguments are ignored.
        /// </summary>
        private void vmInitializationComplete(IntPtr i1, IntPtr i2, IntPtr i3)
        {
            _resetEvent.Set();
            vmInitComplete();
        }
        /// <summary>
        /// Public because vmInitSRI also calls it directly in debug mode, so subscribers get the
        /// same notification with no native engine; handlers run on whichever thread calls this.
        /// </summary>
        public void vmInitComplete()
        {
            vpInitCompleted = true;

            // Since event may happen in different thread need
            // to tell main GUI thread this is done
            if (veInitCompleted != null)
                veInitCompleted();
        }
        /// <summary>
        /// Handler for the native FINAL_RESULT event. It pulls each result list from the
        /// recognizer, pairs words with their phoneme runs, and adds audio-quality readings.
        /// veRecognizeCompleted is raised from finally in every case: with an empty message on
        /// success, or with the exception's message, in which case score keeps only the fields
        /// filled before the throw.
        /// </summary>
        private void vmRecognizeCompleted(IntPtr i1, IntPtr i2, IntPtr i3)
        {
            _resetEvent.Set();

            VSentenceScore score = new VSentenceScore();
            string message = string.Empty;
            try
            {
                // Int32.Parse throws on an empty or non-numeric result string, which skips all
                // remaining parsing and goes to the catch.
                score.confidence = Int32.Parse(VSRIHelper.vmGetResultParameter(m_recognizer, VNuanceResult.SentenceConfidence));
                score.score = Int32.Parse(VSRIHelper.vmGetResultParameter(m_recognizer, VNuanceResult.SentenceScore));

                // Each parameter comes back as a space-separated list with one entry per word, and
                // these arrays are indexed in parallel by x below. Splitting on a single space
                // keeps empty entries where spaces are doubled, so each position still lines up
                // with its word.
                string[] wordText = VSRIHelper.vmGetResultParameter(m_recognizer, VNuanceResult.SegmentationWords).Split(new char[] { ' ' });
                string[] wordConfidence = VSRIHelper.vmGetResultParameter(m_recognizer, VNuanceResult.SegmentationWordConfidences).Split(new char[] { ' ' });
                string[] wordScore = VSRIHelper.vmGetResultParameter(m_recognizer, VNuanceResult.WordScores).Split(new char[] { ' ' });
                string[] wordPosteriors = VSRIHelper.vmGetResultParameter(m_recognizer, VNuanceResult.SegmentationWordPosteriors).Split(new char[] { ' ' });

                string[] lvPhones = VSRIHelper.vmGetResultParameter(m_recognizer, VNuanceResult.SegmentationPhones).Split(new char[] { ' ' });
                string[] lvInSeq = VSRIHelper.vmGetResultParameter(m_recognizer, VNuanceResult.SegmentationWordStarts).Split(new char[] { ' ' });
                string[] lvOutSeq = VSRIHelper.vmGetResultParameter(m_recognizer, VNuanceResult.SegmentationWordEnds).Split(new char[] { ' ' });
                string[] lvDurations = VSRIHelper.vmGetResultParameter(m_recognizer, VNuanceResult.SegmentationWordDurations).Split(new char[] { ' ' });

                string[] lGrapheme;
                string[] lPhoneme;
                float[] lScore;

                // Parallel per-phoneme arrays. lGrapheme holds one word's graphemes followed by a
                // blank entry before the next word's, and lPhoneme and lScore share the same
                // positions.
                VSRIHelper.vmGetScoringVectors(m_recognizer, out lGrapheme, out lPhoneme, out lScore);

                List<VWordScore> words = new List<VWordScore>();
                // Cursor into the scoring vectors, shared across words so each word resumes just
                // after the previous word's separator.
                int i = 0;
                // Runs for the shortest of wordText, wordScore and wordPosteriors; e.g. 3 words, 3
                // scores and 2 posteriors give 2 words. The other lists are indexed by x as well,
                // and an out-of-range index lands in the catch.
                for (int x = 0; x < Math.Min(wordText.Length, Math.Min(wordScore.Length, wordPosteriors.Length)); x++)
                {
                    VWordScore word = new VWordScore();
                    word.text = wordText[x];
                    // Blank entries become 0 instead of being parsed.
                    word.confidence = !IsNullOrWhiteSpace(wordConfidence[x]) ? Int32.Parse(wordConfidence[x]) : 0;
                    word.score = !IsNullOrWhiteSpace(wordScore[x]) ? Int32.Parse(wordScore[x]) : 0;
                    word.posterior = !IsNullOrWhiteSpace(wordPosteriors[x]) ? Int32.Parse(wordPosteriors[x]) : 0;
                    // Start, end and duration are read only when this word's score entry is
                    // non-blank; otherwise all three are 0.
                    word.wordStart = !IsNullOrWhiteSpace(wordScore[x]) ? Int32.Parse(lvInSeq[x]) : 0;
                    word.wordEnd = !IsNullOrWhiteSpace(wordScore[x]) ? Int32.Parse(lvOutSeq[x]) : 0;
                    word.wordDurations = !IsNullOrWhiteSpace(wordScore[x]) ? Int32.Parse(lvDurations[x]) : 0;

                    List<VPhonemeScore> phonemes = new List<VPhonemeScore>();
                    // Takes consecutive non-blank graphemes as this word's phonemes. Example:
                    // graphemes c,a,t,"",d,o,g with i=0 give c,a,t and stop at index 3; the skip
                    // below moves i to 4 for the next word. If lGrapheme[i] is already blank, the
                    // word gets no phonemes and i still advances by one.
                    while (i < lGrapheme.Length && !IsNullOrWhiteSpace(lGrapheme[i]))
                    {
                        VPhonemeScore ph = new VPhonemeScore();
                        ph.grapheme = lGrapheme[i];
                        ph.phoneme = lPhoneme[i];
                        // Rounded to two decimals, e.g. 0.8473 becomes 0.85.
                        ph.score = (float)Math.Round(lScore[i], 2);
                        i++;
                        phonemes.Add(ph);
                    }
                    // Skips the blank that ends this word's run.
                    i++;

                    word.phonemes = phonemes;
                    words.Add(word);
                }
                score.words = words;

                // quality check
                score.audioQuality = new VAudioQuality();
                score.audioQuality.volumeABS = VSRIHelper.vmGetAudioVolume(m_recognizer);
                score.audioQuality.snrABS = VSRIHelper.vmGetAudioSNR(m_recognizer);
                score.audioQuality.clippedABS = VSRIHelper.vmGetAudioClipped(m_recognizer);
                score.audioQuality.rmsABS = VSRIHelper.vmGetAudioRMS(m_recognizer);
                score.audioQuality.trunc = VSRIHelper.vmGetAudioTrunc(m_recognizer);
            }
            catch (Exception ex)
            {
                message = ex.Message;
            }
            finally
            {
                // Since event may happen in different thread need
                // to tell main GUI thread this is done
                if (veRecognizeCompleted != null)
                    veRecognizeCompleted(score, message);
            }
        }
        public void vmSetInputLevel(int value)
        {
            // Passes the value straight to the native recognizer with no range check here.
            VSRIHelper.vmSetInputLevel(m_recognizer, value);
        }
        /// <summary>
        /// Returns an empty string when the request is issued without an exception, otherwise the
        /// exception's message. The recognition result itself is delivered later through the
        /// FINAL_RESULT callback, not returned here. The event is reset first, so a later set
        /// belongs to this request's callback.
        /// </summary>
        private string vmRecognizeFile(int difficulty, string text, string file)
        {
            _resetEvent.Reset();
            try
            {
                // The difficulty value is passed unchanged as the PercentFA scoring parameter.
                VSRIHelper.vmSetScoringParameter(m_recognizer, VNuanceScoring.PercentFA, difficulty);
                // The dynamic grammar named "MyGrammar" is replaced on each call by the expected
                // text.
                VSRIHelper.vmSetDynamicGrammar(m_recognizer, "MyGrammar", text);
                VSRIHelper.vmRecognizeFile(m_recognizer, string.Empty, file);
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
            return string.Empty;
        }
        public string vmRecognize(int difficulty, string text, string filePath)
        {
            // Example: text hello world and path C:\a b.wav become (hello world) and the path
            // wrapped in double quotes before being handed on.
            string myText = string.Format("({0})", text);
            string lvResult = vmRecognizeFile(difficulty, myText, string.Format("\"{0}\"", filePath));
            return lvResult;
        }
        /// <summary>
        /// Debug mode skips all native setup: m_recognizer and m_model keep their previous values,
        /// and init completion is raised synchronously on the calling thread. Otherwise the flag
        /// and event are cleared and the recognizer is built from paths under the current working
        /// directory. Example: working directory C:\app and grammar g give
        /// C:\app\sri_nativ_lib\grammars\g. autoPronounciation is sent as the text TRUE or FALSE.
        /// </summary>
        public void vmInitSRI(VModel model, bool isDebugMode)
        {
            if (isDebugMode)
            {
                vmInitComplete();
            }
            else
            {
                vpInitCompleted = false;
                _resetEvent.Reset();

                m_model = model;

                string grammar = model.grammar;
                string merge = model.merge;
                string package = model.package;
                bool autoPronounciation = model.autoPronounciation;

                m_recognizer = VSRIHelper.vmInitialize(Directory.GetCurrentDirectory() + "\\sri_nativ_lib", Directory.GetCurrentDirectory() + "\\sri_nativ_lib\\grammars\\" + grammar, package, autoPronounciation.ToString().ToUpper(), Directory.GetCurrentDirectory() + "\\sri_nativ_lib\\merge\\" + merge, Directory.GetCurrentDirectory() + "\\log");
                // Callbacks are attached only after vmInitialize returns a handle; INIT_COMPLETE
                // and FINAL_RESULT go to the private handlers above.
                _dlgSRIInitializationComplete = new VSRIHelper.NuanceCallback(vmInitializationComplete);
                VSRIHelper.vmAttachEvent(m_recognizer, VNuanceEventType.INIT_COMPLETE, _dlgSRIInitializationComplete);

                _dlgSRIRecognizeFinished = new VSRIHelper.NuanceCallback(vmRecognizeCompleted);
                VSRIHelper.vmAttachEvent(m_recognizer, VNuanceEventType.FINAL_RESULT, _dlgSRIRecognizeFinished);
            }
        }
        /// <summary>
        /// Returns true for null, for the empty string, and for strings that Trim reduces to empty;
        /// e.g. three spaces give true, while " 5 " gives false.
        /// </summary>
        public bool IsNullOrWhiteSpace(string value)
        {
            if (value == null) return true;
            return String.IsNullOrEmpty(value.Trim());
        }
    }
    /// <summary>
    /// In the audio-check enums, Invalid is negative and Normal is zero. Deviations are positive,
    /// except for RMS, where Low is -1 and Invalid is -2.
    /// </summary>
    public enum VAudioCheckClipped
    {
        Invalid = -1,
        Normal = 0,
        High = 1
    }
    public enum VAudioCheckRMS
    {
        Invalid = -2,
        Low = -1,
        Normal = 0,
        High = 1
    }
    public enum VAudioCheckSNR
    {
        Invalid = -1,
        Normal = 0,
        HighNoise = 1
    }
    public enum VAudioCheckVolume
    {
        Invalid = -1,
        Normal = 0,
        Low = 1,
        High = 2
    }
    public enum VNuanceCompile
    {
        AutoPron,
        MergeDictionary
    }
    /// <summary>
    /// Values are implicit positions starting at 0, so INIT_COMPLETE is 0 and FINAL_RESULT is 4;
    /// reordering members changes each one's numeric value.
    /// </summary>
    public enum VNuanceEventType
    {
        INIT_COMPLETE,
        START_OF_SPEECH,
        END_OF_SPEECH,
        PARTIAL_RESULT,
        FINAL_RESULT,
        AUDIO_CHANGE,
        AUDIO_VU_METER,
        RECORDING_DONE,
        PLAYBACK_DONE,
        DOWNLOAD,
        STATE_CHANGE,
        PROCESS_DIED,
        PRIVATE_SET_VAR,
        PRIVATE_GET_VAR,
        PRIVATE_REMOTE_STATUS,
        INCOMING_CALL,
        REMOTE_HANGUP,
        OUTGOING_CALL_COMPLETED,
        DTMF,
        NL_RESULT,
        PRIVATE_ABORT_MARKER,
        PRIVATE_KILL_PLAYBACK_MARKER,
        SET_WORD_GRAMMAR,
        SET_CLASH_PRONS,
        SET_CONSISTENCY_PRONS,
        NUM_EVENTS     /* always add new commands right before here */
    } /* NUANCE_EVENT_TYPE; */
    /// <summary>
    /// Keys passed to vmGetResultParameter; they are numbered implicitly from 0, so their order
    /// fixes their values.
    /// </summary>
    public enum VNuanceResult
    {
        RecResultString,
        ScoringGetVectorsGraphemes,
        ScoringGetVectorsPhones,
        ScoringGetVectorsPosteriors,
        ScoringGetVectorsPronunciationScores,
        ScoringGetVectorsScores,
        SegmentationCIPhones,
        SegmentationNumPhonesInWords,
        SegmentationPhonePosteriors,
        SegmentationPhones,
        SegmentationPhoneScores,
        SegmentationWordConfidences,
        SegmentationWordPosteriors,
        SegmentationWords,
        SentenceConfidence,
        SentenceScore,
        WordConfidence,
        WordScores,
        SegmentationWordStarts,
        SegmentationWordEnds,
        SegmentationWordDurations,
    }
    /// <summary>
    /// The only scoring key, with value 0; vmRecognizeFile uses it to set the difficulty.
    /// </summary>
    public enum VNuanceScoring
    {
        PercentFA
    }
    /// <summary>
    /// Status codes numbered implicitly from OK = 0, so NUM_ERROR_CODES equals the number of
    /// members before it.
    /// </summary>
    public enum VNuanceStatus
    {
        OK,
        ERROR,
        ALLOCATE_FAILED,
        CANNOT_OPEN_FILE,
        CANNOT_REDIRECT_IO,
        CANNOT_REDIRECT_STDIN,
        CANNOT_REDIRECT_STDOUT,
        CANNOT_REDIRECT_STDERR,
        CANNOT_CHANGE_DIRECTORY,
        CHILD_CAUGHT_SIGNAL,
        CHILD_STOPPED,
        CHILD_DIED,
        TRAPPED_SIGINT,
        TRAPPED_SIGSEGV,
        TRAPPED_SIGBUS,
        TRAPPED_SIGTERM,
        CANNOT_EXEC_REC,
        CANNOT_KILL_REC,
        NOT_INITIALIZED,
        NOT_READY,
        NETWORK_CONNECTION_ERROR,
        OUTPUT_BUFFER_TOO_SMALL,
        SET_VARIABLE_ERROR,
        GET_VARIABLE_ERROR,
        IRRELEVANT_EVENT,
        CANNOT_WAIT_FOR_EVENT,
        RECOGNIZER_ERROR,
        RECSERVER_BUSY,
        TIMED_OUT,
        RECENGINE_INVALID,
        RECOBJECT_INVALID,
        RECRESULT_INVALID,
        RECRESULT_EMPTY,
        INVALID_OBJECT,
        INVALID_SEQUENCE,
        UNKNOWN_GRAMMAR,
        ARGUMENT_OUT_OF_RANGE,
        NO_PACKAGE,
        UNKNOWN_MODULE,
        UNKNOWN_PARAMETER,
        VALUE_MUST_BE_INT,
        VALUE_MUST_BE_FLOAT,
        VALUE_MUST_BE_BOOL,
        VALUE_MUST_BE_STRING,
        VALUE_TOO_SMALL,
        VALUE_TOO_LARGE,
        VALUE_NOT_ALLOWABLE,
        IRRELEVANT_PARAMETER,
        NOT_A_CONFIG_PARAM,
        PARAM_SETABLE_ONLY_AT_INIT,
        PARAM_READ_ONLY,
        PARAM_WRITE_ONLY,
        PARAMETER_NOT_SET,
        CONFIGURATION_ERROR,
        END_OF_PARAM_LIST,
        NO_CONFIG_FOR_PACKAGE,
        SAMPLING_RATE_NOT_SPECIFIED,
        PRUNING_NOT_SPECIFIED,
        GRAMMAR_PROCESSOR_METHOD_NOT_SPECIFIED,
        SHUTDOWN_ERROR,
        NOT_IMPLEMENTED,
        NOT_CONNECTED,
        SERVER_NOT_ACCESSIBLE,
        SERVER_AT_FULL_CAPACITY,
        SERVER_QUIESCING,
        CONTROL_CON_LOST,
        DATA_CON_FAILED,
        DATA_CON_NOT_SETUP,
        PASSIVE_TCP_FAILURE,
        CANNOT_LOOKUP_HOSTNAME,
        GETHOSTBYNAME_FAILED,
        WRITE_CONTROL_PORT_FAILED,
        WRITE_DATA_PORT_FAILED,
        BAD_ARG_IN_TIMEVAL_CONV,
        SELECT_ERROR,
        SELECT_DATA_CON_TIMEOUT,
        SOCKET_ACCEPT_ERROR,
        BAD_SAMPLING_VALUE,
        BAD_SAMPLE_TYPE,
        MULAW_NOT_SPECIFIED_IN_START_UTTERANCE,
        LINEAR_NOT_SPECIFIED_IN_START_UTTERANCE,
        INVALID_EVENT,
        SERVER_MESSAGE_READ_ERROR,
        SERVER_MESSAGE_READ_EOF,
        SERVER_MESSAGE_SIZE_UNREADABLE,
        UNRECOGNIZED_SERVER_MESSAGE,
        SERVER_UNABLE_TO_CONNECT_TO_CLIENT,
        CLIENT_MESSAGE_READ_ERROR,
        CLIENT_MESSAGE_READ_EOF,
        NO_ACK_ABORT_BEFORE_TIMEOUT,
        EP_ERROR,
        LICENSE_CHECK_FAILED,
        REC_OBJECT_INIT_FAILED,
        ENDPOINTER_INIT_FAILED,
        BACKTRACE_INIT_FAILED,
        PHONE_PROCESSOR_INIT_FAILED,
        GRAMMAR_PROCESSOR_INIT_FAILED,
        UNKNOWN_AUDIO_PROVIDER,
        AUDIO_PROVIDER_NOT_SUPPORTED_ON_THIS_SYSTEM,
        AUDIO_DEVICE_NOT_INSTALLED,
        INPUT_AUDIO_DEVICE_NOT_INSTALLED,
        OUTPUT_AUDIO_DEVICE_NOT_INSTALLED,
        AUDIO_DEVICE_BUSY,
        AUDIO_FORMAT_NOT_SUPPORTED,
        AUDIO_ERROR,
        OUT_OF_SEQUENCE_CALL,
        TELEPHONY_BAD_PHONE_NUMBER,
        TELEPHONY_CHANNEL_CLOSED,
        TELEPHONY_REMOTE_BUSY,
        TELEPHONY_DEVICE_NOT_INSTALLED,
        TELEPHONY_DEVICE_BUSY,
        TELEPHONY_ERROR,
        VERSION_OR_PACKAGE_MISMATCH,
        PIPE_CREATION_FAILED,
        FORK_FAILED,
        ALREADY_LISTENING,
        WRITE_FAILED,
        READ_FAILED,
        RECSERVER_INIT_FAILED,
        RECSERVER_DIED,
        NL_SYSTEM_NOT_INITIALIZED,
        UNKNOWN_SLOT_NAME,
        SLOT_NOT_FILLED,
        FEATURE_NOT_SET,
        VALUE_NOT_INT,
        VALUE_NOT_FLOAT,
        VALUE_NOT_STRING,
        VALUE_NOT_STRUCTURE,
        VALUE_NOT_LIST,
        PLAYBACK_FAILED,
        PLAYBACK_BUSY,
        GRAMMAR_NOT_DYNAMIC,
        BAD_NL_COMMAND_STRING,
        CANNOT_DO_DYNAMIC_ADD,
        CANNOT_DO_DYNAMIC_DELETE,
        CANNOT_DO_DYNAMIC_ACTIVATE,
        CANNOT_DO_DYNAMIC_DEACTIVATE,
        COULD_NOT_PRODUCE_SQL_QUERY,
        BAD_SQL_QUERY,
        DB_QUERY_FAILED,
        DB_CONNECT_FAILED,
        DB_QUERY_ABORTED,
        INVALID_PROMPTER,
        INVALID_PROMPT_NAME,
        END_OF_SAMPLES,
        CLIENT_DISCONNECT,
        INVALID_PLAYBACK_ID,
        INVALID_RECORD_ID,
        INVALID_UTTERANCE_ID,
        VERIFIER_OBJ_INVALID,
        VERIFIER_CLAIMANT_OBJ_INVALID,
        UNKNOWN_BEHAVIOR,
        UNABLE_TO_LOAD_BEHAVIOR,
        AMBIGUITY,
        NUM_ERROR_CODES
    }
}
