/*
 * Stand-in for the native speech recognition engine "rcapi" that VSRIHelper.cs calls
 * through P/Invoke. No engine is rebuilt here: this plain library keeps the parameters it is
 * given, takes the words of the dynamic grammar and, for a 16-bit PCM WAV, tells speech frames
 * from the noise floor by energy and spreads those words over the speech. The result is served
 * through the same parameter and vector calls VSRIHelper reads. It exports only the entry
 * points that VSRIHelper's public methods reach. Status 0 is OK; other codes follow the order of
 * VNuanceStatus.
 */
#include <math.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

enum {
    ST_OK = 0,
    ST_ALLOCATE_FAILED = 2,
    ST_CANNOT_OPEN_FILE = 3,
    ST_NOT_INITIALIZED = 18,
    ST_OUTPUT_BUFFER_TOO_SMALL = 21,
    ST_ARGUMENT_OUT_OF_RANGE = 36,
    ST_UNKNOWN_PARAMETER = 39,
    ST_AUDIO_FORMAT_NOT_SUPPORTED = 103,
    ST_VALUE_NOT_INT = 124,
    ST_VALUE_NOT_FLOAT = 125,
    ST_INVALID_UTTERANCE_ID = 148
};

enum { EV_INIT_COMPLETE = 0, EV_FINAL_RESULT = 4, EV_COUNT = 25 };
enum { PT_INT, PT_FLOAT, PT_STRING };

typedef void (*rc_callback)(void *status, void *event, void *user_data);

typedef struct param {
    char *name;
    int type;
    int ival;
    float fval;
    char *sval;
    struct param *next;
} param;

/* One row of the scoring vectors: a letter, or a blank row between two words. */
typedef struct {
    char grapheme[2];
    char phoneme[3];
    float score;
} vector_row;

typedef struct {
    param *params;
    rc_callback callbacks[EV_COUNT];
    void *user_data[EV_COUNT];
    char *grammar;
    vector_row *rows;
    int row_count;
    int phone_count;
    int has_utterance;
} recognizer;

/* ------------------------------------------------------------------ parameters */

static param *find_param(recognizer *rc, const char *name, int create)
{
    param *p;
    for (p = rc->params; p; p = p->next)
        if (strcmp(p->name, name) == 0)
            return p;
    if (!create)
        return NULL;
    p = calloc(1, sizeof(param));
    p->name = strdup(name);
    p->next = rc->params;
    rc->params = p;
    return p;
}

static void set_int(recognizer *rc, const char *name, int value)
{
    param *p = find_param(rc, name, 1);
    p->type = PT_INT;
    p->ival = value;
}

static void set_float(recognizer *rc, const char *name, float value)
{
    param *p = find_param(rc, name, 1);
    p->type = PT_FLOAT;
    p->fval = value;
}

static void set_string(recognizer *rc, const char *name, const char *value)
{
    param *p = find_param(rc, name, 1);
    free(p->sval);
    p->type = PT_STRING;
    p->sval = strdup(value ? value : "");
}

/* Appends a formatted value to a space-separated list. */
static void append(char **list, size_t *size, const char *value)
{
    size_t used = *list ? strlen(*list) : 0;
    size_t need = used + strlen(value) + 2;
    if (need > *size) {
        *size = need * 2;
        *list = realloc(*list, *size);
        if (used == 0)
            (*list)[0] = '\0';
    }
    if (used > 0)
        strcat(*list, " ");
    strcat(*list, value);
}

/* ------------------------------------------------------------------ audio */

