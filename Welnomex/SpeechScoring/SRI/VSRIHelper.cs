using System;
using System.Text;
using System.Runtime.InteropServices;

namespace Welnomex.SpeechScoring.SRI
{
    /// <summary>
    /// Static P/Invoke wrapper over the native recognizer; every call returns an IntPtr status, and
    /// any non-zero status is turned into an SRIException by vmProcessStatus.
    /// </summary>
    public static class VSRIHelper
    {
        /// <summary>
        /// Library name without extension, so the loader resolves it through the normal DLL search
        /// path.
        /// </summary>
        private const string cRecognizerDllPath = "rcapi";
        public const string cEduSpeakFolder = @"\sri_nativ_lib";
        public const string cLogFolder = @"\log";

        /// <summary>
        /// Code pages 1251 and 1252, used for the command line, grammar and results, need this
        /// provider on .NET.
        /// </summary>
        static VSRIHelper()
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        }

        #region definition of dll imports
        
        /// <summary>
        /// Two overloads bind the same entry point: this one takes a pre-encoded, null-terminated
        /// byte buffer, the other lets the marshaller convert a managed string.
        /// </summary>
        [DllImport(cRecognizerDllPath, EntryPoint = "RCInitializeCommandLinePublicWrapper")]
        extern static private IntPtr RCInitializeCommandLine(IntPtr commandLine, ref IntPtr status);

        [DllImport(cRecognizerDllPath, EntryPoint = "RCInitializeCommandLinePublicWrapper")]
        extern static private IntPtr RCInitializeCommandLine(string commandLine, ref IntPtr status);

        [DllImport(cRecognizerDllPath, EntryPoint = "RCTerminatePublicWrapper")]
        extern static private IntPtr RCTerminate(IntPtr recClient);

        [DllImport(cRecognizerDllPath, EntryPoint = "RCRegisterCallbackPublicWrapper")]
        extern static private IntPtr RCRegisterCallback(IntPtr recClient,
                                                        int eventType,
                                                        [MarshalAs(UnmanagedType.FunctionPtr)]NuanceCallback callbackPointer,
                                                        IntPtr userData);

        [DllImport(cRecognizerDllPath, EntryPoint = "NuanceStatusMessagePublicWrapper")]
        extern static private string NuanceStatusMessage(IntPtr status);

        [DllImport(cRecognizerDllPath, EntryPoint = "RCRecognizeFilePublicWrapper")]
        extern static private IntPtr RCRecognizeFile(IntPtr recClient,
                                                     string grammar,
                                                     string fileName,
                                                     IntPtr doEndpoint);
        
        [DllImport(cRecognizerDllPath, EntryPoint = "RCRecognizeFileBlockingPublicWrapper")]
        extern static private IntPtr RCRecognizeFileBlocking(IntPtr recClient,
                                                             string grammar,
                                                             string fileName,
                                                             IntPtr doEndpoint);

        [DllImport(cRecognizerDllPath, EntryPoint = "RCPlayLastUtterancePublicWrapper")]
        extern static private IntPtr RCPlayLastUtterance(IntPtr recClient);

        [DllImport(cRecognizerDllPath, EntryPoint = "RCGetStringParameterPublicWrapper")]
        extern static private IntPtr RCGetStringParameter(IntPtr recClient,
                                                          string param,
                                                          IntPtr value,
                                                          int maxLength);

        [DllImport(cRecognizerDllPath, EntryPoint = "RCGetIntParameterPublicWrapper")]
        extern static private IntPtr RCGetIntParameter(IntPtr recClient,
                                                       string param,
                                                       IntPtr value);

        [DllImport(cRecognizerDllPath, EntryPoint = "RCGetFloatParameterPublicWrapper")]
        extern static private IntPtr RCGetFloatParameter(IntPtr recClient,
                                                         string param,
                                                         IntPtr value);

        [DllImport(cRecognizerDllPath, EntryPoint = "RCSetStringParameterPublicWrapper")]
        extern static private IntPtr RCSetStringParameter(IntPtr recClient,
                                                          string param,
                                                          string value);

        [DllImport(cRecognizerDllPath, EntryPoint = "RCSetIntParameterPublicWrapper")]
        extern static private IntPtr RCSetIntParameter(IntPtr recClient,
                                                       string param,
                                                       int value);

        [DllImport(cRecognizerDllPath, EntryPoint = "RCComputeGraphemeScoresPublicWrapper")]
        extern static private IntPtr RCComputeGraphemeScores(IntPtr recClient,
                                                             int percentFA);

