/*
 * Holds one paragraph as an actor id, a description and an ordered list of sentences. Dispose
 * walks that list and disposes each sentence, which in turn disposes its own words, so one call
 * tears down the whole tree.
 */
using System;
using System.Collections.Generic;


namespace Welnomex.SpeechScoring.TextAudio
{
  public class VTextAudioParagraph : IDisposable
  {
    public string vpActorId { set { m_actorId = value; } get { return m_actorId; } }
    public List<VTextAudioSentence> vpTextSentences { set { m_textSentences = value;} get { return m_textSentences;} }
    public string vpDescription { set{ m_description = value; } get{ return m_description; } }


    private string m_description = string.Empty;
    private string m_actorId = string.Empty;
    private List<VTextAudioSentence> m_textSentences = new List<VTextAudioSentence>();

    public void Dispose()
    {
      m_description = null;

      if ( m_textSentences != null )
      {
        // Walking from the last index down means each Remove only shifts slots already visited.
        for ( int a_i = m_textSentences.Count - 1; a_i > -1; a_i-- )
        {
          VTextAudioSentence a_hyperTextSentence = m_textSentences[a_i];
          m_textSentences.Remove( a_hyperTextSentence );

          // A null entry is still removed from the list but has nothing to dispose.
          if ( a_hyperTextSentence != null )
          {
            a_hyperTextSentence.Dispose();
          }
          a_hyperTextSentence = null;
        }

        // After Dispose the sentence property returns null, and a second Dispose call skips this
        // block.
        m_textSentences = null;
      }
    }
  }
}
