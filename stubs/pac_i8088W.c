/*
 * Stand-in for pac_i8088W.dll, the native driver of the 8-channel PWM output / digital input
 * module, and for the module behind it. Neither exists on these machines: this small library
 * keeps each slot's state in static arrays and does the module's arithmetic, so that the
 * wrapper in src/ runs. It is written from the wrapper's P/Invoke declarations alone. On real
 * hardware the real driver takes its place.
 *
 * Built by stubs/pac_i8088W.targets: gcc -shared -fPIC -o pac_i8088W.dll pac_i8088W.c
 */
#include <stdio.h>
#include <stdint.h>
#include <time.h>

#define SLOTS 8
#define CHANNELS 8
#define CLOCK_HZ 1000000u          /* base clock of the PWM counters, ticks per second */
#define LIB_VERSION 0x0100          /* this stand-in's own version */
#define FIRMWARE_VERSION 0x0100     /* the stand-in module's version */
#define ERR_STATUS (-1)             /* slot or channel out of range, or a value refused */

typedef struct {
    uint32_t hi, lo;                /* high and low counts in clock ticks */
    unsigned char countMode;        /* 0 continuous, 1 burst */
    uint16_t burstCount;
    int running;
    int64_t endUs;                  /* when a burst ends; 0 runs until stopped */
    short sync;
    int trigger;
} channel_t;

typedef struct {
    int initialised;
    channel_t ch[CHANNELS];
    int di, lowPassFilter;
    short powerOnMode;
    uint32_t powerOnValue, safeValue;
    short wdtEnabled;
    uint16_t wdtTimeout;
    int wdtOverwrite, wdtFired;
    int64_t wdtRestartUs;
} slot_t;

static slot_t slots[SLOTS];

static int64_t now_us(void)
{
    struct timespec t;
    clock_gettime(CLOCK_MONOTONIC, &t);
    return (int64_t)t.tv_sec * 1000000 + t.tv_nsec / 1000;
}

static slot_t *get_slot(int slot)
{
    return slot >= 0 && slot < SLOTS ? &slots[slot] : NULL;
}

static channel_t *get_channel(int slot, int ch)
{
    slot_t *s = get_slot(slot);
    return s && ch >= 0 && ch < CHANNELS ? &s->ch[ch] : NULL;
}

static int is_active(const channel_t *c)
{
    return c->running && (c->endUs == 0 || now_us() < c->endUs);
}

static void start_channel(channel_t *c, int64_t now)
{
    c->running = 1;
    c->endUs = c->countMode == 1 ? now + (int64_t)c->burstCount * ((int64_t)c->hi + c->lo) : 0;
}

/* Latches the watchdog once it is enabled and its timeout has passed since the last restart. */
static void wdt_check(slot_t *s)
{
    if (s->wdtEnabled && now_us() - s->wdtRestartUs > (int64_t)s->wdtTimeout * 1000)
        s->wdtFired = 1;
}

static void wdt_restart(slot_t *s)
{
    wdt_check(s);
    s->wdtRestartUs = now_us();
}

/* Turns a frequency in Hz and a duty in % into the nearest high and low counts. */
static short set_timing(int slot, int ch, double hz, double duty)
{
    channel_t *c = get_channel(slot, ch);
    if (!c || hz <= 0 || duty < 0 || duty > 100)
        return ERR_STATUS;
    uint32_t total = (uint32_t)(CLOCK_HZ / hz + 0.5);
    c->hi = (uint32_t)(total * duty / 100 + 0.5);
    c->lo = total - c->hi;
    return 0;
}

short pac_i8088W_GetLibVersion(void) { return LIB_VERSION; }

void pac_i8088W_GetLibDate(char *libDate) { snprintf(libDate, 32, "%s", __DATE__); }

short pac_i8088W_GetFirmwareVersion(int slot) { return get_slot(slot) ? FIRMWARE_VERSION : ERR_STATUS; }

short pac_i8088W_Init(int slot)
{
    slot_t *s = get_slot(slot);
    if (!s) return ERR_STATUS;
    s->initialised = 1;
    return 0;
}