        [DllImport(cRecognizerDllPath, EntryPoint = "RCScoringGetVectorsPublicWrapper")]
        extern static private IntPtr RCScoringGetVectors(IntPtr recClient,
                                                         IntPtr phoneme,
                                                         IntPtr grapheme,
                                                         IntPtr score,
                                                         int index);

        [DllImport(cRecognizerDllPath, EntryPoint = "RCGetNumPhonesInSentencePublicWrapper")]
        extern static private IntPtr RCGetNumPhonesInSentence(IntPtr recClient,
                                                              IntPtr phonesNum);

        [DllImport(cRecognizerDllPath, EntryPoint = "RCGetNumGraphemesInSentencePublicWrapper")]
        extern static private IntPtr RCGetNumGraphemesInSentence(IntPtr recClient,
                                                                 IntPtr graphemesNum);

        /// <summary>
        /// Bound to the grapheme-count entry point, so the "vectors size" used by
        /// vmGetScoringVectors is the number of graphemes in the sentence.
        /// </summary>
        [DllImport(cRecognizerDllPath, EntryPoint = "RCGetNumGraphemesInSentencePublicWrapper")]
        extern static private IntPtr RCScoringGetVectorsSize(IntPtr recClient,
                                                             IntPtr numElements);

        [DllImport(cRecognizerDllPath, EntryPoint = "RCSetupDynamicGrammarForSentencePublicWrapper")]
        extern static private IntPtr RCSetupDynamicGrammarForSentence(IntPtr recClient, string label, string gsl);

        /// <summary>
        /// Same entry point as above, but the grammar text is passed as a raw pointer so the caller
        /// controls its encoding and terminator.
        /// </summary>
        [DllImport(cRecognizerDllPath, EntryPoint = "RCSetupDynamicGrammarForSentencePublicWrapper")]
        extern static private IntPtr RCSetupDynamicGrammarForSentence2(IntPtr recClient, string label, IntPtr gsl);
        #endregion


        #region API methods

        /// <summary>
        /// Initialize the recognizer.
        /// </summary>
        /// <param name="eduSpeakFolder">Absolute path of Eduspeak folder: [inst]/sri_nativ_lib</param>
        /// <param name="grammar">Grammar file</param>
        /// <param name="scoring">Scoring</param>
        /// <param name="autoPronounciation">Auto pronunciation file</param>
        /// <param name="log">Log folder</param>
        public static IntPtr vmInitialize(string eduSpeakFolder, string grammar, string scoring, string autoPronounciation, string mergeDictionary, string log)
        {
            // Receives the native status through the ref parameter; zero means success.
            IntPtr status = new IntPtr();
            // creating full path
            string fullGrammarPath = System.IO.Path.Combine(eduSpeakFolder, grammar);
            // The auto-pronunciation file is not combined with the folder, unlike the grammar and
            // merge dictionary, so it must already be a full path or resolve on its own.
            string fullMergeDictionaryPath = System.IO.Path.Combine(eduSpeakFolder, mergeDictionary);

            // The paths are wrapped in escaped quotes so folders containing spaces survive the
            // native command-line parsing.
            string commandLine = "-package \"{0}\" client.DebugWindow=\"FALSE\" client.EduSpeak=\"{1}\" audio.Provider=null audio.native.ControlVolume=0 comp.AutoPron=\"{2}\" config.DebugLevel=0 rec.SegmentResults=1 comp.MergeDictionary=\"{3}\" -post client.ScoringDirectory=\"{4}\"";
            string commandLineFull = string.Format(commandLine, fullGrammarPath, eduSpeakFolder, autoPronounciation, fullMergeDictionaryPath, scoring);

            // The native side reads the command line as Windows-1251 bytes, so characters outside
            // that code page become substitution characters.
            byte[] decode = EncodeToWin1251(commandLineFull);
            // One extra byte is allocated for the terminating zero written below.
            IntPtr commandLinePtr = Marshal.AllocHGlobal(decode.Length + 1);
            Marshal.Copy(decode, 0, commandLinePtr, decode.Length);
            Marshal.WriteByte(commandLinePtr, decode.Length, 0);

            // The command-line buffer is freed once the call has read it.
            IntPtr recClient = RCInitializeCommandLine(commandLinePtr, ref status);
            Marshal.FreeHGlobal(commandLinePtr);
            // Throws if initialization failed, so callers never receive a handle paired with a
            // non-zero status.
            vmProcessStatus("intialize", status);
            return recClient;
        }

        /// <summary>
        /// Encodes text to Windows-1251
        /// </summary>
        private static byte[] EncodeToWin1251(String text)
        {
            Encoding unicode = Encoding.Unicode;
            Encoding win = Encoding.GetEncoding(1251);

            byte[] bytesUnicode = unicode.GetBytes(text);
            byte[] bytes1251 = Encoding.Convert(unicode, win, bytesUnicode);
            return bytes1251;
        }

