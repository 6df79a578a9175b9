/*
 * Holds one sentence as a pair of audio positions and an ordered list of words. The constructor
 * sets the two positions and the word list starts empty. Dispose empties the list, disposes every
 * word and then drops the list.
 */
using System;
using System.Collections.Generic;


namespace Welnomex.SpeechScoring.TextAudio
{
  public class VTextAudioSentence : IDisposable
  {
    private int m_startAudio;
    private int m_endAudio;

    public int vpStartAudio { set{ m_startAudio = value; } get{ return m_startAudio; } }
    public int vpEndAudio { set{ m_endAudio = value; } get{ return m_endAudio; } }
    public List<VTextAudioSentenceWord> vpTextSentenceWords { set{ m_textSentenceWords = value; } get { return m_textSentenceWords; } }
    
    private List<VTextAudioSentenceWord> m_textSentenceWords = new List<VTextAudioSentenceWord>();

    /// <summary>
    /// Nothing here checks that startAudio is not greater than endAudio, so callers must keep that
    /// order themselves.
    /// </summary>
    public VTextAudioSentence( int startAudio, int endAudio )
    {
      m_startAudio = startAudio;
      m_endAudio = endAudio;
    }

    public void Dispose()
    {
      if ( m_textSentenceWords != null )
      {
        // This reverse loop matches the paragraph's: removing entries from the end keeps the
        // remaining indices valid.
        for ( int a_i = m_textSentenceWords.Count - 1; a_i > -1; a_i-- )
        {
          VTextAudioSentenceWord a_hyperTextSentenceWord = m_textSentenceWords[a_i];
          m_textSentenceWords.Remove( a_hyperTextSentenceWord );

          if ( a_hyperTextSentenceWord != null )
          {
            a_hyperTextSentenceWord.Dispose();
          }
          a_hyperTextSentenceWord = null;
        }

        // After this the words property returns null, so a second Dispose does nothing.
        m_textSentenceWords = null;
      }
    }
  }
}
