/*
 * Maps one dictionary word and its attached media to rows of the Word, Word_Voice, Word_Picture
 * and Word_Description tables. VWordCommon holds the shared word id and the upload step. Each
 * subclass names its table by overriding vpTableName and lists its column values in
 * vmGetParametersCollection. vmUpLoad switches VHelperSQLite to the given connection and then
 * inserts with "or replace", so a row that clashes with an existing key replaces it.
 */
using System;
using HelperSQLite;

namespace DictionarySQLite
{
    public class VWordCommon
    {
        public String vpIdWord;
        /// <summary>
        /// The base getter throws, so every subclass must override vpTableName before vmUpLoad can
        /// run on it.
        /// </summary>
        public virtual String vpTableName
        {
            get { throw new SystemException("not use the vpTableName of VWordCommon"); }
            set { m_TableName = value; }
        }
        private string m_TableName = "";
        public VWordCommon(String aWordID)
        {

            vpIdWord = aWordID;
        }

        /// <summary>
        /// Subclasses return their column-name and value pairs here; the base returns null.
        /// </summary>
        public virtual VHelperSQLite.VTableColumnCollection vmGetParametersCollection()
        {
            return null;
        }

        /// <summary>
        /// The switch comes before the insert because vmInsert takes no connection argument and
        /// relies on the connection selected here.
        /// </summary>
        public virtual long vmUpLoad(String aConnectionName)
        {
            VHelperSQLite.vmSwithConnection(aConnectionName);
            long result=VHelperSQLite.vmInsert(this.vpTableName, this.vmGetParametersCollection(), "or replace");

            return result;
        }

    }
    public class VWordTable:VWordCommon
    {
        public String vpDisplay;
        /// <summary>
        /// Never set by the constructor, so a new entry stores false unless it is set. A word read
        /// back by VDictionary.vmGetWord carries its stored value.
        /// </summary>
        public bool vpProcessed;
        public String vpSyllables;
        public String vpTranscription;
        public override string vpTableName
        {
            get
            {
                return "Word";
            }
        }
        public VWordTable(String aWordID, String aDisplay,
                          String aSyllables,String aTranscription):base(aWordID)
        {
           
            vpDisplay = aDisplay;
            vpSyllables = aSyllables;
            vpIdWord = aWordID;
            vpTranscription=aTranscription;
        }
        /// <summary>
        /// Column names match those that VDictionary.vmGetWord reads back, and vpProcessed is
        /// written as a bool to suit the GetBoolean read there.
        /// </summary>
        public override VHelperSQLite.VTableColumnCollection vmGetParametersCollection()
        {
            VHelperSQLite.VTableColumnCollection ret = new VHelperSQLite.VTableColumnCollection();
            ret.Add("display", this.vpDisplay);
            ret.Add("processed", this.vpProcessed);
            ret.Add("syllables", this.vpSyllables);
            ret.Add("id_word", this.vpIdWord);
            ret.Add("transcription",this.vpTranscription);
            return ret;
        }
    }

    public class VWordVoiceTable : VWordCommon
    {
        public override string vpTableName{
        get{
            return "Word_Voice";
        } 
    }
        public byte[] vpAudio;
        public String vpAudioFormat;
        public String vpAudioType;
       public String vpKey;

        
        public VWordVoiceTable(String aWordID, byte[] aAudio, String aAudioFormat, String aAudioType, String aKey):base(aWordID)
        {
            vpAudio = aAudio;
            vpAudioFormat = aAudioFormat;
            vpAudioType = aAudioType;
            vpKey = aKey;
        }

 
        public override VHelperSQLite.VTableColumnCollection vmGetParametersCollection()
        {
            VHelperSQLite.VTableColumnCollection ret = new VHelperSQLite.VTableColumnCollection();
            ret.Add("audio", this.vpAudio);
            ret.Add("audio_format", this.vpAudioFormat);
            ret.Add("audio_type",this.vpAudioType);
            ret.Add("id_word",this.vpIdWord);
            // The key is stored upper-cased; a null vpKey throws NullReferenceException here, so
            // voice records need a key even though the constructor accepts null.
            ret.Add("key", this.vpKey.ToUpper());
            return ret;
        }
    }
    public class VWordPictureTable : VWordCommon
    {
        public override string vpTableName
        {
            get
            {
                return "Word_Picture";
            }
        }
        public byte[] vpImage;
        public String vpImageFormat;
        public String vpLangKey;
        public String vpKey;
        public VWordPictureTable(String aWordID, byte[] aImage, String aImageFormat, String aImageLangKey, String aKey):base(aWordID)
        {
            vpImage = aImage;
            vpImageFormat = aImageFormat;
            vpLangKey = aImageLangKey;
            vpKey = aKey;
        }

        public override VHelperSQLite.VTableColumnCollection vmGetParametersCollection()
        {
            VHelperSQLite.VTableColumnCollection ret = new VHelperSQLite.VTableColumnCollection();
            ret.Add("image", this.vpImage);
            ret.Add("image_format", this.vpImageFormat);
            ret.Add("lang_key", this.vpLangKey);
            ret.Add("id_word", this.vpIdWord);
            // As with voice, the key is stored upper-cased and must not be null at this point.
            ret.Add("key",this.vpKey.ToUpper());
            return ret;
        }
    }

    /// <summary>
    /// Description rows carry no key column; VDictionary.vmGetDescription finds them by id_word,
    /// lang_key and sort_order.
    /// </summary>
    public class VWordDescriptionTable:VWordCommon
    {
        public override string vpTableName
        {
            get
            {
                return "Word_Description";
            }
        }
        public String vpDescription;
        public String vpLangKey;
      public int vpSortOrder;

      public VWordDescriptionTable(String aWordID, String aDescription, String aDescriptionLangKey, int aSortOrder):base(aWordID)
      {
          vpDescription = aDescription;
          vpLangKey = aDescriptionLangKey;
          vpSortOrder=aSortOrder;
      }
      /// <summary>
      /// Unlike voice and picture, no value here is upper-cased; lookups apply upper() to the
      /// stored id_word and lang_key instead.
      /// </summary>
      public override VHelperSQLite.VTableColumnCollection vmGetParametersCollection()
      {
          VHelperSQLite.VTableColumnCollection ret = new VHelperSQLite.VTableColumnCollection();
          ret.Add("description",this.vpDescription);
              ret.Add("sort_order", this.vpSortOrder);
              ret.Add("lang_key", this.vpLangKey);
              ret.Add("id_word", this.vpIdWord);
        
          return ret;
      }
    }
}