        /// <summary>
        /// Close recognizer.
        /// </summary>
        /// <param name="recognizer">[in] Recognition handle</param>
        public static void vmClose(IntPtr recognizer)
        {
            IntPtr status = RCTerminate(recognizer);
            VSRIHelper.vmProcessStatus("terminate", status);
        }

        /// <summary>
        /// Recognize or score the utterance in the speech file.
        /// </summary>
        /// <param name="recognizer">[in] Recognition handle</param>
        /// <param name="grammar">[in] Sem-Gram to be used for recognition. Must be loaded already.</param>
        /// <param name="fileName">[in] Utterance speech file name.</param>
        /// <returns>Recognition from recognizer.</returns>
        public static int vmRecognizeFile(IntPtr recognizer, string grammar, string fileName)
        {
            // IntPtr.Zero is passed for doEndpoint.
            IntPtr status = RCRecognizeFile(recognizer, grammar, fileName, IntPtr.Zero);
            VSRIHelper.vmProcessStatus("recognize file", status);

            // After vmProcessStatus returns, the status is always zero, so this method returns 0
            // on every normal exit.
            return (int)status;
        }

        /// <summary>
        /// Same conversion as EncodeToWin1251 but to code page 1252, which is the code page
        /// PtrToString1252 uses to decode results.
        /// </summary>
        public static byte[] EncodeToWin1252(String text)
        {
            Encoding unicode = Encoding.Unicode;
            Encoding win = Encoding.GetEncoding(1252);

            byte[] bytesUnicode = unicode.GetBytes(text);
            byte[] bytes1252 = Encoding.Convert(unicode, win, bytesUnicode);
            return bytes1252;
        }

        public static int vmSetDynamicGrammar(IntPtr recognizer, string label, string contents)
        {
            // Grammar text is sent as Windows-1252, matching how result strings are decoded.
            byte[] b = EncodeToWin1252(contents);
            // Resizing appends one zero byte, which serves as the C string terminator.
            Array.Resize(ref b, b.Length + 1);

            IntPtr status;
            // Pinning keeps the GC from moving the array while the native code reads through its
            // address.
            GCHandle handle = GCHandle.Alloc(b, GCHandleType.Pinned);
            try
            {
                IntPtr text = handle.AddrOfPinnedObject();
                status = RCSetupDynamicGrammarForSentence2(recognizer, label, text);
            }
            finally
            {
                // Freed in finally so the pin is released even if the native call throws.
                handle.Free();
            }

            // Status is checked only after the handle is freed, so a failure never leaves the
            // array pinned.
            VSRIHelper.vmProcessStatus("set dynamic grammar", status);

            return (int)status;
        }

        /// <summary>
        /// Plays the last utterance that has been processed in the speech file.
        /// This function is used to verify the last recognized, or scored utterance matches what the user believes was spoken.
        /// It is not recommended for production use.
        /// </summary>
        /// <param name="recognizer">[in] Recognition handle</param>
        /// <returns>0 - success.</returns>
        public static int vmPlayLastUtterance(IntPtr recognizer)
        {
            IntPtr status = RCPlayLastUtterance(recognizer);
            VSRIHelper.vmProcessStatus("play last", status);

            return (int)status;
        }

