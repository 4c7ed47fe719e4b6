/*
 * Stand-in for the Windows API entry points that the installer reaches under Mono (Gdi32.dll,
 * user32.dll, shell32.dll). The Linux build's EncryptUSBInstaller.exe.config maps those DLL names
 * here with <dllmap>. Regions are real libgdiplus regions, because Region.FromHrgn clones the
 * handle it is given; the window and shell calls have no effect here.
 */
#include <stdint.h>

typedef struct { int X, Y, Width, Height; } GpRect;
typedef void GpRegion;

extern int GdipCreateRegionRectI(const GpRect *rect, GpRegion **region);
extern int GdipDeleteRegion(GpRegion *region);

/* The rectangle from (left, top) up to but not including (right, bottom); corners stay square. */
void *CreateRoundRectRgn(int left, int top, int right, int bottom, int ellipseWidth, int ellipseHeight)
{
    GpRect rect = { left, top, right - left, bottom - top };
    GpRegion *region = 0;
    (void)ellipseWidth;
    (void)ellipseHeight;
    return GdipCreateRegionRectI(&rect, &region) == 0 ? region : 0;
}

/* Only regions are made here, so only regions are deleted. */
int DeleteObject(void *object)
{
    return object != 0 && GdipDeleteRegion(object) == 0;
}

int ReleaseCapture(void)
{
    return 1;
}

intptr_t SendMessage(void *window, int message, intptr_t wParam, intptr_t lParam)
{
    (void)window;
    (void)message;
    (void)wParam;
    (void)lParam;
    return 0;
}

void SHChangeNotify(int eventId, unsigned int flags, void *item1, void *item2)
{
    (void)eventId;
    (void)flags;
    (void)item1;
    (void)item2;
}
