/*
 * Stand-in for the native thorlabs_teldevia_fenrir_sdk library, which is not served here.
 * Only the four functions the Fenrir TIFF writer calls, written over libtiff: open and close a
 * TIFF for writing, keep tags for the next page, and add a page from a 16-bit pixel buffer.
 * add_image returns FILE_SIZE_LIMIT_REACHED, writing nothing, when the page would take a file
 * that already holds a page past its size limit: 4 GiB, or the byte count in the environment
 * variable TL_FENRIR_FILE_SIZE_LIMIT_BYTES.
 */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <tiffio.h>

enum { NO_ERROR = 0, NULL_HANDLE = 2, UNKNOWN_IMAGE_TYPE = 3, FILE_SIZE_LIMIT_REACHED = 4,
       MEM_ALLOC_ERROR = 6, COULD_NOT_OPEN_FILE = 7, INVALID_ARGUMENT = 9 };

typedef struct pending_tag {
    int id, type, num_elements;
    void *value;
    struct pending_tag *next;
} pending_tag;

typedef struct {
    TIFF *tif;
    uint64_t bytes_written, size_limit;
    int pages;
    pending_tag *tags;
} fenrir_file;

static void free_tags(fenrir_file *file)
{
    while (file->tags) {
        pending_tag *next = file->tags->next;
        free(file->tags->value);
        free(file->tags);
        file->tags = next;
    }
}

int tl_fenrir_tiff_open(const char *path, const char *mode, void **handle)
{
    if (!path || !mode || !handle) return INVALID_ARGUMENT;
    fenrir_file *file = calloc(1, sizeof *file);
    if (!file) return MEM_ALLOC_ERROR;
    file->tif = TIFFOpen(path, mode);
    if (!file->tif) { free(file); return COULD_NOT_OPEN_FILE; }
    const char *limit = getenv("TL_FENRIR_FILE_SIZE_LIMIT_BYTES");
    file->size_limit = limit ? strtoull(limit, NULL, 10) : (uint64_t)4 << 30;
    file->bytes_written = 8; /* the TIFF header */
    *handle = file;
    return NO_ERROR;
}

int tl_fenrir_tiff_close(void *handle)
{
    fenrir_file *file = handle;
    if (!file) return NULL_HANDLE;
    TIFFClose(file->tif);
    free_tags(file);
    free(file);
    return NO_ERROR;
}

int tl_fenrir_tiff_set_tag(void *handle, int tag_id, int tag_type, int size_in_bytes, int num_elements, void *tag_value)
{
    fenrir_file *file = handle;
    if (!file) return NULL_HANDLE;
    if (!tag_value || size_in_bytes <= 0 || num_elements <= 0) return INVALID_ARGUMENT;
    pending_tag *tag = calloc(1, sizeof *tag);
    /* one more zero byte, so an ASCII value is always terminated */
    void *value = calloc((size_t)size_in_bytes * num_elements + 1, 1);
    if (!tag || !value) { free(tag); free(value); return MEM_ALLOC_ERROR; }
    memcpy(value, tag_value, (size_t)size_in_bytes * num_elements);
    *tag = (pending_tag){ tag_id, tag_type, num_elements, value, file->tags };
    file->tags = tag;
    return NO_ERROR;
}

/* Registers a tag libtiff does not know, then sets it on the current page. */
static void apply_tag(TIFF *tif, const pending_tag *tag)
{
    int ascii = tag->type == TIFF_ASCII;
    if (!TIFFFindField(tif, (uint32_t)tag->id, TIFF_ANY)) {
        TIFFFieldInfo info = { (ttag_t)tag->id, TIFF_VARIABLE, TIFF_VARIABLE, (TIFFDataType)tag->type,
                               FIELD_CUSTOM, 1, (unsigned char)!ascii, "FenrirCustomTag" };
        TIFFMergeFieldInfo(tif, &info, 1);
    }
    if (ascii) TIFFSetField(tif, (uint32_t)tag->id, (char *)tag->value);
    else TIFFSetField(tif, (uint32_t)tag->id, tag->num_elements, tag->value);
}

