#!/usr/bin/env python3
"""Writes PaintBall.xgs, "Wave Bank.xwb" and "Sound Bank.xsb" beside this file: placeholder tones
in the XACT layout MonoGame's AudioEngine, WaveBank and SoundBank read (no XACT tool needed).
Each cue is a simple cue playing one 16-bit mono PCM wave; FasterDoesIt (the music, category
Music) is a complex sound whose one play-wave event loops forever, so Pause/Resume keep working."""
import math, os, struct

RATE = 22050
MUSIC = 'FasterDoesIt'
# cue: (frequency in Hz, seconds); the other cues are short effects, category Default.
CUES = {MUSIC: (220, 2.0), 'Error': (150, 0.3), 'AbuseBleep': (1000, 0.3), 'Applause': (330, 0.4),
        'BlobBurst': (180, 0.3), 'CorrectAnswer': (880, 0.3), 'Fireworks': (600, 0.4),
        'GamerHit': (260, 0.2), 'GoodJob': (520, 0.3), 'GunReload': (400, 0.2),
        'Thanks_Woman': (700, 0.3), 'TurretHit': (300, 0.2), 'YouIdiot': (200, 0.3)}
VOL = 0xB4  # 0 dB
u8, u16, u32 = ((lambda c: lambda *v: struct.pack('<%d%s' % (len(v), c), *v))(c) for c in 'BHI')


def tone(name):
    freq, secs = CUES[name]
    n = int(RATE * secs)
    env = lambda i: min(1.0, i / 200, (n - i) / 200)  # short fades, no clicks
    # The music alternates two notes a fifth apart, a quarter of its length each.
    f = (lambda i: freq * (1.5 if i * 4 // n % 2 else 1)) if name == MUSIC else (lambda i: freq)
    return b''.join(struct.pack('<h', int(12000 * env(i) * math.sin(2 * math.pi * f(i) * i / RATE)))
                    for i in range(n))


names = list(CUES)
waves = [tone(n) for n in names]
here = os.path.dirname(os.path.abspath(__file__))

# --- Wave bank (version 46, header version 44, five segments, in-memory PCM) ---
fmt = 0 | (1 << 2) | (RATE << 5) | (2 << 23) | (1 << 31)  # PCM, mono, rate, block align 2, 16-bit
meta, offs = b'', 0
for w in waves:
    meta += struct.pack('<iIIIII', 0, fmt, offs, len(w), 0, 0)
    offs += (len(w) + 3) // 4 * 4
data = b''.join(w + b'\0' * ((-len(w)) % 4) for w in waves)
bankdata = u32(0, len(waves)) + b'Wave Bank'.ljust(64, b'\0') + u32(24, 0, 4, 0) + b'\0' * 8
hdr = 12 + 5 * 8
segs = [(hdr, len(bankdata)), (hdr + len(bankdata), len(meta)), (0, 0), (0, 0),
        (hdr + len(bankdata) + len(meta), len(data))]
with open(os.path.join(here, 'Wave Bank.xwb'), 'wb') as f:
    f.write(b'WBND' + u32(46, 44) + b''.join(u32(*s) for s in segs) + bankdata + meta + data)

# --- Global settings: categories Global, Default, Music; no variables, curves or DSP ---
cats = [('Global', 2), ('Default', 2), ('Music', 3)]
catrecs = b''.join(u8(0xFF) + u16(0, 0) + u8(0) + u16(0) + u8(VOL, vis) for _, vis in cats)
catnames = b''.join(n.encode() + b'\0' for n, _ in cats)
top = 77
with open(os.path.join(here, 'PaintBall.xgs'), 'wb') as f:
    f.write(b'XGSF' + u16(0, 42, 0) + u32(0, 0) + u8(3) + u16(len(cats), 0, 0, 0, 0, 0, 0)
            + u32(top, 0, 0, 0, 0, 0, top + len(catrecs), top + len(catrecs) + len(catnames), 0, 0, 0)
            + catrecs + catnames)

# --- Sound bank: one wave bank, every cue simple, one sound per cue ---
cuenames = b''.join(n.encode() + b'\0' for n in names)
wbnames = 74
cuenamesoff = wbnames + 64
simpleoff = cuenamesoff + len(cuenames)
soundsoff = simpleoff + 5 * len(names)
sounds, cues = b'', b''
for i, n in enumerate(names):
    cues += u8(0) + u32(soundsoff + len(sounds))
    if n == MUSIC:  # complex sound: one clip, one play-wave event (id 1, time 0), loop count 255
        clip = soundsoff + len(sounds) + 10 + 9
        sounds += u8(1) + u16(2) + u8(VOL) + u16(0) + u8(0) + u16(0) + u8(1)
        sounds += u8(VOL) + u32(clip) + u16(0, 0)
        sounds += u8(1) + u32(1) + u16(0) + u8(0, 0) + u16(i) + u8(0, 255) + u16(0, 0)
    else:  # simple sound: category Default, track i of wave bank 0
        sounds += u8(0) + u16(1) + u8(VOL) + u16(0) + u8(0) + u16(0) + u16(i) + u8(0)
with open(os.path.join(here, 'Sound Bank.xsb'), 'wb') as f:
    f.write(b'SDBK' + u16(0, 43, 0) + u32(0, 0) + u8(3) + u16(len(names), 0, 0, len(names)) + u8(1)
            + u16(len(names), len(cuenames), 0)
            + u32(simpleoff, 0, cuenamesoff, 0, 0, 0, wbnames, 0, 0, soundsoff)
            + b'Wave Bank'.ljust(64, b'\0') + cuenames + cues + sounds)
