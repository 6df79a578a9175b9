/*
 * Reads single dictionary entries from the SQLite tables word, word_voice, word_picture and
 * word_description through VHelperSQLite, with one static lookup per table. Each lookup formats
 * its arguments into quoted SQL literals after upper-casing and escaping them, and applies upper()
 * to the stored columns, so matching ignores case on both sides. It reads every matching row and
 * keeps the last one, then returns it only when exactly one row matched.
 */
using HelperSQLite;
using System;

namespace DictionarySQLite
{
        public class VDictionary
        {
            /// <summary>
            /// Doubles each single quote so the value stays inside a quoted SQL literal, e.g.
            /// O'Neil becomes O''Neil.
            /// </summary>
            private static string vmEscape(string aValue)
            {
                return aValue.Replace("'", "''");
            }

            public static byte[] vmGetVoice(string aIdWord, string aAudioType, string aKey)
            {
                byte[] retImage = null;

                int count = 0;
                // The filter on id_word, audio_type and key is meant to pick out one recording.
                using (VHelperSQLite.VDataReader dr = VHelperSQLite.vmExecuteQuery(string.Format("SELECT * FROM word_voice v WHERE upper(v.id_word) = '{0}' and upper(v.audio_type) = '{1}' and upper(v.key) = '{2}'", vmEscape(aIdWord.ToUpper()), vmEscape(aAudioType.ToUpper()), vmEscape(aKey.ToUpper()))))
                {
                    while (dr.Read())
                    {

                        count++;
                        retImage = (byte[])dr["audio"];
                    }
                }

                // Null is returned for a miss and for duplicate matches alike, so a caller cannot
                // tell the two cases apart.
                if (count == 0 || count > 1)
                    return null;

                return retImage;

            }

            public static byte[] vmGetImage(string aIdWord,string aLangKey,string aKey)
            {
                byte[] retImage = null;

                int count=0;
                    using (VHelperSQLite.VDataReader dr = VHelperSQLite.vmExecuteQuery(string.Format("SELECT * FROM word_picture v WHERE upper(v.id_word) = '{0}' and upper(v.lang_key) = '{1}' and upper(v.key) = '{2}' ", vmEscape(aIdWord.ToUpper()), vmEscape(aLangKey.ToUpper()), vmEscape(aKey.ToUpper()))))
                    {
                        while (dr.Read())
                        {

                            count++;
                            retImage = (byte[])dr["image"];
                        }

                    }

                  if (count == 0 || count > 1)
                      return null;
                  
                    return retImage;
                  
            }
        
        public static String vmGetDescription(string aIdWord, string aLangKey,int aSortOrder = 1)
        {
            String retDesc = null;
            
          int count = 0;
          // The sort order is an integer, formatted without escaping and compared against a quoted
          // literal; an omitted argument looks up sort_order 1.
          using (VHelperSQLite.VDataReader dr = VHelperSQLite.vmExecuteQuery(string.Format("SELECT * FROM word_description v WHERE upper(v.id_word) = '{0}' and upper(v.lang_key) = '{1}' and v.sort_order = '{2}' ", vmEscape(aIdWord.ToUpper()), vmEscape(aLangKey.ToUpper()),aSortOrder)))
          {
              while (dr.Read())
              {

                  count++;
                  retDesc = (String)dr["description"];
              }

          }

          if (count == 0 || count > 1)
              return null;

          return retDesc;

      }
        public static VWordTable vmGetWord( string aIdWord)
        {
            int count = 0;
            VWordTable vWord=null;
            using (VHelperSQLite.VDataReader dr = VHelperSQLite.vmExecuteQuery(string.Format("SELECT * FROM word v WHERE upper(v.id_word) = '{0}'", vmEscape(aIdWord.ToUpper()))))
            {
                while (dr.Read())
                {

                    count++;
                    // Column ordinals 2, 3 and 4 are taken to be processed, syllables and
                    // transcription, so this depends on the table's column order; NULL syllables
                    // or transcription become empty strings.
                    vWord = new VWordTable(aIdWord, 
                                (String)dr["display"],
                                dr.IsDBNull(3) ? string.Empty : (String)dr["syllables"],
                               dr.IsDBNull(4)? string.Empty: (String)dr["transcription"]
                               );
                    // A NULL processed column reads as false.
                    vWord.vpProcessed = !dr.IsDBNull(2) && dr.GetBoolean(2);
                }

            }

            if (count == 0 || count > 1)
                return null;

            return vWord;

        }
    
    }
}
