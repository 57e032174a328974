/* Plain stand-ins for Windows user32 GetGuiResources and gdi32 CreatePen, for Mono on Linux:
   there is no GDI here, so no handles are counted and a pen is only a token. */
#include <stdint.h>

uint32_t GetGuiResources(void *process, uint32_t flags)
{
    (void)process;
    (void)flags;
    return 0;
}

static int pens;

void *CreatePen(int style, int width, uint32_t color)
{
    (void)style;
    (void)width;
    (void)color;
    return (void *)(intptr_t)++pens;
}