short pac_i8088W_SetPWMDutyCount(int slot, int ch, uint32_t hi, uint32_t lo)
{
    channel_t *c = get_channel(slot, ch);
    if (!c) return ERR_STATUS;
    c->hi = hi;
    c->lo = lo;
    return 0;
}

short pac_i8088W_SetPWMDuty(int slot, int ch, uint32_t hz, uint16_t duty)
{
    return set_timing(slot, ch, hz, duty);
}

short pac_i8088W_SetPWMDuty_Deci(int slot, int ch, uint32_t deci_Hz, uint16_t deci_duty)
{
    return set_timing(slot, ch, deci_Hz / 10.0, deci_duty / 10.0);
}

short pac_i8088W_SetPWMDuty_Float(int slot, int ch, float f_hz, float f_duty)
{
    return set_timing(slot, ch, f_hz, f_duty);
}

short pac_i8088W_GetRealPWMDuty_Deci(int slot, int ch, uint32_t *deci_Hz, uint16_t *deci_duty)
{
    channel_t *c = get_channel(slot, ch);
    uint64_t total = c ? (uint64_t)c->hi + c->lo : 0;
    if (total == 0) return ERR_STATUS;
    *deci_Hz = (uint32_t)(((uint64_t)CLOCK_HZ * 20 + total) / (2 * total));
    *deci_duty = (uint16_t)(((uint64_t)c->hi * 2000 + total) / (2 * total));
    return 0;
}

short pac_i8088W_SetPWMCountMode(int slot, int ch, unsigned char countMode)
{
    channel_t *c = get_channel(slot, ch);
    if (!c) return ERR_STATUS;
    c->countMode = countMode;
    return 0;
}

short pac_i8088W_SetBurstCount(int slot, int ch, uint16_t burstCount)
{
    channel_t *c = get_channel(slot, ch);
    if (!c) return ERR_STATUS;
    c->burstCount = burstCount;
    return 0;
}

short pac_i8088W_PWM_Start(int slot, int ch)
{
    channel_t *c = get_channel(slot, ch);
    if (!c) return ERR_STATUS;
    start_channel(c, now_us());
    return 0;
}

short pac_i8088W_PWM_Stop(int slot, int ch)
{
    channel_t *c = get_channel(slot, ch);
    if (!c) return ERR_STATUS;
    c->running = 0;
    return 0;
}

short pac_i8088W_GetPWMActiveState(int slot, int *pwmOutputState, int *activeArray)
{
    slot_t *s = get_slot(slot);
    if (!s) return ERR_STATUS;
    *pwmOutputState = 0;
    for (int i = 0; i < CHANNELS; i++) {
        activeArray[i] = is_active(&s->ch[i]);
        *pwmOutputState |= activeArray[i] << i;
    }
    return 0;
}

short pac_i8088W_SetSyncChannel(int slot, int ch, short enBit)
{
    channel_t *c = get_channel(slot, ch);
    if (!c) return ERR_STATUS;
    c->sync = enBit;
    return 0;
}

/* The channel's sync bit goes to element 0 of the caller's array. */
short pac_i8088W_GetSyncChannel(int slot, int ch, short *sycArr)
{
    channel_t *c = get_channel(slot, ch);
    if (!c) return ERR_STATUS;
    sycArr[0] = c->sync;
    return 0;
}

short pac_i8088W_Sync_Start(int slot)
{
    slot_t *s = get_slot(slot);
    if (!s) return ERR_STATUS;
    int64_t now = now_us();
    for (int i = 0; i < CHANNELS; i++)
        if (s->ch[i].sync) start_channel(&s->ch[i], now);
    return 0;
}

short pac_i8088W_Sync_Stop(int slot)
{
    slot_t *s = get_slot(slot);
    if (!s) return ERR_STATUS;
    for (int i = 0; i < CHANNELS; i++)
        if (s->ch[i].sync) s->ch[i].running = 0;
    return 0;
}

short pac_i8088W_SetHardwareTrigChannel(int slot, int ch, int triggerState)
{
    channel_t *c = get_channel(slot, ch);
    if (!c) return ERR_STATUS;
    c->trigger = triggerState;
    return 0;
}

