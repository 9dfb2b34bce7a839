/* Stand-in for the PC speaker's Beep(frequency, duration) of kernel32.dll, which Linux lacks:
   it writes the bell character and a line naming frequency and duration to standard error,
   then waits the duration. IxdaVio's App.config maps kernel32.dll's Beep to it. */
#include <stdio.h>
#include <unistd.h>

int Beep(int frequency, int duration)
{
    fprintf(stderr, "\aBeep %d Hz, %d ms\n", frequency, duration);
    usleep(duration * 1000);
    return 1;
}