        /// <summary>
        /// Combines scoring results and returns as string
        /// </summary>
        /// <param name="recognizer">[in] Recognition handle</param>
        /// <returns>Speech scoring results as string.</returns>
        public static string vmGetScoring(IntPtr recognizer)
        {
            // Every native output buffer is 30000 bytes; PtrToString1252 copies exactly this many
            // bytes, so buffers it reads must be at least this size.
            int buffSize = 30000;

            // obtaining number of phonemes in sentence
            int numberOfElements = 0;
            IntPtr intPtrStatus;
            using (VIntPtr vIntPtrNumberOfElements = new VIntPtr(buffSize))
            {
                intPtrStatus = RCGetNumPhonesInSentence(recognizer, vIntPtrNumberOfElements);
                // The checked value is the allocated buffer address, not the count, so with a
                // successful allocation the count is always read.
                numberOfElements = vIntPtrNumberOfElements != IntPtr.Zero ? Marshal.ReadInt32(vIntPtrNumberOfElements) : 0;
                // The status is checked after the count is read, so a failure still throws, but
                // only after the buffer was accessed.
                vmProcessStatus("get number of phones in sentence", intPtrStatus);
            }

            // The grapheme count's status is checked before the count is read.
            int numberOfGraphemes = 0;
            using (VIntPtr vIntPtrNumberOfElements = new VIntPtr(buffSize))
            {
                intPtrStatus = RCGetNumGraphemesInSentence(recognizer, vIntPtrNumberOfElements);
                vmProcessStatus("get number of graphemes in sentence", intPtrStatus);
                numberOfGraphemes = vIntPtrNumberOfElements != IntPtr.Zero ? Marshal.ReadInt32(vIntPtrNumberOfElements) : 0;
            }
            // Arrays are sized to the larger of the two counts, e.g. 5 phonemes and 7 graphemes
            // gives 7 rows, so no index in the loop exceeds either list.
            numberOfElements = Math.Max(numberOfElements, numberOfGraphemes);

            string[] phonemes = new string[numberOfElements];
            string[] graphemes = new string[numberOfElements];
            float[] scores = new float[numberOfElements];

            // The three output buffers are reused for every index; each iteration overwrites what
            // the previous one wrote.
            using (VIntPtr vIntPtrPhoneme = new VIntPtr(buffSize))
            using (VIntPtr vIntPtrGrapheme = new VIntPtr(buffSize))
            using (VIntPtr vIntPtrScore = new VIntPtr(buffSize))
            {
                for (int i = 0; i < numberOfElements; i++)
                {
                    intPtrStatus = RCScoringGetVectors(recognizer, vIntPtrPhoneme, vIntPtrGrapheme, vIntPtrScore, i);
                    if (vIntPtrPhoneme != IntPtr.Zero) phonemes[i] = PtrToString1252(vIntPtrPhoneme);
                    if (vIntPtrGrapheme != IntPtr.Zero) graphemes[i] = PtrToString1252(vIntPtrGrapheme);
                    // Copies one float from the score buffer into scores at position i.
                    if (vIntPtrScore != IntPtr.Zero) Marshal.Copy(vIntPtrScore, scores, i, 1);
                    // Status is checked after reading, so a failing index throws once its buffers
                    // have already been decoded.
                    vmProcessStatus("get scoring vector", intPtrStatus);
                }
            }

            string s = string.Empty;
            // Each row is phoneme and grapheme left-aligned in 10-character columns, then the
            // score, e.g. "AA         a          0.85\n".
            for (int i = 0; i < numberOfElements; i++) s += string.Format("{0,-10} {1,-10} {2}\n", phonemes[i], graphemes[i], scores[i]);
            return s;
        }

        /// <summary>
        /// Obtains scoring vectors from recognizer.
        /// </summary>
        /// <param name="recognizer">[in] Recognition handle</param>
        public static void vmGetScoringVectors(IntPtr recognizer, out string[] graphemes, out string[] phonemes, out float[] scores)
        {
            // Buffers match the size PtrToString1252 reads, as in vmGetScoring.
            int buffSize = 30000;

            // obtaining number of phonemes in sentence
            int numberOfElements = 0;
            IntPtr intPtrStatus;
            using (VIntPtr vIntPtrNumberOfElements = new VIntPtr(buffSize))
            {
                // The status is checked before the count is read, so a failure never turns what
                // the buffer held into a count.
                intPtrStatus = RCScoringGetVectorsSize(recognizer, vIntPtrNumberOfElements);
                vmProcessStatus("get scoring vectors size", intPtrStatus);
                numberOfElements = vIntPtrNumberOfElements != IntPtr.Zero ? Marshal.ReadInt32(vIntPtrNumberOfElements) : 0;
            }
            // With a count of zero the out arrays are empty and the loop below does not run.
            phonemes = new string[numberOfElements];
            graphemes = new string[numberOfElements];
            scores = new float[numberOfElements];

            using (VIntPtr vIntPtrPhoneme = new VIntPtr(buffSize))
            using (VIntPtr vIntPtrGrapheme = new VIntPtr(buffSize))
            using (VIntPtr vIntPtrScore = new VIntPtr(buffSize))
            {
                for (int i = 0; i < numberOfElements; i++)
                {
                    intPtrStatus = RCScoringGetVectors(recognizer, vIntPtrPhoneme, vIntPtrGrapheme, vIntPtrScore, i);
                    if (vIntPtrPhoneme != IntPtr.Zero) phonemes[i] = PtrToString1252(vIntPtrPhoneme);
                    if (vIntPtrGrapheme != IntPtr.Zero) graphemes[i] = PtrToString1252(vIntPtrGrapheme);
                    if (vIntPtrScore != IntPtr.Zero) Marshal.Copy(vIntPtrScore, scores, i, 1);
                    vmProcessStatus("get scoring vector", intPtrStatus);
                }
            }
        }

