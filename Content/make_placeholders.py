#!/usr/bin/env python3
"""Writes the placeholder textures (flat colours at the sizes the code implies) beside this file."""
import os, struct, zlib

T = (0, 0, 0, 0)  # transparent
FULL = (1280, 720)
# name: (width, height, fill RGBA, [(x, y, w, h, RGBA), ...] painted on top)
ART = {
    'Background1': (*FULL, (70, 110, 60, 255), []),
    'Background2': (*FULL, (90, 90, 120, 255), []),
    'Background3': (*FULL, (120, 100, 70, 255), []),
    'Background4': (*FULL, (40, 40, 60, 255), []),
    'Background5': (*FULL, (100, 100, 100, 255), []),
    'Background7': (*FULL, (60, 120, 120, 255), []),
    'SwimmingPool': (*FULL, (200, 190, 150, 255), [(192, 174, 364, 356, (60, 140, 220, 255)),
                                                   (753, 179, 364, 356, (60, 140, 220, 255))]),
    'WireMesh': (*FULL, (50, 60, 70, 255), []),
    'ThankYou': (*FULL, (30, 90, 150, 255), []),
    'ShadeOverlay': (*FULL, (0, 0, 20, 170), []),
    'blank': (1, 1, (255, 255, 255, 255), []),
    'Ball': (10, 10, (255, 240, 0, 255), []),
    'Blob': (20, 20, (255, 120, 0, 255), []),
    'BlobSplash': (400, 400, (255, 120, 0, 90), []),
    'SplashBar': (100, 10, (60, 60, 60, 255), []),
    'SplashColor1': (100, 10, (230, 40, 200, 255), []),
    'CountersBackground': (120, 60, (20, 20, 20, 200), []),
    # Tanks face right (angle 0); the crosshair under each tank is its (half-transparent) hit area.
    'CrosshairGamerOne': (60, 60, (255, 80, 80, 120), []),
    'CrosshairGamerTwo': (60, 60, (80, 80, 255, 120), []),
    'Gamer1WithinCrosshair': (60, 60, T, [(12, 12, 36, 36, (200, 0, 0, 255)), (30, 26, 30, 8, (90, 0, 0, 255))]),
    'Gamer2WithinCrosshair': (60, 60, T, [(12, 12, 36, 36, (0, 0, 200, 255)), (30, 26, 30, 8, (0, 0, 90, 255))]),
    'CrosshairGamerOneSmall': (40, 40, (255, 80, 80, 120), []),
    'CrosshairGamerTwoSmall': (40, 40, (80, 80, 255, 120), []),
    'Gamer1WithinCrosshairSmall': (40, 40, T, [(8, 8, 24, 24, (200, 0, 0, 255)), (20, 17, 20, 6, (90, 0, 0, 255))]),
    'Gamer2WithinCrosshairSmall': (40, 40, T, [(8, 8, 24, 24, (0, 0, 200, 255)), (20, 17, 20, 6, (0, 0, 90, 255))]),
    'Turret1': (70, 70, (150, 150, 40, 255), [(37, 30, 33, 10, (70, 70, 10, 255))]),
    'GrayscaleButtonA': (40, 40, (200, 200, 200, 255), []),
    'GrayscaleButtonX': (40, 40, (120, 120, 120, 255), []),
    'ControllerButtons': (400, 200, (40, 40, 40, 255), []),
    'RectangleTexture': (75, 75, (110, 80, 50, 255), []),
    'Texture2Cones': (168, 75, (130, 70, 40, 255), []),
    'Level1_Overlay': (*FULL, T, [(487, 208, 75, 75, (110, 80, 50, 255)), (455, 521, 75, 75, (110, 80, 50, 255)),
                                  (894, 293, 168, 75, (130, 70, 40, 255))]),  # drawn at (0, 10)
    'Level2_Obstacle_Top': (66, 80, (160, 160, 170, 255), []),
    'Level2_Obstacle_Bottom': (61, 57, (160, 160, 170, 255), []),
    'Level2_Overlay': (*FULL, T, [(301, 186, 66, 80, (160, 160, 170, 255)), (312, 258, 40, 86, (140, 140, 150, 255)),
                                  (306, 344, 61, 57, (160, 160, 170, 255))]),
    'Train': (100, 720, T, [(0, y, 100, 140, (150, 30, 30, 255)) for y in (0, 180, 360, 540)]),  # carriages, gaps between
    'Level4_Obstacle': (432, 296, (20, 90, 40, 255), []),
    'Level5_Obstacle_Top': (171, 15, (220, 220, 220, 255), []),
    'Level5_Obstacle_Bottom': (171, 21, (220, 220, 220, 255), []),
    'Level5_Overlay': (*FULL, T, [(304, 314, 171, 15, (220, 220, 220, 255)), (304, 329, 171, 144, (200, 200, 200, 100)),
                                  (304, 473, 171, 21, (220, 220, 220, 255)), (668, 507, 69, 165, (90, 60, 160, 255))]),
    'Medallions': (577, 64, T, [(n * 64 + 1, 0, 64, 64, (255, 200 - n * 20, n * 28, 255)) for n in range(9)]),
    'MainMenu': (1000, 600, (20, 60, 110, 255), []),
    'MainMenuAfterPurchase': (1000, 600, (20, 100, 70, 255), []),
    'EnrolledTraineeOverlay': (300, 180, (0, 0, 0, 150), []),
    'ChapterBackground': (800, 420, (40, 30, 80, 230), []),
    'Upsell': (800, 500, (110, 40, 40, 255), []),
}


def png(path, w, h, fill, rects):
    rows = [bytearray(bytes(fill) * w) for _ in range(h)]
    for x, y, rw, rh, c in rects:
        for r in rows[y:y + rh]:
            r[4 * x:4 * (x + rw)] = bytes(c) * rw
    raw = b''.join(b'\0' + bytes(r) for r in rows)
    chunk = lambda t, d: struct.pack('>I', len(d)) + t + d + struct.pack('>I', zlib.crc32(t + d))
    with open(path, 'wb') as f:
        f.write(b'\x89PNG\r\n\x1a\n' + chunk(b'IHDR', struct.pack('>IIBBBBB', w, h, 8, 6, 0, 0, 0))
                + chunk(b'IDAT', zlib.compress(raw, 9)) + chunk(b'IEND', b''))


here = os.path.dirname(os.path.abspath(__file__))
for name, spec in ART.items():
    png(os.path.join(here, name + '.png'), *spec)