/* Reads a 16-bit PCM WAV, mixing channels down to one. */
static int read_wav(const char *path, short **samples, int *count, int *rate)
{
    FILE *f = fopen(path, "rb");
    unsigned char header[12], chunk[8], fmt[16];
    int channels = 0, bits = 0, format = 0, i;
    if (!f)
        return ST_CANNOT_OPEN_FILE;
    if (fread(header, 1, 12, f) != 12 || memcmp(header, "RIFF", 4) || memcmp(header + 8, "WAVE", 4)) {
        fclose(f);
        return ST_CANNOT_OPEN_FILE;
    }
    while (fread(chunk, 1, 8, f) == 8) {
        uint32_t size = chunk[4] | (chunk[5] << 8) | (chunk[6] << 16) | ((uint32_t)chunk[7] << 24);
        if (memcmp(chunk, "fmt ", 4) == 0 && size >= 16) {
            if (fread(fmt, 1, 16, f) != 16)
                break;
            format = fmt[0] | (fmt[1] << 8);
            channels = fmt[2] | (fmt[3] << 8);
            *rate = fmt[4] | (fmt[5] << 8) | (fmt[6] << 16) | (fmt[7] << 24);
            bits = fmt[14] | (fmt[15] << 8);
            fseek(f, size - 16 + (size & 1), SEEK_CUR);
        } else if (memcmp(chunk, "data", 4) == 0) {
            unsigned char *data;
            if (format != 1 || bits != 16 || channels < 1 || *rate < 100) {
                fclose(f);
                return ST_AUDIO_FORMAT_NOT_SUPPORTED;
            }
            data = malloc(size ? size : 1);
            size = (uint32_t)fread(data, 1, size, f);
            *count = (int)(size / (2 * channels));
            *samples = malloc(sizeof(short) * (*count ? *count : 1));
            for (i = 0; i < *count; i++) {
                int c, sum = 0;
                for (c = 0; c < channels; c++) {
                    unsigned char *s = data + 2 * (i * channels + c);
                    sum += (short)(s[0] | (s[1] << 8));
                }
                (*samples)[i] = (short)(sum / channels);
            }
            free(data);
            fclose(f);
            return ST_OK;
        } else {
            fseek(f, size + (size & 1), SEEK_CUR);
        }
    }
    fclose(f);
    return ST_CANNOT_OPEN_FILE;
}

static int compare_double(const void *a, const void *b)
{
    double x = *(const double *)a, y = *(const double *)b;
    return x < y ? -1 : x > y;
}

/* Share of speech frames in [from, to); 0 for an empty stretch. */
static double speech_share(const char *speech, int from, int to)
{
    int i, n = 0;
    if (to <= from)
        return 0;
    for (i = from; i < to; i++)
        n += speech[i];
    return (double)n / (to - from);
}

/* ------------------------------------------------------------------ recognition */