        /// <summary>
        /// Attaches the specified callback function to an event.
        /// </summary>
        /// <param name="recognizer">[in] Recognition handle</param>
        /// <param name="eventType">[in] type of event</param>
        /// <param name="callBack">[in] pointer to callback function with the signature: void *callback_function(VSRIErrorType* errorCode, VNuanceEventType* eventCode, void* userData);</param>
        public static void vmAttachEvent(IntPtr recognizer, VNuanceEventType eventType, NuanceCallback callBack)
        {
            // The delegate is marshalled as a function pointer; the native side keeps it, so the
            // caller must hold a reference to callBack for as long as the recognizer may invoke
            // it, or the GC can collect it.
            IntPtr status = RCRegisterCallback(recognizer, (int)eventType, callBack, IntPtr.Zero);
            vmProcessStatus(string.Format("register callback for {0}", eventType), status);
        }

        /// <summary>
        /// Sets only enumerated scoring parameter for recognizer
        /// </summary>
        /// <param name="recognizer">[in] Recognition handle</param>
        /// <param name="scoringParam">[in] scoring parameter</param>
        /// <param name="value">[in] value</param>
        public static void vmSetScoringParameter(IntPtr recognizer, VNuanceScoring scoringParam, string value) 
        {
            // The parameter name is built from the enum member name, e.g. a member named X becomes
            // "scoring.X", so renaming an enum member changes the native parameter name.
            string paramName = string.Format("scoring.{0}", scoringParam);
            vmSetParameter(recognizer, paramName, value);
        }

        /// <summary>
        /// Sets only enumerated scoring parameter for recognizer
        /// </summary>
        /// <param name="recognizer">[in] Recognition handle</param>
        /// <param name="scoringParam">[in] scoring parameter</param>
        /// <param name="value">[in] value</param>
        public static void vmSetScoringParameter(IntPtr recognizer, VNuanceScoring scoringParam, int value) 
        {
            string paramName = string.Format("scoring.{0}", scoringParam);
            vmSetParameter(recognizer, paramName, value);
        }

        /// <summary>
        /// Sets only enumerated compiler parameter for recognizer.
        /// </summary>
        /// <param name="recognizer">[in] Recognition handle</param>
        /// <param name="compileParam">[in] compile param</param>
        /// <param name="value">[in] value</param>
        public static void vmSetCompParameter(IntPtr recognizer, VNuanceCompile compileParam, string value)
        {
            // Same naming rule with the "comp." prefix.
            string paramName = string.Format("comp.{0}", compileParam);
            vmSetParameter(recognizer, paramName, value);
        }

        /// <summary>
        /// Sets only enumerated compiler parameter for recognizer
        /// </summary>
        /// <param name="recognizer">[in] Recognition handle</param>
        /// <param name="compileParam">[in] compile param</param>
        /// <param name="value">[in] value</param>
        public static void vmSetCompParameter(IntPtr recognizer, VNuanceCompile compileParam, int value)
        {
            string paramName = string.Format("comp.{0}", compileParam);
            vmSetParameter(recognizer, paramName, value);
        }

        /// <summary>
        /// Gets only enumerated result parameter for recognizer
        /// </summary>
        /// <param name="recognizer">[in] Recognition handle</param>
        /// <param name="param">[in] result param</param>
        public static string vmGetResultParameter(IntPtr recognizer, VNuanceResult param)
        {
            // Same naming rule with the "result." prefix.
            string paramName = string.Format("result.{0}", param);
            return vmGetStringParameter(recognizer, paramName);
        }

        /// <summary>
        /// Gets only enumerated compiler parameter for recognizer
        /// </summary>
        /// <param name="recognizer">[in] Recognition handle</param>
        /// <param name="param">[in] compile param</param>
        public static string vmGetCompileParameter(IntPtr recognizer, VNuanceCompile param)
        {
            string paramName = string.Format("comp.{0}", param);
            return vmGetStringParameter(recognizer, paramName);
        }


        /// <summary>
        /// Getter of clip audio data
        /// </summary>
        /// <param name="recognizer">[in] Recognition handle</param>
        /// <returns>clip audio data if audio check paramater is correctly calculated, otherwise 0.</returns>
        public static float vmGetAudioClipped(IntPtr recognizer)
        {
            // The int count is widened to float for the return type.
            if (vmIsAudioCheckValid(recognizer)) return vmGetIntParameter(recognizer, "audiocheck.num_clipped");
            return 0;
        }