short pac_i8088W_GetHardwareTrigChannel(int slot, int ch, int *triggerState)
{
    channel_t *c = get_channel(slot, ch);
    if (!c) return ERR_STATUS;
    *triggerState = c->trigger;
    return 0;
}

short pac_i8088W_GetDI(int slot, int *diVal, int *diBitArr)
{
    slot_t *s = get_slot(slot);
    if (!s) return ERR_STATUS;
    *diVal = s->di;
    for (int i = 0; i < CHANNELS; i++)
        diBitArr[i] = (s->di >> i) & 1;
    return 0;
}

/* The input lines belong to the outside world: this extra export sets them, for the tests. */
short StandIn_SetDI(int slot, int mask)
{
    slot_t *s = get_slot(slot);
    if (!s) return ERR_STATUS;
    s->di = mask & 0xFF;
    return 0;
}

short pac_i8088W_SetLowPassFilter(int slot, int val)
{
    slot_t *s = get_slot(slot);
    if (!s) return ERR_STATUS;
    s->lowPassFilter = val;
    return 0;
}

short pac_i8088W_GetLowPassFilter(int slot, int *val)
{
    slot_t *s = get_slot(slot);
    if (!s) return ERR_STATUS;
    *val = s->lowPassFilter;
    return 0;
}

short pac_i8088W_SetPowerOnMode(int slot, short mode)
{
    slot_t *s = get_slot(slot);
    if (!s) return ERR_STATUS;
    s->powerOnMode = mode;
    return 0;
}

short pac_i8088W_GetPowerOnMode(int slot, short *mode)
{
    slot_t *s = get_slot(slot);
    if (!s) return ERR_STATUS;
    *mode = s->powerOnMode;
    return 0;
}

short pac_i8088W_WritePowerOnValue(int slot, uint32_t DOval)
{
    slot_t *s = get_slot(slot);
    if (!s) return ERR_STATUS;
    s->powerOnValue = DOval;
    return 0;
}

short pac_i8088W_ReadPowerOnValue(int slot, uint32_t *DOval)
{
    slot_t *s = get_slot(slot);
    if (!s) return ERR_STATUS;
    *DOval = s->powerOnValue;
    return 0;
}

short pac_i8088W_WriteSafeValue(int slot, uint32_t DOval)
{
    slot_t *s = get_slot(slot);
    if (!s) return ERR_STATUS;
    s->safeValue = DOval;
    return 0;
}

short pac_i8088W_ReadSafeValue(int slot, uint32_t *DOval)
{
    slot_t *s = get_slot(slot);
    if (!s) return ERR_STATUS;
    *DOval = s->safeValue;
    return 0;
}

short pac_i8088W_SetModuleWDTConfig(int slot, short enStatus, uint16_t wdtTimeout, int is_Overwrite)
{
    slot_t *s = get_slot(slot);
    if (!s) return ERR_STATUS;
    wdt_restart(s);
    s->wdtEnabled = enStatus;
    s->wdtTimeout = wdtTimeout;
    s->wdtOverwrite = is_Overwrite;
    return 0;
}

short pac_i8088W_GetModuleWDTConfig(int slot, short *enStatus, uint16_t *wdtTimeout, int *is_Overwrite)
{
    slot_t *s = get_slot(slot);
    if (!s) return ERR_STATUS;
    *enStatus = s->wdtEnabled;
    *wdtTimeout = s->wdtTimeout;
    *is_Overwrite = s->wdtOverwrite;
    return 0;
}

short pac_i8088W_RefreshModuleWDT(int slot)
{
    slot_t *s = get_slot(slot);
    if (!s) return ERR_STATUS;
    wdt_restart(s);
    return 0;
}

short pac_i8088W_GetModuleWDTStatus(int slot)
{
    slot_t *s = get_slot(slot);
    if (!s) return ERR_STATUS;
    wdt_check(s);
    return (short)s->wdtFired;
}

short pac_i8088W_ResetModuleWDT(int slot)
{
    slot_t *s = get_slot(slot);
    if (!s) return ERR_STATUS;
    s->wdtFired = 0;
    s->wdtRestartUs = now_us();
    return 0;
}