static int recognize(recognizer *rc, const char *path)
{
    short *samples = NULL;
    int count = 0, rate = 0, frame, frames, i, k, status;
    int first = -1, last = -1, span_from, span_to, letters = 0, done = 0, clipped = 0, words = 0;
    double *energy, *sorted, noise, threshold, speech_energy = 0, speech_power = 0, all_power = 0;
    double share_sum = 0;
    int confidence_sum = 0, speech_frames = 0;
    char *speech, *grammar, *token, *saveptr = NULL, value[64];
    char *list_words = NULL, *list_conf = NULL, *list_score = NULL, *list_post = NULL;
    char *list_start = NULL, *list_end = NULL, *list_dur = NULL, *list_phones = NULL;
    size_t s1 = 0, s2 = 0, s3 = 0, s4 = 0, s5 = 0, s6 = 0, s7 = 0, s8 = 0;
    int event = EV_FINAL_RESULT, ok = ST_OK;

    status = read_wav(path, &samples, &count, &rate);
    if (status != ST_OK)
        return status;

    /* 10 ms frames: energy in dB, noise floor at the 10th percentile, speech 10 dB above it. */
    frame = rate / 100;
    frames = count / frame;
    energy = calloc(frames + 1, sizeof(double));
    sorted = calloc(frames + 1, sizeof(double));
    speech = calloc(frames + 1, 1);
    for (i = 0; i < count; i++) {
        double x = samples[i];
        if (samples[i] >= 32767 || samples[i] <= -32768)
            clipped++;
        all_power += x * x;
        if (i / frame < frames)
            energy[i / frame] += x * x / frame;
    }
    for (i = 0; i < frames; i++) {
        sorted[i] = energy[i] = 10 * log10(energy[i] + 1);
    }
    qsort(sorted, frames, sizeof(double), compare_double);
    noise = frames > 0 ? sorted[frames / 10] : 0;
    threshold = noise + 10 > 40 ? noise + 10 : 40;
    for (i = 0; i < frames; i++) {
        speech[i] = energy[i] > threshold;
        if (speech[i]) {
            if (first < 0)
                first = i;
            last = i;
            speech_frames++;
            speech_energy += energy[i];
            speech_power += pow(10, energy[i] / 10) - 1;
        }
    }
    span_from = first >= 0 ? first : 0;
    span_to = first >= 0 ? last + 1 : frames;

    /* The grammar's words share the speech span in proportion to their letters. */
    grammar = strdup(rc->grammar ? rc->grammar : "");
    for (token = strtok_r(grammar, " ", &saveptr); token; token = strtok_r(NULL, " ", &saveptr)) {
        letters += (int)strlen(token);
        words++;
    }
    free(rc->rows);
    rc->rows = calloc(letters + words + 1, sizeof(vector_row));
    rc->row_count = 0;
    rc->phone_count = 0;
    strcpy(grammar, rc->grammar ? rc->grammar : "");
    saveptr = NULL;
    for (token = strtok_r(grammar, " ", &saveptr); token; token = strtok_r(NULL, " ", &saveptr)) {
        int n = (int)strlen(token);
        int from = span_from + (int)((long)(span_to - span_from) * done / letters);
        int to = span_from + (int)((long)(span_to - span_from) * (done + n) / letters);
        double share = speech_share(speech, from, to);
        int percent = (int)(100 * share + 0.5);
        done += n;
        share_sum += share;
        confidence_sum += percent;

        append(&list_words, &s1, token);
        sprintf(value, "%d", percent);
        append(&list_conf, &s2, value);
        append(&list_score, &s3, value);
        append(&list_post, &s4, value);
        sprintf(value, "%d", from);
        append(&list_start, &s5, value);
        sprintf(value, "%d", to);
        append(&list_end, &s6, value);
        sprintf(value, "%d", to - from);
        append(&list_dur, &s7, value);

        if (rc->row_count > 0)
            rc->row_count++; /* a blank row between two words */
        for (k = 0; k < n; k++) {
            vector_row *row = &rc->rows[rc->row_count++];
            unsigned char c = (unsigned char)token[k];
            int lf = from + (to - from) * k / n, lt = from + (to - from) * (k + 1) / n;
            row->grapheme[0] = (char)c;
            if ((c >= 'a' && c <= 'z') || c >= 0xC0) {
                row->phoneme[0] = (char)(c >= 'a' && c <= 'z' ? c - 32 : c);
                rc->phone_count++;
            } else {
                row->phoneme[0] = '-';
            }
            row->score = (float)(lt > lf ? speech_share(speech, lf, lt) : share);
            append(&list_phones, &s8, row->phoneme);
        }
    }
    free(grammar);

    set_string(rc, "result.SegmentationWords", list_words);
    set_string(rc, "result.RecResultString", list_words);
    set_string(rc, "result.SegmentationWordConfidences", list_conf);
    set_string(rc, "result.WordScores", list_score);
    set_string(rc, "result.SegmentationWordPosteriors", list_post);
    set_string(rc, "result.SegmentationWordStarts", list_start);
    set_string(rc, "result.SegmentationWordEnds", list_end);
    set_string(rc, "result.SegmentationWordDurations", list_dur);
    set_string(rc, "result.SegmentationPhones", list_phones);
    sprintf(value, "%d", words ? confidence_sum / words : 0);
    set_string(rc, "result.SentenceConfidence", value);
    sprintf(value, "%d", 1 + (int)(5 * (words ? share_sum / words : 0) + 0.5));
    set_string(rc, "result.SentenceScore", value);

    /* Audio checks: RMS of the speech (of everything without speech) on a 0..1 scale. */
    {
        double rms = speech_frames > 0 ? sqrt(speech_power / speech_frames) : (count > 0 ? sqrt(all_power / count) : 0);
        rms /= 32768;
        set_int(rc, "audiocheck.valid", frames > 0);
        set_float(rc, "audiocheck.RMS", (float)rms);
        set_int(rc, "audiocheck.level", rms < 0.02 ? 1 : (rms > 0.5 ? 2 : 0));
        set_float(rc, "audiocheck.SNR", (float)(speech_frames > 0 ? speech_energy / speech_frames - noise : 0));
        set_int(rc, "audiocheck.num_clipped", clipped);
        set_int(rc, "audiocheck.truncation", frames > 0 && (speech[0] || speech[frames - 1]));
    }
    rc->has_utterance = 1;

    free(list_words); free(list_conf); free(list_score); free(list_post);
    free(list_start); free(list_end); free(list_dur); free(list_phones);
    free(energy); free(sorted); free(speech); free(samples);

    if (rc->callbacks[EV_FINAL_RESULT])
        rc->callbacks[EV_FINAL_RESULT](&ok, &event, rc->user_data[EV_FINAL_RESULT]);
    return ST_OK;
}

