-- Dictionary store read and written by VWord and VDictionary. Word's columns stay in this order:
-- VDictionary.vmGetWord reads syllables and transcription as columns 3 and 4.
CREATE TABLE IF NOT EXISTS "Word" (
    "id_word" TEXT NOT NULL PRIMARY KEY,
    "display" TEXT,
    "processed" INTEGER,
    "syllables" TEXT,
    "transcription" TEXT
);
CREATE TABLE IF NOT EXISTS "Word_Voice" (
    "id_word" TEXT NOT NULL,
    "audio_type" TEXT,
    "key" TEXT,
    "audio_format" TEXT,
    "audio" BLOB,
    PRIMARY KEY ("id_word", "audio_type", "key")
);
CREATE TABLE IF NOT EXISTS "Word_Picture" (
    "id_word" TEXT NOT NULL,
    "lang_key" TEXT,
    "key" TEXT,
    "image_format" TEXT,
    "image" BLOB,
    PRIMARY KEY ("id_word", "lang_key", "key")
);
CREATE TABLE IF NOT EXISTS "Word_Description" (
    "id_word" TEXT NOT NULL,
    "lang_key" TEXT,
    "sort_order" INTEGER,
    "description" TEXT,
    PRIMARY KEY ("id_word", "lang_key", "sort_order")
);