        /// <summary>
        /// Getter of rms level
        /// </summary>
        /// <param name="recognizer">[in] Recognition handle</param>
        /// <returns>rms level if audio check paramater is correctly calculated, otherwise 0.</returns>
        public static float vmGetAudioRMS(IntPtr recognizer)
        {
            if (vmIsAudioCheckValid(recognizer)) return vmGetFloatParameter(recognizer, "audiocheck.RMS");
            return 0;
        }

        /// <summary>
        /// Getter of trunc audio level
        /// </summary>
        /// <param name="recognizer">[in] Recognition handle</param>
        /// <returns>truncation level if audio check paramater is correctly calculated, otherwise 0.</returns>
        public static int vmGetAudioTrunc(IntPtr recognizer)
        {
            if (vmIsAudioCheckValid(recognizer)) return vmGetIntParameter(recognizer, "audiocheck.truncation");
            return 0;
        }

        /// <summary>
        /// Getter of snr audio level
        /// </summary>
        /// <param name="recognizer">[in] Recognition handle</param>
        /// <returns>snr level if audio check paramater is correctly calculated, otherwise 0.</returns>
        public static float vmGetAudioSNR(IntPtr recognizer)
        {
            if (vmIsAudioCheckValid(recognizer)) return vmGetFloatParameter(recognizer, "audiocheck.SNR");
            return 0;
        }

        /// <summary>
        /// Getter of audio volume level
        /// </summary>
        /// <param name="recognizer">[in] Recognition handle</param>
        /// <returns>Audio volume level if audio check paramater is correctly calculated, otherwise 0.</returns>
        public static int vmGetAudioVolume(IntPtr recognizer)
        {
            if (vmIsAudioCheckValid(recognizer)) return vmGetIntParameter(recognizer, "audiocheck.level");
            return 0;
        }


        /// <summary>
        /// Checks audio volume level
        /// </summary>
        /// <param name="recognizer">[in] Recognition handle</param>
        /// <returns>Audio volume level if audio check paramater is correctly calculated, otherwise invalid.</returns>
        public static VAudioCheckVolume vmCheckAudioVolume(IntPtr recognizer)
        {
            if (vmIsAudioCheckValid(recognizer))
            {
                // Maps the native level codes 0, 1 and 2; any other code is reported as Invalid.
                switch (vmGetIntParameter(recognizer, "audiocheck.level"))
                {
                    case 0: return VAudioCheckVolume.Normal;
                    case 1: return VAudioCheckVolume.Low;
                    case 2: return VAudioCheckVolume.High;
                    default: return VAudioCheckVolume.Invalid;
                }
            }
            return VAudioCheckVolume.Invalid;
        }

        /// <summary>
        /// Sets information level of checking SNR
        /// </summary>
        /// <param name="recognizer">[in] Recognition handle</param>
        /// <param name="limit">[in] minimum acceptable SNR level</param>
        public static VAudioCheckSNR vmCheckAudioSNR(IntPtr recognizer, float limit)
        {
            if (vmIsAudioCheckValid(recognizer))
            {
                // The comparison is strict: an SNR exactly equal to the limit counts as HighNoise.
                if (vmGetFloatParameter(recognizer, "audiocheck.SNR") > limit) return VAudioCheckSNR.Normal;
                return VAudioCheckSNR.HighNoise;
            }
            else
            {
                return VAudioCheckSNR.Invalid;
            }
        }

        /// <summary>
        /// Sets information level of checking clipped speech
        /// </summary>
        /// <param name="recognizer">[in] Recognition handle</param>
        /// <param name="limit">[in] maximum acceptable number of clipped samples</param>
        public static VAudioCheckClipped vmCheckAudioClipped(IntPtr recognizer, float limit)
        {
            if (vmIsAudioCheckValid(recognizer))
            {
                // A clipped-sample count equal to the limit is still Normal.
                float clippedCount = vmGetIntParameter(recognizer, "audiocheck.num_clipped");
                if (clippedCount <= limit) return VAudioCheckClipped.Normal;
                return VAudioCheckClipped.High;
            }
            else
            {
                return VAudioCheckClipped.Invalid;
            }
        }

        /// <summary>
        /// Sets information level for volume level
        /// </summary>
        /// <param name="recognizer">[in] Recognition handle</param>
        /// <param name="limitLeft">[in] minimum acceptable level of rms</param>
        /// <param name="limitRight">[in] maximum acceptable level of rms</param>
        public static VAudioCheckRMS vmCheckAudioRMS(IntPtr recognizer, float limitLeft, float limitRight)
        {
            if (vmIsAudioCheckValid(recognizer))
            {
                float recRms = vmGetFloatParameter(recognizer, "audiocheck.RMS");
                // Both bounds are inclusive for Normal, e.g. with limits 0.1 and 0.5 an RMS of 0.5
                // is Normal and 0.51 is High.
                if (recRms < limitLeft) return VAudioCheckRMS.Low;
                else if (recRms > limitRight) return VAudioCheckRMS.High;
                else return VAudioCheckRMS.Normal;
            }
            else return VAudioCheckRMS.Invalid;
        }