/* ------------------------------------------------------------------ exports */

void *RCInitializeCommandLinePublicWrapper(const char *command_line, intptr_t *status)
{
    recognizer *rc = calloc(1, sizeof(recognizer));
    (void)command_line;
    if (!rc) {
        *status = ST_ALLOCATE_FAILED;
        return NULL;
    }
    set_int(rc, "audio.native.InputVolume", 100);
    *status = ST_OK;
    return rc;
}

intptr_t RCTerminatePublicWrapper(recognizer *rc)
{
    param *p, *next;
    if (!rc)
        return ST_NOT_INITIALIZED;
    for (p = rc->params; p; p = next) {
        next = p->next;
        free(p->name);
        free(p->sval);
        free(p);
    }
    free(rc->grammar);
    free(rc->rows);
    free(rc);
    return ST_OK;
}

intptr_t RCRegisterCallbackPublicWrapper(recognizer *rc, int event, rc_callback callback, void *user_data)
{
    int ok = ST_OK;
    if (!rc)
        return ST_NOT_INITIALIZED;
    if (event < 0 || event >= EV_COUNT)
        return ST_ARGUMENT_OUT_OF_RANGE;
    rc->callbacks[event] = callback;
    rc->user_data[event] = user_data;
    /* The engine is ready at once. */
    if (event == EV_INIT_COMPLETE && callback)
        callback(&ok, &event, user_data);
    return ST_OK;
}

/*
 * Keeps the grammar's words: its tokens without the ( ) ? [ ] marks, lower-cased (code page 1252).
 * A choice [...] is recognized as its first alternative, a word or a (...) group; the rest are
 * dropped.
 */
intptr_t RCSetupDynamicGrammarForSentencePublicWrapper(recognizer *rc, const char *label, const char *gsl)
{
    size_t i, n = 0;
    /* depth: open ( and [; choice[d]: the one opened at depth d is [; begun[d]: its first
     * alternative has begun; drop: depth of the choice whose later alternatives are skipped. */
    int depth = 0, drop = 0, choice[64], begun[64];
    (void)label;
    if (!rc)
        return ST_NOT_INITIALIZED;
    free(rc->grammar);
    rc->grammar = malloc(strlen(gsl) + 1);
    for (i = 0; gsl[i]; i++) {
        unsigned char c = (unsigned char)gsl[i];
        int in_choice = depth > 0 && choice[depth];
        if ((c == '(' || c == '[') && depth < 63) {
            if (in_choice)
                begun[depth] = 1;
            depth++;
            choice[depth] = c == '[';
            begun[depth] = 0;
        } else if ((c == ')' || c == ']') && depth > 0) {
            depth--;
            if (drop > depth)
                drop = 0;
            else if (!drop && depth > 0 && choice[depth] && begun[depth])
                drop = depth;
        } else if (c == ' ') {
            if (!drop && in_choice && begun[depth])
                drop = depth;
        } else if (in_choice) {
            begun[depth] = 1;
        }
        if (drop)
            continue;
        if (strchr("()?[]", c))
            c = ' ';
        else if ((c >= 'A' && c <= 'Z') || (c >= 0xC0 && c <= 0xDE && c != 0xD7))
            c += 32;
        if (c == ' ' && (n == 0 || rc->grammar[n - 1] == ' '))
            continue;
        rc->grammar[n++] = (char)c;
    }
    if (n > 0 && rc->grammar[n - 1] == ' ')
        n--;
    rc->grammar[n] = '\0';
    return ST_OK;
}

