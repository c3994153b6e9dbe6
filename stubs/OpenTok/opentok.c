/* Stand-in for the native library of the OpenTok video-call SDK (libopentok), the calls that the SDK's wrapper
   files in part 051 make. The video-call service is not rebuilt: logging keeps its callback and says nothing,
   media transformers are accepted and transform nothing (no media flows), and video frames are plain memory:
   4:2:0 planar YUV (format 0, three planes) or 32-bit ARGB (format 1, one plane, bytes B G R A), with the
   conversions between the two and the frame metadata. Formats are the stand-in's PixelFormat values. */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

#define FORMAT_YUV420P 0
#define FORMAT_ARGB32 1
#define RESULT_FAILURE 1
#define RESULT_FORMAT_NOT_SUPPORTED 2
#define MAX_METADATA 32

typedef void (*log_callback)(const char *message);

static log_callback logger;
static int log_level;

void otc_log_set_logger_callback(log_callback callback) { logger = callback; }

void otc_log_enable(int32_t level) { log_level = level; }

struct transformer {
    int type;
    void *callback;
    void *user_data;
};

static void *transformer_create(int type, const char *name, void *callback, void *user_data, int *error)
{
    struct transformer *t;
    if (name == NULL || (type == 1 && callback == NULL)) {
        if (error) *error = RESULT_FAILURE;
        return NULL;
    }
    t = calloc(1, sizeof *t);
    t->type = type;
    t->callback = callback;
    t->user_data = user_data;
    if (error) *error = 0;
    return t;
}

void *otc_audio_transformer_create_with_error(int type, const char *name, const char *properties, void *callback,
                                              void *user_data, int *error)
{
    return transformer_create(type, name, callback, user_data, error);
}

void *otc_audio_transformer_create(int type, const char *name, const char *properties, void *callback, void *user_data)
{
    return transformer_create(type, name, callback, user_data, NULL);
}

int otc_audio_transformer_delete(void *transformer)
{
    free(transformer);
    return 0;
}

void *otc_video_transformer_create_with_error(int type, const char *name, const char *properties, void *callback,
                                              void *user_data, int *error)
{
    return transformer_create(type, name, callback, user_data, error);
}

void *otc_video_transformer_create(int type, const char *name, const char *properties, void *callback, void *user_data)
{
    return transformer_create(type, name, callback, user_data, NULL);
}

int otc_video_transformer_delete(void *transformer)
{
    free(transformer);
    return 0;
}

struct frame {
    int format, width, height, planes;
    uint8_t *data[3];
    int stride[3], plane_width[3], plane_height[3];
    uint8_t metadata[MAX_METADATA];
    size_t metadata_size;
};

/* An empty frame of the format, its planes allocated with packed rows. */
static struct frame *frame_alloc(int format, int width, int height)
{
    struct frame *f;
    int i;
    if (width <= 0 || height <= 0 || (format != FORMAT_YUV420P && format != FORMAT_ARGB32))
        return NULL;
    f = calloc(1, sizeof *f);
    f->format = format;
    f->width = width;
    f->height = height;
    if (format == FORMAT_ARGB32) {
        f->planes = 1;
        f->plane_width[0] = width;
        f->plane_height[0] = height;
        f->stride[0] = width * 4;
    } else {
        f->planes = 3;
        for (i = 0; i < 3; i++) {
            f->plane_width[i] = i == 0 ? width : (width + 1) / 2;
            f->plane_height[i] = i == 0 ? height : (height + 1) / 2;
            f->stride[i] = f->plane_width[i];
        }
    }
    for (i = 0; i < f->planes; i++)
        f->data[i] = malloc((size_t)f->stride[i] * f->plane_height[i]);
    return f;
}

int otc_video_frame_delete(struct frame *f);

static void copy_plane(uint8_t *dst, int dst_stride, const uint8_t *src, int src_stride, int row_bytes, int rows)
{
    int y;
    for (y = 0; y < rows; y++)
        memcpy(dst + (size_t)y * dst_stride, src + (size_t)y * src_stride, row_bytes);
}

static int row_bytes(const struct frame *f, int plane)
{
    return f->format == FORMAT_ARGB32 ? f->width * 4 : f->plane_width[plane];
}

static void argb_to_i420(const uint8_t *src, int src_stride, uint8_t *const dst[3], const int dst_stride[3], int width,
                         int height)
{
    int x, y;
    for (y = 0; y < height; y++) {
        for (x = 0; x < width; x++) {
            const uint8_t *p = src + (size_t)y * src_stride + x * 4;
            int b = p[0], g = p[1], r = p[2];
            dst[0][(size_t)y * dst_stride[0] + x] = (uint8_t)(((66 * r + 129 * g + 25 * b + 128) >> 8) + 16);
            if (y % 2 == 0 && x % 2 == 0) {
                dst[1][(size_t)(y / 2) * dst_stride[1] + x / 2] = (uint8_t)(((-38 * r - 74 * g + 112 * b + 128) >> 8) + 128);
                dst[2][(size_t)(y / 2) * dst_stride[2] + x / 2] = (uint8_t)(((112 * r - 94 * g - 18 * b + 128) >> 8) + 128);
            }
        }
    }
}

static uint8_t clamp(int v) { return (uint8_t)(v < 0 ? 0 : v > 255 ? 255 : v); }

