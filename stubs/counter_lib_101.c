/*
 * Stand-in for the maker's native counting library counter_lib_101.dll, which can't be had.
 * Own code, worked out from its callers (src/ctr_lib_wrapper/COUNTER.cs, src/Plugins/Main.cs):
 * the first frame of a session is the background, pixels that differ clearly from it are
 * foreground, and the centroid of enough foreground is the person; a centroid passing the fence
 * segment counts one, way 1 toward the side where (x2-x1)*(y-y1) - (y2-y1)*(x-x1) < 0.
 * The licence check always refuses. Built by src/PeopleCounter.csproj into libcounter_lib_101.so.
 */
#include <stdlib.h>
#include <string.h>

typedef struct { int x1, x2, y1, y2, mode, maxPeople, reset, peopleMaxHeight, gain, config; } CTR_PARAMETERS;
typedef struct { int fence_pix[2000]; unsigned int nb_pix; } CTR_FENCE;

#define MAX_SESSIONS 16
#define DIFF_MIN 90          /* summed |dB|+|dG|+|dR| that makes a pixel foreground */
#define GRID_W 352
#define GRID_H 288
#define GRID_STEP 8

typedef struct {
    int used, width, height;
    unsigned char *background, *foreground;   /* background: BGR, top row first; foreground: mask */
    int count[2], seen, age;
    double cx, cy, side;
    int x1, y1, x2, y2;
} SESSION;

static SESSION sessions[MAX_SESSIONS];

static SESSION *get(int id)
{
    return id >= 1 && id <= MAX_SESSIONS && sessions[id - 1].used ? &sessions[id - 1] : NULL;
}

static double side_of(const SESSION *s, double x, double y)
{
    return (double)(s->x2 - s->x1) * (y - s->y1) - (double)(s->y2 - s->y1) * (x - s->x1);
}

int CTR_Init(void)
{
    for (int i = 0; i < MAX_SESSIONS; i++)
        if (!sessions[i].used) {
            memset(&sessions[i], 0, sizeof(SESSION));
            sessions[i].used = 1;
            return i + 1;
        }
    return 0;   /* 0: no session could be opened */
}

int CTR_Close(int id)
{
    SESSION *s = get(id);
    if (!s) return 0;
    free(s->background);
    free(s->foreground);
    memset(s, 0, sizeof(SESSION));
    return 1;
}

int CTR_SetLicence(int id, int type, const char *mac, const char *key, int *isSet)
{
    *isSet = 0;
    return 0;
}

int CTR_setFrame(int id, CTR_PARAMETERS *p, const unsigned char *pixels, int width, int height)
{
    SESSION *s = get(id);
    if (!s || !p || !pixels || width <= 0 || height <= 0) return 0;
    int stride = (width * 3 + 3) & ~3;
    if (p->reset) s->count[0] = s->count[1] = 0;
    s->x1 = p->x1; s->y1 = p->y1; s->x2 = p->x2; s->y2 = p->y2;

    if (!s->background || s->width != width || s->height != height) {
        free(s->background);
        free(s->foreground);
        s->background = malloc((size_t)width * height * 3);
        s->foreground = calloc((size_t)width * height, 1);
        if (!s->background || !s->foreground) return 0;
        s->width = width; s->height = height;
        s->seen = 0; s->age = 0;
        for (int y = 0; y < height; y++)
            memcpy(s->background + (size_t)y * width * 3, pixels + (size_t)(height - 1 - y) * stride, (size_t)width * 3);
        return 1;
    }

    long n = 0;
    double sx = 0, sy = 0;
    for (int y = 0; y < height; y++) {
        const unsigned char *row = pixels + (size_t)(height - 1 - y) * stride;
        const unsigned char *bg = s->background + (size_t)y * width * 3;
        for (int x = 0; x < width; x++) {
            int d = abs(row[3 * x] - bg[3 * x]) + abs(row[3 * x + 1] - bg[3 * x + 1]) + abs(row[3 * x + 2] - bg[3 * x + 2]);
            int fg = d > DIFF_MIN;
            s->foreground[(size_t)y * width + x] = (unsigned char)fg;
            if (fg) { n++; sx += x; sy += y; }
        }
    }

    if (n < 20 || n * 500 < (long)width * height) {
        s->seen = 0; s->age = 0;
        return 1;
    }
    double cx = sx / n, cy = sy / n, side = side_of(s, cx, cy);
    if (s->seen && side != 0 && s->side * side < 0) {
        /* the move from the last centroid crosses the fence line; it passes between the ends
           when those lie on either side of the move */
        double mx = cx - s->cx, my = cy - s->cy;
        double d1 = mx * (s->y1 - s->cy) - my * (s->x1 - s->cx);
        double d2 = mx * (s->y2 - s->cy) - my * (s->x2 - s->cx);
        if (d1 * d2 <= 0) s->count[side < 0 ? 0 : 1]++;
    }
    if (side != 0 || !s->seen) s->side = side;
    s->cx = cx; s->cy = cy; s->seen = 1; s->age++;
    return 1;
}

int CTR_getProcessResults(int id, int barrier, int way)
{
    SESSION *s = get(id);
    if (!s || barrier != 0 || way < 1 || way > 2) return 0;
    return s->count[way - 1];
}

int CTR_getFencePixVect(int id, CTR_FENCE *fence)
{
    SESSION *s = get(id);
    memset(fence, 0, sizeof(CTR_FENCE));
    if (!s || !s->foreground || !s->seen) return 0;
    unsigned int k = 0;
    for (int gy = 0; gy < GRID_H && k < 400; gy += GRID_STEP)
        for (int gx = 0; gx < GRID_W && k < 400; gx += GRID_STEP) {
            int x = gx * s->width / GRID_W, y = gy * s->height / GRID_H;
            if (!s->foreground[(size_t)y * s->width + x]) continue;
            int *r = &fence->fence_pix[5 * k++];
            r[0] = gx; r[1] = gy;
            r[2] = side_of(s, x, y) < 0 ? 1 : 2;
            r[3] = 1;
            r[4] = s->age;
        }
    fence->nb_pix = k;
    return (int)k;
}
