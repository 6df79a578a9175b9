/*
 * Holds one word of a sentence: its audio positions, an id, its text and variants, a dictionary
 * key, an image, style strings and spacing and bold or italic flags. The constructor fills most of
 * these fields. Every value can be read or replaced later through a matching property. Dispose
 * clears only the string fields.
 */
using System;


namespace Welnomex.SpeechScoring.TextAudio
{
  public class VTextAudioSentenceWord : IDisposable
  {
    private int m_startAudio;
    private int m_endAudio;
    private int m_id;
    private string m_text;
    private string m_variants;
    private string m_keyDictionary;
    private bool m_space;
    private string m_image;
    private bool m_bold;
    private bool m_italic;
    /// <summary>
    /// Unlike the other fields, these two are not set by the constructor. They stay null until
    /// assigned through vpRggname or vpRgtext.
    /// </summary>
    private string m_rg_gname;
    private string m_rg_text;
    private string m_style;

    public string vpStyle { set{ m_style = value; } get{ return m_style; } }
    public string vpKeyDictionary { set { m_keyDictionary = value; } get { return m_keyDictionary; } }
    public bool vpItalic { set { m_italic = value; } get { return m_italic; } }
    public bool vpBold { set { m_bold = value; } get { return m_bold; } }
    public int vpId { set { m_id = value; } get { return m_id; } }
    public string vpVariants { set { m_variants = value; } get { return m_variants; } }
    public bool vpSpace { set { m_space = value; } get { return m_space; } }
    public string vpText { set { m_text = value; } get { return m_text; } }
    public int vpStartAudio { set { m_startAudio = value; } get { return m_startAudio; } }
    public int vpEndAudio { set { m_endAudio = value; } get { return m_endAudio; } }
    public string vpImage { set { m_image = value; } get { return m_image; } }
    public string vpRggname { set { m_rg_gname = value; } get { return m_rg_gname; } }
    public string vpRgtext { set { m_rg_text = value; } get { return m_rg_text; } }

    /// <summary>
    /// The arguments go straight into fields with no checks, so null strings and reversed audio
    /// positions are kept as given.
    /// </summary>
    public VTextAudioSentenceWord( int startAudio, int endAudio, 
                              int id, string text, string variants, 
                              string keyDictionary, 
                              bool space, string image,
                              bool bold, bool italic, string style )
    {
      m_startAudio = startAudio;
      m_endAudio = endAudio;
      m_id = id;
      m_text = text;
      m_variants = variants;
      m_keyDictionary = keyDictionary;
      m_space = space;
      m_image = image;
      m_bold = bold;
      m_italic = italic;
      m_style = style;
    }

    /// <summary>
    /// Only reference fields are nulled. The audio positions, the id and the space, bold and italic
    /// flags keep their values, so they can still be read after Dispose.
    /// </summary>
    public void Dispose()
    {
      m_text = null;
      m_variants = null;
      m_keyDictionary = null;
      m_image = null;
      m_rg_gname = null;
      m_rg_text = null;
      m_style = null;
    }
  }
}