        /// <summary>
        /// Setter of input level
        /// </summary>
        /// <param name="recognizer">[in] Recognition handle</param>
        /// <param name="value">[in] value</param>
        public static void vmSetInputLevel(IntPtr recognizer, int value) 
        {
            // The current input volume is read before setting, so a failing read throws and the
            // new value is not applied.
            vmGetIntParameter(recognizer, "audio.native.InputVolume");
            vmSetParameter(recognizer, "audio.native.InputVolume", value);
        }
        
        #endregion

        #region Helper methods

        /// <summary>
        /// Callback method
        /// </summary>
        private static void InitComplete(IntPtr i1, IntPtr i2, IntPtr i3)
        {
            // The third callback argument is treated as the status, so a non-zero value makes this
            // callback throw.
            IntPtr status = i3;
            vmProcessStatus("intialize", status);
        }

        /// <summary>
        /// Sets string parameters for recognizer
        /// </summary>
        /// <param name="recognizer">[in] Recognition handle</param>
        /// <param name="paramName">[in] parameter name</param>
        /// <param name="value">[in] value</param>
        private static int vmSetParameter(IntPtr recognizer, string paramName, string value)
        {
            IntPtr status = RCSetStringParameter(recognizer, paramName, value);
            VSRIHelper.vmProcessStatus(string.Format("set param {0}", paramName), status);

            return (int)status;
        }

        /// <summary>
        /// Sets int parameters for recognizer
        /// </summary>
        /// <param name="recognizer">[in] Recognition handle</param>
        /// <param name="paramName">[in] parameter name</param>
        /// <param name="value">[in] value</param>
        private static int vmSetParameter(IntPtr recognizer, string paramName, int value)
        {
            IntPtr status = RCSetIntParameter(recognizer, paramName, value);
            VSRIHelper.vmProcessStatus(string.Format("set param {0}", paramName), status);

            return (int)status;
        }

        /// <summary>
        /// Convert an unmanaged, null-terminated Windows-1252 string to a managed string (encoding = 1252)
        /// </summary>
        /// <param name="ptrValue">Must be dereferenced! i.e., must be of the form &txtPointer</param>
        private static string PtrToString1252(IntPtr ptrValue)
        {
            // Always reads the full 30000 bytes, so ptrValue must point to a buffer at least that
            // large.
            int buffSize = 30000;

            byte[] buffer = new byte[buffSize];
            System.Text.Encoding myEncoding = System.Text.Encoding.GetEncoding(1252);

            Marshal.Copy(ptrValue, buffer, 0, buffSize); // Copy the string into the buffer
            int counter = 0;
            // Find out where it's terminated
            for (counter = 0; counter < buffSize; counter++)
            {
                if (buffer[counter] == 0) // If we've reached the end, break
                    break;
            }
            string strOut = myEncoding.GetString(buffer, 0, counter); // Return a decoding of the buffer

            return strOut;
        }

        /// <summary>
        /// Gets string parameter
        /// </summary>
        /// <param name="recognizer">[in] Recognition handle</param>
        /// <param name="paramName">[in] parameter name</param>
        private static string vmGetStringParameter(IntPtr recognizer, string paramName) 
        {
            int buffSize = 30000;
            using (VIntPtr vIntPtrValue = new VIntPtr(buffSize))
            {
                IntPtr status = RCGetStringParameter(recognizer, paramName, vIntPtrValue, buffSize);
                VSRIHelper.vmProcessStatus(string.Format("get param {0}", paramName), status);
                // Decoding runs inside the using block because the buffer is freed on dispose.
                string s = PtrToString1252(vIntPtrValue);

                return s;
            }
        }


        /// <summary>
        /// Gets int parameter
        /// </summary>
        /// <param name="recognizer">[in] Recognition handle</param>
        /// <param name="paramName">[in] parameter name</param>
        private static int vmGetIntParameter(IntPtr recognizer, string paramName)
        {
            // The buffer is sized exactly for one native int, which is all RCGetIntParameter
            // writes here.
            using (VIntPtr vIntPtrValue = new VIntPtr(sizeof(int)))
            {
                IntPtr status = RCGetIntParameter(recognizer, paramName, vIntPtrValue);
                VSRIHelper.vmProcessStatus(string.Format("get param {0}", paramName), status);
                // The value is read only after the status check passed, so a failed read never
                // returns garbage.
                return Marshal.ReadInt32(vIntPtrValue);
            }
        }


