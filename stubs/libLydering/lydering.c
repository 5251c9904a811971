/* Stand-in for libLydering, the native speech library (a device, not rebuilt here). lyder() prints
   one line with what it would speak: the voice, the key with its character and the letter-sound
   flag, and returns 0. The build compiles it with gcc into libLydering.so beside the program. */
#include <stdio.h>
#include <stdint.h>

int lyder(const uint16_t *voice, int vkey, int wantsLettersound)
{
    printf("lyder: voice ");
    for (; voice != NULL && *voice != 0; voice++)
        putchar(*voice < 128 ? (int)*voice : '?');
    printf(", key %d '%c', lettersound %d\n", vkey, vkey >= 32 && vkey < 127 ? vkey : '?', wantsLettersound);
    fflush(stdout);
    return 0;
}