int tl_fenrir_tiff_add_image(void *handle, int image_type, int width, int height, const unsigned short *pixel_buffer, int pixel_buffer_element_size)
{
    fenrir_file *file = handle;
    if (!file) return NULL_HANDLE;
    if (!pixel_buffer || width <= 0 || height <= 0 || pixel_buffer_element_size != 2) return INVALID_ARGUMENT;

    int bits, samples, bgr = 0;
    switch ((unsigned)image_type) {
    case 0x10000001: bits = 8; samples = 1; break;                 /* GREYSCALE8 */
    case 0x10000002: case 0x10000004: case 0x10000008:              /* GREYSCALE12, 14, 16 */
        bits = 16; samples = 1; break;
    case 0x30000001: bits = 8; samples = 3; break;                 /* RGB8 */
    case 0x30000002: bits = 16; samples = 3; break;                /* RGB16 */
    case 0x40000001: bits = 8; samples = 3; bgr = 1; break;        /* BGR8 */
    case 0x40000002: case 0x40000003: case 0x40000004:              /* BGR12, 14, 16 */
        bits = 16; samples = 3; bgr = 1; break;
    default: return UNKNOWN_IMAGE_TYPE;
    }

    size_t row_values = (size_t)width * samples;
    uint64_t page_bytes = (uint64_t)row_values * height * (bits / 8);
    if (file->pages > 0 && file->bytes_written + page_bytes > file->size_limit) return FILE_SIZE_LIMIT_REACHED;

    TIFF *tif = file->tif;
    TIFFSetField(tif, TIFFTAG_IMAGEWIDTH, (uint32_t)width);
    TIFFSetField(tif, TIFFTAG_IMAGELENGTH, (uint32_t)height);
    TIFFSetField(tif, TIFFTAG_BITSPERSAMPLE, bits);
    TIFFSetField(tif, TIFFTAG_SAMPLESPERPIXEL, samples);
    TIFFSetField(tif, TIFFTAG_PHOTOMETRIC, samples == 1 ? PHOTOMETRIC_MINISBLACK : PHOTOMETRIC_RGB);
    TIFFSetField(tif, TIFFTAG_PLANARCONFIG, PLANARCONFIG_CONTIG);
    TIFFSetField(tif, TIFFTAG_COMPRESSION, COMPRESSION_NONE);
    TIFFSetField(tif, TIFFTAG_ROWSPERSTRIP, (uint32_t)height);
    TIFFSetField(tif, TIFFTAG_SUBFILETYPE, FILETYPE_PAGE);
    for (const pending_tag *tag = file->tags; tag; tag = tag->next) apply_tag(tif, tag);
    free_tags(file);

    unsigned char *row = malloc(row_values * (bits / 8));
    if (!row) return MEM_ALLOC_ERROR;
    int result = NO_ERROR;
    for (int y = 0; y < height && result == NO_ERROR; y++) {
        const unsigned short *source = pixel_buffer + (size_t)y * row_values;
        for (size_t i = 0; i < row_values; i++) {
            /* BGR data is written as RGB: the first and third sample of each pixel swap */
            size_t from = bgr ? i - i % 3 + (2 - i % 3) : i;
            if (bits == 8) row[i] = (unsigned char)source[from];
            else ((uint16_t *)row)[i] = source[from];
        }
        if (TIFFWriteScanline(tif, row, (uint32_t)y, 0) < 0) result = INVALID_ARGUMENT;
    }
    free(row);
    if (result == NO_ERROR && !TIFFWriteDirectory(tif)) result = INVALID_ARGUMENT;
    if (result == NO_ERROR) { file->bytes_written += page_bytes; file->pages++; }
    return result;
}
