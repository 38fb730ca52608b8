/*
 * Stand-in for the Pico TC-08 thermocouple logger driver (usbtc08), for running the test
 * station without the device. Only the functions TelroTra's USBTC08Imports calls are provided.
 *
 * Readings: the text file named by the environment variable USBTC08_TEMPS holds one
 * temperature in degrees Celsius per line (or separated by blanks): the first value is the
 * cold junction (channel 0), the next ones channels 1..8. Channels without a value, or all
 * channels when the variable is not set or the file cannot be read, report 25.0. The file is
 * read again on every call, so it can be changed while the program runs.
 *
 * Build: gcc -shared -fPIC -o libusbtc08.so usbtc08.c
 * Mono finds it through TelroTra.dll.config (dllmap usbtc08.dll -> libusbtc08.so).
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>

#define CHANNELS 9
#define DEFAULT_TEMP 25.0f

static int16_t g_open = 0;
static struct timespec g_run_start;
static int g_running = 0;

static void read_temps(float *temps)
{
    int i;
    for (i = 0; i < CHANNELS; i++)
        temps[i] = DEFAULT_TEMP;
    const char *path = getenv("USBTC08_TEMPS");
    if (path == NULL || *path == '\0')
        return;
    FILE *f = fopen(path, "r");
    if (f == NULL)
        return;
    for (i = 0; i < CHANNELS; i++)
    {
        float v;
        if (fscanf(f, "%f", &v) != 1)
            break;
        temps[i] = v;
    }
    fclose(f);
}

static float convert(float celsius, int32_t units)
{
    switch (units)
    {
    case 1: return celsius * 9.0f / 5.0f + 32.0f;         /* Fahrenheit */
    case 2: return celsius + 273.15f;                      /* Kelvin */
    case 3: return (celsius + 273.15f) * 9.0f / 5.0f;      /* Rankine */
    default: return celsius;
    }
}

static int32_t ms_since_run(void)
{
    struct timespec now;
    clock_gettime(CLOCK_MONOTONIC, &now);
    long ms = (now.tv_sec - g_run_start.tv_sec) * 1000L + (now.tv_nsec - g_run_start.tv_nsec) / 1000000L;
    return (int32_t)(ms > 0 ? ms : 1);
}

int16_t usb_tc08_open_unit(void)
{
    g_open = 1;
    return g_open;
}

int16_t usb_tc08_close_unit(int16_t handle)
{
    if (handle != g_open || g_open == 0)
        return 0;
    g_open = 0;
    g_running = 0;
    return 1;
}

int16_t usb_tc08_stop(int16_t handle)
{
    if (handle != g_open || g_open == 0)
        return 0;
    g_running = 0;
    return 1;
}

int16_t usb_tc08_set_channel(int16_t handle, int16_t channel, int8_t tc_type)
{
    (void)tc_type;
    if (handle != g_open || g_open == 0 || channel < 0 || channel >= CHANNELS)
        return 0;
    return 1;
}

int16_t usb_tc08_get_formatted_info(int16_t handle, char *unit_info, int16_t string_length)
{
    if (handle != g_open || g_open == 0 || unit_info == NULL || string_length <= 0)
        return 0;
    snprintf(unit_info, (size_t)string_length, "TC-08 stand-in (readings from USBTC08_TEMPS)");
    return 1;
}

int32_t usb_tc08_get_minimum_interval_ms(int16_t handle)
{
    if (handle != g_open || g_open == 0)
        return 0;
    return 100;
}

int32_t usb_tc08_run(int16_t handle, int32_t interval_ms)
{
    if (handle != g_open || g_open == 0)
        return 0;
    clock_gettime(CLOCK_MONOTONIC, &g_run_start);
    g_running = 1;
    return interval_ms;
}

/* One reading per call: the current value of the channel, stamped with the time since run. */
int32_t usb_tc08_get_temp(int16_t handle, float *temp_buffer, int32_t *times_ms_buffer, int32_t buffer_length,
                          int16_t *overflow, int16_t channel, int32_t units, int16_t fill_missing)
{
    (void)fill_missing;
    float temps[CHANNELS];
    if (handle != g_open || g_open == 0 || !g_running || buffer_length < 1 || channel < 0 || channel >= CHANNELS)
        return -1;
    read_temps(temps);
    temp_buffer[0] = convert(temps[channel], units);
    times_ms_buffer[0] = ms_since_run();
    if (overflow != NULL)
        *overflow = 0;
    return 1;
}

int16_t usb_tc08_get_single(int16_t handle, float *temp, int16_t *overflow_flags, int32_t units)
{
    int i;
    float temps[CHANNELS];
    if (handle != g_open || g_open == 0 || temp == NULL)
        return 0;
    read_temps(temps);
    for (i = 0; i < CHANNELS; i++)
        temp[i] = convert(temps[i], units);
    if (overflow_flags != NULL)
        *overflow_flags = 0;
    return 1;
}