intptr_t RCRecognizeFilePublicWrapper(recognizer *rc, const char *grammar, const char *file_name, intptr_t do_endpoint)
{
    char *path;
    size_t n;
    intptr_t status;
    (void)grammar;
    (void)do_endpoint;
    if (!rc)
        return ST_NOT_INITIALIZED;
    /* The path arrives in quotes. */
    path = strdup(file_name[0] == '"' ? file_name + 1 : file_name);
    n = strlen(path);
    if (n > 0 && path[n - 1] == '"')
        path[n - 1] = '\0';
    status = recognize(rc, path);
    free(path);
    return status;
}

/* No audio device here: it only checks that an utterance exists. */
intptr_t RCPlayLastUtterancePublicWrapper(recognizer *rc)
{
    if (!rc)
        return ST_NOT_INITIALIZED;
    return rc->has_utterance ? ST_OK : ST_INVALID_UTTERANCE_ID;
}

intptr_t RCSetStringParameterPublicWrapper(recognizer *rc, const char *name, const char *value)
{
    if (!rc)
        return ST_NOT_INITIALIZED;
    set_string(rc, name, value);
    return ST_OK;
}

intptr_t RCSetIntParameterPublicWrapper(recognizer *rc, const char *name, int value)
{
    if (!rc)
        return ST_NOT_INITIALIZED;
    set_int(rc, name, value);
    return ST_OK;
}

intptr_t RCGetStringParameterPublicWrapper(recognizer *rc, const char *name, char *value, int max_length)
{
    param *p;
    char number[32];
    const char *text;
    if (!rc)
        return ST_NOT_INITIALIZED;
    if (!(p = find_param(rc, name, 0)))
        return ST_UNKNOWN_PARAMETER;
    if (p->type == PT_STRING)
        text = p->sval;
    else {
        if (p->type == PT_INT)
            sprintf(number, "%d", p->ival);
        else
            sprintf(number, "%g", p->fval);
        text = number;
    }
    if ((int)strlen(text) >= max_length)
        return ST_OUTPUT_BUFFER_TOO_SMALL;
    strcpy(value, text);
    return ST_OK;
}

intptr_t RCGetIntParameterPublicWrapper(recognizer *rc, const char *name, int *value)
{
    param *p;
    if (!rc)
        return ST_NOT_INITIALIZED;
    if (!(p = find_param(rc, name, 0)))
        return ST_UNKNOWN_PARAMETER;
    if (p->type == PT_STRING)
        return ST_VALUE_NOT_INT;
    *value = p->type == PT_INT ? p->ival : (int)p->fval;
    return ST_OK;
}

intptr_t RCGetFloatParameterPublicWrapper(recognizer *rc, const char *name, float *value)
{
    param *p;
    if (!rc)
        return ST_NOT_INITIALIZED;
    if (!(p = find_param(rc, name, 0)))
        return ST_UNKNOWN_PARAMETER;
    if (p->type == PT_STRING)
        return ST_VALUE_NOT_FLOAT;
    *value = p->type == PT_FLOAT ? p->fval : (float)p->ival;
    return ST_OK;
}

intptr_t RCGetNumPhonesInSentencePublicWrapper(recognizer *rc, int *count)
{
    if (!rc)
        return ST_NOT_INITIALIZED;
    *count = rc->phone_count;
    return ST_OK;
}

intptr_t RCGetNumGraphemesInSentencePublicWrapper(recognizer *rc, int *count)
{
    if (!rc)
        return ST_NOT_INITIALIZED;
    *count = rc->row_count;
    return ST_OK;
}

intptr_t RCScoringGetVectorsPublicWrapper(recognizer *rc, char *phoneme, char *grapheme, float *score, int index)
{
    if (!rc)
        return ST_NOT_INITIALIZED;
    if (index < 0 || index >= rc->row_count)
        return ST_ARGUMENT_OUT_OF_RANGE;
    strcpy(phoneme, rc->rows[index].phoneme);
    strcpy(grapheme, rc->rows[index].grapheme);
    *score = rc->rows[index].score;
    return ST_OK;
}
