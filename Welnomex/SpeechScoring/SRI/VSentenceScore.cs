/*
 * Holds the result of scoring a spoken sentence as a three-level tree: a sentence score owns a
 * list of word scores, and each word score owns a list of phoneme scores. Every score property
 * wraps a private field and carries a JsonName attribute, so JsonFx reads and writes short keys
 * such as "compl" or "fs" instead of the property names. XmlSerializer does not use those
 * attributes; it writes the property names under the XmlRoot namespace. Three small classes beside
 * the tree carry a content item, a word list with a completion flag, and display colors.
 */
using Pathfinding.Serialization.JsonFx;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
namespace Welnomex.SpeechScoring.SRI
{
	/// <summary>
	/// Root of the tree. Its fields stay at their defaults of zero or null until a deserializer or
	/// caller sets them, so a zero here reads the same whether the key was sent as zero or was
	/// absent.
	/// </summary>
	[Serializable]
	[XmlRoot("Sentence", Namespace = "http://welnomex.com/speechscoring")]
	public class VSentenceScore
	{
		private VAudioQuality m_audioQuality;

		/// <summary>
		/// Nothing here creates this list, so it is null until assigned; code that walks the words
		/// must handle null as well as an empty list.
		/// </summary>
		private List<VWordScore> m_words;

		private string m_error;

		private double m_pps;

		private double m_wpm;

		private double m_cwpm;

		private int m_confidence;

		private int m_score;

		private double m_completeness;

		private double m_rhytm;

		private double m_fluency;

		private double m_accuracy;

		private int m_nativ;

		private double m_mispronounced;

		private double m_misread;

		[JsonName("audio")]
		public VAudioQuality audioQuality
		{
			get
			{
				return this.m_audioQuality;
			}
			set
			{
				this.m_audioQuality = value;
			}
		}

		[JsonName("words")]
		public List<VWordScore> words
		{
			get
			{
				return this.m_words;
			}
			set
			{
				this.m_words = value;
			}
		}

		[JsonName("error")]
		public string error
		{
			get
			{
				return this.m_error;
			}
			set
			{
				this.m_error = value;
			}
		}

		[JsonName("pps")]
		public double PPS
		{
			get
			{
				return this.m_pps;
			}
			set
			{
				this.m_pps = value;
			}
		}

		[JsonName("wpm")]
		public double WPM
		{
			get
			{
				return this.m_wpm;
			}
			set
			{
				this.m_wpm = value;
			}
		}

		[JsonName("cwpm")]
		public double CWPM
		{
			get
			{
				return this.m_cwpm;
			}
			set
			{
				this.m_cwpm = value;
			}
		}

		[JsonName("conf")]
		public int confidence
		{
			get
			{
				return this.m_confidence;
			}
			set
			{
				this.m_confidence = value;
			}
		}

		[JsonName("score")]
		public int score
		{
			get
			{
				return this.m_score;
			}
			set
			{
				this.m_score = value;
			}
		}

		[JsonName("compl")]
		public double completeness
		{
			get
			{
				return this.m_completeness;
			}
			set
			{
				this.m_completeness = value;
			}
		}

		/// <summary>
		/// The JSON key must keep this exact spelling. Renaming the property leaves JSON
		/// unaffected, but changing the JsonName text would stop it matching incoming data.
		/// </summary>
		[JsonName("rhytm")]
		public double rhytm
		{
			get
			{
				return this.m_rhytm;
			}
			set
			{
				this.m_rhytm = value;
			}
		}

		[JsonName("fluency")]
		public double fluency
		{
			get
			{
				return this.m_fluency;
			}
			set
			{
				this.m_fluency = value;
			}
		}

		[JsonName("acc")]
		public double accuracy
		{
			get
			{
				return this.m_accuracy;
			}
			set
			{
				this.m_accuracy = value;
			}
		}

		[JsonName("nativ")]
		public int nativ
		{
			get
			{
				return this.m_nativ;
			}
			set
			{
				this.m_nativ = value;
			}
		}

		[JsonName("misp")]
		public double mispronounced
		{
			get
			{
				return this.m_mispronounced;
			}
			set
			{
				this.m_mispronounced = value;
			}
		}

		[JsonName("misr")]
		public double misread
		{
			get
			{
				return this.m_misread;
			}
			set
			{
				this.m_misread = value;
			}
		}
	}

	/// <summary>
	/// One entry of the sentence's word list, with its own timing fields and a nested phoneme list.
	/// The "score" and "conf" keys repeat the sentence's keys but apply only inside a word object.
	/// </summary>
	[Serializable]
	[XmlRoot("Word", Namespace = "http://welnomex.com/speechscoring")]
	public class VWordScore
	{
		private int m_id;

		private string m_text;

		private int m_wordStart;

		private int m_wordEnd;

		private int m_wordDurations;

		private int m_score;

		private int m_posterior;

		private int m_confidence;

		private int m_state;

		/// <summary>
		/// Like the sentence's word list, this starts null and is never created here.
		/// </summary>
		private List<VPhonemeScore> m_phonemes;

