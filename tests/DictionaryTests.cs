/*
 * Stores words with VWord.vmUpLoad into a fresh dictionary database and reads them back through
 * the static VDictionary lookups, which take no database path. The tests share an xUnit collection
 * with the other SQLite tests, so none of them run at the same time.
 */
using DictionarySQLite;
using HelperSQLite;
using Xunit;

namespace SpeechCourse.Tests
{
    [Collection("SQLite connections")]
    public class DictionaryTests
    {
        private static VWord Word(string id, string display, byte[] audio)
        {
            return new VWord(id, display, "cat", "a small animal", "en", 1,
                             audio, "wav", "female", new byte[] { 9, 8 }, "png", "en", "main", "kat");
        }

        [Fact]
        public void SavedWordIsFoundByItsKeysIgnoringCase()
        {
            string db = TestDb.Create("Dictionary.sql");
            Assert.Equal(4L, Word("Cat", "Cat", new byte[] { 1 }).vmUpLoad(db));
            // Saving the same word again replaces its rows.
            Word("Cat", "Cat!", new byte[] { 2 }).vmUpLoad(db);

            // Every key matches regardless of case: cat, CAT, FEMALE, Main and EN all find the
            // word stored as Cat.
            Assert.Equal(new byte[] { 2 }, VDictionary.vmGetVoice("cat", "FEMALE", "Main"));
            Assert.Equal(new byte[] { 9, 8 }, VDictionary.vmGetImage("CAT", "En", "main"));
            Assert.Equal("a small animal", VDictionary.vmGetDescription("cat", "EN"));
            VWordTable word = VDictionary.vmGetWord("cat");
            Assert.Equal("Cat!", word.vpDisplay);
            Assert.Equal("cat", word.vpSyllables);
            Assert.Equal("kat", word.vpTranscription);

            Assert.Null(VDictionary.vmGetVoice("dog", "female", "main"));
            // The same key with 2 as the last argument finds no description.
            Assert.Null(VDictionary.vmGetDescription("cat", "en", 2));
        }

        [Fact]
        public void TwoMatchingRowsGiveNull()
        {
            string db = TestDb.Create("Dictionary.sql");
            Word("Cat", "Cat", null).vmUpLoad(db);
            Word("cat", "cat", null).vmUpLoad(db);

            // The ids Cat and cat are stored as two words; a lookup that ignores case then matches
            // both and returns null instead of choosing one.
            Assert.Null(VDictionary.vmGetWord("CAT"));
            Assert.Null(VDictionary.vmGetDescription("cat", "en"));
            Assert.Null(VDictionary.vmGetVoice("cat", "female", "main"));
        }
    }
}