static void i420_to_argb(const struct frame *f, uint8_t *dst, int dst_stride)
{
    int x, y;
    for (y = 0; y < f->height; y++) {
        for (x = 0; x < f->width; x++) {
            int c = f->data[0][(size_t)y * f->stride[0] + x] - 16;
            int d = f->data[1][(size_t)(y / 2) * f->stride[1] + x / 2] - 128;
            int e = f->data[2][(size_t)(y / 2) * f->stride[2] + x / 2] - 128;
            uint8_t *p = dst + (size_t)y * dst_stride + x * 4;
            p[0] = clamp((298 * c + 516 * d + 128) >> 8);
            p[1] = clamp((298 * c - 100 * d - 208 * e + 128) >> 8);
            p[2] = clamp((298 * c + 409 * e + 128) >> 8);
            p[3] = 255;
        }
    }
}

void *otc_video_frame_new_from_planes(int format, int width, int height, uint8_t *const planes[], const int32_t strides[])
{
    struct frame *f = frame_alloc(format, width, height);
    int i;
    if (f != NULL && (planes == NULL || strides == NULL)) {
        otc_video_frame_delete(f);
        return NULL;
    }
    for (i = 0; f != NULL && i < f->planes; i++)
        copy_plane(f->data[i], f->stride[i], planes[i], strides[i], row_bytes(f, i), f->plane_height[i]);
    return f;
}

void *otc_video_frame_new(int format, int width, int height, const uint8_t *buffer)
{
    struct frame *f = frame_alloc(format, width, height);
    size_t offset = 0;
    int i;
    if (f != NULL && buffer == NULL) {
        otc_video_frame_delete(f);
        return NULL;
    }
    for (i = 0; f != NULL && i < f->planes; i++) {
        copy_plane(f->data[i], f->stride[i], buffer + offset, row_bytes(f, i), row_bytes(f, i), f->plane_height[i]);
        offset += (size_t)row_bytes(f, i) * f->plane_height[i];
    }
    return f;
}

void *otc_video_frame_new_I420_from_planes_with_format(int format, int width, int height, uint8_t *const planes[],
                                                       const int32_t strides[])
{
    struct frame *f;
    if (format == FORMAT_YUV420P)
        return otc_video_frame_new_from_planes(format, width, height, planes, strides);
    if (format != FORMAT_ARGB32 || planes == NULL || strides == NULL)
        return NULL;
    f = frame_alloc(FORMAT_YUV420P, width, height);
    if (f != NULL)
        argb_to_i420(planes[0], strides[0], f->data, f->stride, width, height);
    return f;
}

void *otc_video_frame_copy(const struct frame *source)
{
    struct frame *f;
    int i;
    if (source == NULL)
        return NULL;
    f = frame_alloc(source->format, source->width, source->height);
    for (i = 0; i < f->planes; i++)
        copy_plane(f->data[i], f->stride[i], source->data[i], source->stride[i], row_bytes(f, i), f->plane_height[i]);
    memcpy(f->metadata, source->metadata, source->metadata_size);
    f->metadata_size = source->metadata_size;
    return f;
}

int otc_video_frame_delete(struct frame *f)
{
    int i;
    if (f == NULL)
        return RESULT_FAILURE;
    for (i = 0; i < f->planes; i++)
        free(f->data[i]);
    free(f);
    return 0;
}

int otc_video_frame_get_format(const struct frame *f) { return f ? f->format : -1; }
int otc_video_frame_get_width(const struct frame *f) { return f ? f->width : 0; }
int otc_video_frame_get_height(const struct frame *f) { return f ? f->height : 0; }
int32_t otc_video_frame_get_number_of_planes(const struct frame *f) { return f ? f->planes : 0; }

static int plane_ok(const struct frame *f, int index) { return f != NULL && index >= 0 && index < f->planes; }

const uint8_t *otc_video_frame_get_plane_binary_data(const struct frame *f, int32_t index)
{
    return plane_ok(f, index) ? f->data[index] : NULL;
}

int32_t otc_video_frame_get_plane_stride(const struct frame *f, int32_t index) { return plane_ok(f, index) ? f->stride[index] : 0; }
int32_t otc_video_frame_get_plane_width(const struct frame *f, int32_t index) { return plane_ok(f, index) ? f->plane_width[index] : 0; }
int32_t otc_video_frame_get_plane_height(const struct frame *f, int32_t index) { return plane_ok(f, index) ? f->plane_height[index] : 0; }

int32_t otc_video_frame_get_plane_size(const struct frame *f, int32_t index)
{
    return plane_ok(f, index) ? f->stride[index] * f->plane_height[index] : 0;
}

/* Writes the frame into the caller's planes in the destination format. */
int otc_video_frame_convert_inplace(int format, uint8_t *const planes[], const int32_t strides[], const struct frame *f)
{
    int i;
    if (f == NULL || planes == NULL || strides == NULL)
        return RESULT_FAILURE;
    if (format == f->format) {
        for (i = 0; i < f->planes; i++)
            copy_plane(planes[i], strides[i], f->data[i], f->stride[i], row_bytes(f, i), f->plane_height[i]);
        return 0;
    }
    if (format == FORMAT_ARGB32) {
        i420_to_argb(f, planes[0], strides[0]);
        return 0;
    }
    if (format == FORMAT_YUV420P) {
        argb_to_i420(f->data[0], f->stride[0], planes, strides, f->width, f->height);
        return 0;
    }
    return RESULT_FORMAT_NOT_SUPPORTED;
}

const uint8_t *otc_video_frame_get_metadata(const struct frame *f, size_t *size)
{
    if (f == NULL || f->metadata_size == 0)
        return NULL;
    *size = f->metadata_size;
    return f->metadata;
}

int otc_video_frame_set_metadata(struct frame *f, const uint8_t *metadata, size_t size)
{
    if (f == NULL || size % 4 != 0 || size > MAX_METADATA)
        return RESULT_FAILURE;
    memcpy(f->metadata, metadata, size);
    f->metadata_size = size;
    return 0;
}