		[JsonName("id")]
		public int id
		{
			get
			{
				return this.m_id;
			}
			set
			{
				this.m_id = value;
			}
		}

		[JsonName("text")]
		public string text
		{
			get
			{
				return this.m_text;
			}
			set
			{
				this.m_text = value;
			}
		}

		[JsonName("word_start")]
		public int wordStart
		{
			get
			{
				return this.m_wordStart;
			}
			set
			{
				this.m_wordStart = value;
			}
		}

		[JsonName("word_end")]
		public int wordEnd
		{
			get
			{
				return this.m_wordEnd;
			}
			set
			{
				this.m_wordEnd = value;
			}
		}

		[JsonName("duration")]
		public int wordDurations
		{
			get
			{
				return this.m_wordDurations;
			}
			set
			{
				this.m_wordDurations = value;
			}
		}

		[JsonName("score")]
		public int score
		{
			get
			{
				return this.m_score;
			}
			set
			{
				this.m_score = value;
			}
		}

		[JsonName("post")]
		public int posterior
		{
			get
			{
				return this.m_posterior;
			}
			set
			{
				this.m_posterior = value;
			}
		}

		[JsonName("conf")]
		public int confidence
		{
			get
			{
				return this.m_confidence;
			}
			set
			{
				this.m_confidence = value;
			}
		}

		[JsonName("state")]
		public int state
		{
			get
			{
				return this.m_state;
			}
			set
			{
				this.m_state = value;
			}
		}

		[JsonName("phon")]
		public List<VPhonemeScore> phonemes
		{
			get
			{
				return this.m_phonemes;
			}
			set
			{
				this.m_phonemes = value;
			}
		}
	}

	/// <summary>
	/// Leaf of the tree. Its JSON keys are one or two letters long, so the JsonName attributes are
	/// the only link between the wire data and these property names.
	/// </summary>
	[Serializable]
	[XmlRoot("Phoneme", Namespace = "http://welnomex.com/speechscoring")]
	public class VPhonemeScore
	{
		private string m_grapheme;

		private string m_phoneme;

		private string m_text;

		private float m_score;

		/// <summary>
		/// Nullable, so a new instance holds null, which stays distinct from an explicit false.
		/// </summary>
		private bool? m_failed;

		private int m_phonemeStart;

		private int m_phonemeEnd;

		private int m_phonemeDuration;

		private int m_phonemeConfidence;

		[JsonName("gr")]
		public string grapheme
		{
			get
			{
				return this.m_grapheme;
			}
			set
			{
				this.m_grapheme = value;
			}
		}

		[JsonName("ph")]
		public string phoneme
		{
			get
			{
				return this.m_phoneme;
			}
			set
			{
				this.m_phoneme = value;
			}
		}

		[JsonName("t")]
		public string text
		{
			get
			{
				return this.m_text;
			}
			set
			{
				this.m_text = value;
			}
		}

		/// <summary>
		/// Unlike the int scores of words and sentences, this is a float, so copying it into one of
		/// those needs an explicit conversion.
		/// </summary>
		[JsonName("s")]
		public float score
		{
			get
			{
				return this.m_score;
			}
			set
			{
				this.m_score = value;
			}
		}

		[JsonName("f")]
		public bool? failed
		{
			get
			{
				return this.m_failed;
			}
			set
			{
				this.m_failed = value;
			}
		}

		[JsonName("fs")]
		public int phonemeStart
		{
			get
			{
				return this.m_phonemeStart;
			}
			set
			{
				this.m_phonemeStart = value;
			}
		}

		[JsonName("fe")]
		public int phonemeEnd
		{
			get
			{
				return this.m_phonemeEnd;
			}
			set
			{
				this.m_phonemeEnd = value;
			}
		}

		[JsonName("fd")]
		public int phonemeDuration
		{
			get
			{
				return this.m_phonemeDuration;
			}
			set
			{
				this.m_phonemeDuration = value;
			}
		}

		[JsonName("fc")]
		public int phonemeConfidence
		{
			get
			{
				return this.m_phonemeConfidence;
			}
			set
			{
				this.m_phonemeConfidence = value;
			}
		}
	}

	/// <summary>
	/// Public fields with no JsonName attributes, so no key renaming applies to them.
	/// </summary>
	public class VContentElement
	{
		public int id;

		public string variant;

		public string text;
	}

	/// <summary>
	/// Pairs a word-score list with a flag; the list starts null and the flag false until they are
	/// set.
	/// </summary>
	public class VSpeechScoringWords
	{
		public bool m_isCompleted;

		public List<VWordScore> m_words;
	}

	/// <summary>
	/// Each color is six hex digits with no leading '#'. Any consumer that needs a prefix must add
	/// it, and because the fields are public and not readonly, callers may replace the defaults.
	/// </summary>
	public class VSpeechColors
	{
		public string vms_word_missing_color = "000000";

		public string vms_word_correct_color = "008000";

		public string vms_word_mispronounced_color = "008000";

		public string vms_word_misread_color = "8b0000";

		public string vms_phoneme_good_color = "008000";

		public string vms_phoneme_bad_color = "ff0000";
	}
}
