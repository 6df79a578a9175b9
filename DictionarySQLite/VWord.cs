/*
 * Bundles one dictionary word with its description, picture and voice as four table records. All
 * four are built from a single set of constructor arguments and share one word id, and the picture
 * and voice also share one key. vmUpLoad writes them to the named connection. It writes the word
 * row first, then each of the others only when its text or binary payload is non-null, and returns
 * the sum of the counts each insert reports.
 */
using HelperSQLite;

namespace DictionarySQLite
{
    public class VWord
    {
        private VWordTable m_Word;
        private VWordPictureTable m_Picture;
        private VWordVoiceTable m_Voice;
        private VWordDescriptionTable m_Description;
        public VWordTable vpWord
        {
            get { return m_Word; }
        }
        public VWordPictureTable vpPicture
        {
            get { return m_Picture; }
        }
        public VWordVoiceTable vpVoice
        {
            get { return m_Voice; }
        }
        public VWordDescriptionTable vpDescription
        {
            get { return m_Description; }
        }
        public VWord(string aWordID, string aDisplay,
                  string aSyllables, string aDescription, string aDescriptionLangKey, int aSortOrder,
                  byte[] aAudio, string aAudioFormat, string aAudioType,
                  byte[] aImage, string aImageFormat, string aImageLangKey, 
                  string aKey,string aTranscription
                  )
        {
            m_Word = new VWordTable(aWordID, aDisplay, aSyllables, aTranscription);
            
            m_Picture = new VWordPictureTable(aWordID, aImage, aImageFormat, aImageLangKey, aKey);
            m_Voice = new VWordVoiceTable(aWordID,aAudio,aAudioFormat, aAudioType, aKey);
            m_Description = new VWordDescriptionTable(aWordID, aDescription, aDescriptionLangKey, aSortOrder);
           
        }
        /// <summary>
        /// Example: a word with a description and audio but no image adds the word's count plus two
        /// more, and no picture row is written.
        /// </summary>
        public long vmUpLoad(string aConnectionName)
        {
            long effectRows = 0;
            effectRows += vpWord.vmUpLoad(aConnectionName);
           
            if (vpDescription.vpDescription != null)
                effectRows += vpDescription.vmUpLoad(aConnectionName);
            if (vpPicture.vpImage != null)
                effectRows += vpPicture.vmUpLoad(aConnectionName);
            if (vpVoice.vpAudio != null)
                effectRows += vpVoice.vmUpLoad(aConnectionName);
            return effectRows;
        }
    }

}