        /// <summary>
        /// Gets float parameter
        /// </summary>
        /// <param name="recognizer">[in] Recognition handle</param>
        /// <param name="paramName">[in] parameter name</param>
        private static float vmGetFloatParameter(IntPtr recognizer, string paramName) 
        {
            using (VIntPtr vIntPtrValue = new VIntPtr(sizeof(float)))
            {
                IntPtr status = RCGetFloatParameter(recognizer, paramName, vIntPtrValue);
                VSRIHelper.vmProcessStatus(string.Format("get param {0}", paramName), status);
                
                float[] result = new float[1];
                Marshal.Copy(vIntPtrValue, result, 0, 1);
                return result[0];
            }
        }

        /// <summary>
        /// Computes grapheme scores
        /// </summary>
        /// <param name="recognizer">[in] Recognition handle</param>
        /// <param name="percentFA">[in] FA rate in percent</param>
        private static void vmComputeGraphemeScores(IntPtr recognizer, int percentFA) 
        {
            IntPtr status = RCComputeGraphemeScores(recognizer, percentFA);
            VSRIHelper.vmProcessStatus("compute grapheme scores", status);
        }

        /// <summary>
        /// It looks at return status of callback method.
        /// If status is different from zero it throws exception with error message.
        /// </summary>
        /// <param name="header">Name for which the processing refers.</param>
        /// <param name="status">Returned status from callback method.</param>
        private static void vmProcessStatus(string header, IntPtr status)
        {
            if (status != IntPtr.Zero)
            {
                // The message carries the numeric native status, e.g. ">> 3: failed to terminate".
                string errorMessage = string.Format(">> {0}: failed to {1}", status, header);
                throw new SRIException(errorMessage);
            }
        }

        /// <summary>
        /// Tells whether the audio check is valid
        /// </summary>
        /// <param name="recognizer">[in] Recognition handle</param>
        /// <returns>true - number of audio check parameters have been correctly calculated, otherwise - false.</returns>
        private static bool vmIsAudioCheckValid(IntPtr recognizer) 
        {
            // Only an exact value of 1 counts as valid; every audio-check getter falls back to 0
            // or Invalid otherwise.
            return VSRIHelper.vmGetIntParameter(recognizer, "audiocheck.valid") == 1;
        }
        #endregion

        #region Delegate

        /// <summary>
        /// Delegate which identify callback function
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate void NuanceCallback(IntPtr i1, IntPtr i2, IntPtr i3);

        #endregion
    }

    /// <summary>
    /// Exception raised when some callback method returns value different from zero,
    /// </summary>
    public class SRIException : Exception
    {
        public SRIException() : base() { }
        public SRIException(string message) : base(message) { }
    }

    /// <summary>
    /// Managed wrapper class for C++ IntPtr type.
    /// </summary>
    internal class VIntPtr : IDisposable
    {
        /// <summary>
        /// internal IntPtr
        /// </summary>
        private IntPtr _intPtr;
        /// <summary>
        /// Stored only for reference; no shown member reads it.
        /// </summary>
        private int _bufferSize;

        /// <summary>
        /// Constructor.
        /// </summary>
        public VIntPtr(int bufferSize)
        {
            _bufferSize = bufferSize;
            // AllocHGlobal does not zero memory, so the buffer holds arbitrary bytes until the
            // native side writes into it.
            _intPtr = Marshal.AllocHGlobal(bufferSize);
        }

        /// <summary>
        /// Property for safe access to internal intPointer
        /// </summary>
        public IntPtr vpIntPtr
        {
            get { return _intPtr; }
        }

        /// <summary>
        /// Casting operator
        /// </summary>
        public static implicit operator IntPtr(VIntPtr vIntPtr)
        {
            // The implicit conversion lets an instance be passed straight to the P/Invoke methods
            // that take an IntPtr.
            return vIntPtr.vpIntPtr;
        }

        #region IDisposable Members

        /// <summary>
        /// IDisposable Members
        /// </summary>
        void IDisposable.Dispose()
        {
            // Setting the pointer to zero after freeing makes a second Dispose a no-op instead of
            // a double free.
            if (_intPtr != IntPtr.Zero)
            {
                // Only explicit Dispose frees the memory; there is no finalizer, so an instance
                // not disposed leaks its buffer.
                Marshal.FreeHGlobal(_intPtr);
                _intPtr = IntPtr.Zero;
            }
        }

        #endregion
    
    } // end class VIntPtr

} // end namespace Welnomex.SpeechScoring.SRI
