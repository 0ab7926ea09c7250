#!/usr/bin/env python3
"""Writes the game's placeholder XACT sound content.

The game plays its sounds through XACT (AudioEngine, WaveBank, SoundBank, Cue), and no XACT
authoring tool runs on Linux.  This script writes the three files by hand, in the binary layout
that MonoGame 3.8.6's readers (Microsoft.Xna.Framework.Audio: AudioEngine, AudioCategory,
WaveBank, SoundBank, XactSound, XactClip, PlayWaveEvent) read:

    src/Content/Audio/TentacleUprising.xgs   engine settings: one category, two cue variables
    src/Content/Audio/Waves.xwb              wave bank "Waves": one short silent PCM wave
    src/Content/Audio/Sounds.xsb             sound bank: one cue per name in CUES

Every cue plays the same placeholder wave (0.1 s of silence, 22050 Hz mono 16-bit); the cues
marked as looping repeat it until stopped.  Real sounds can replace it later by giving each cue
its own wave.

Run from anywhere, with Python 3 and nothing else:

    python3 tools/make_audio.py

All numbers are little-endian; all offsets are from the start of the file.
"""

import os
import struct

OUT_DIR = os.path.join(os.path.dirname(os.path.abspath(__file__)), "..", "src", "Content", "Audio")

# Cue name -> loops (played with SoundManager.PlayLoop until StopLoop).
CUES = [
    ("music", True),
    ("tractorbeam", True),
    ("laser", False),
    ("laserhit", False),
    ("missile", False),
    ("missileexplosion", False),
    ("shipexplosion", False),
    ("enemylaser", False),
    ("confirm", False),
    ("scroll", False),
]

WAVE_BANK_NAME = b"Waves"
RATE = 22050
SAMPLES = RATE // 10          # 0.1 s
WAVE = bytes(SAMPLES * 2)     # 16-bit mono silence
VOLUME_0DB = 180              # XACT volume byte meaning 0 dB
LOOP_FOREVER = 255


def name64(name):
    return name.ljust(64, b"\0")


def engine_settings():
    """The .xgs file, read by AudioEngine(string) and AudioCategory."""
    categories = [b"Global"]
    # Cue-instance variables (flags: 1 public, 4 per cue, 8 reserved); Cue.Apply3D sets these two.
    variables = [(b"Distance", 0x0D, 0.0, 0.0, 3.4e38), (b"OrientationAngle", 0x0D, 0.0, 0.0, 180.0)]
    header_size = 77
    cat_off = header_size
    cat_data = b"".join(
        struct.pack("<BHHBHBB", 255, 0, 0, 0, 0xFFFF, VOLUME_0DB, 0x02)  # no instance limit, no fades,
        for _ in categories)                                             # no parent, 0 dB, public
    var_off = cat_off + len(cat_data)
    var_data = b"".join(struct.pack("<Bfff", f, init, lo, hi) for _, f, init, lo, hi in variables)
    cat_names_off = var_off + len(var_data)
    cat_names = b"".join(n + b"\0" for n in categories)
    var_names_off = cat_names_off + len(cat_names)
    var_names = b"".join(v[0] + b"\0" for v in variables)
    header = b"XGSF" + struct.pack(
        "<HHHIIB" "HHHHHHH" "IIIIIIIIIII",
        46, 42, 0, 0, 0, 1,                      # tool version, format version, crc, time, platform
        len(categories), len(variables), 0, 0,   # categories, variables, (unused), (unused)
        0, 0, 0,                                 # RPC curves, DSP presets, DSP parameters
        cat_off, var_off, 0, 0, 0, 0,            # categories, variables, 4 x unused
        cat_names_off, var_names_off, 0, 0, 0)   # names, names, RPC curves, unused, DSP parameters
    assert len(header) == header_size
    return header + cat_data + var_data + cat_names + var_names


def wave_bank():
    """The .xwb file, read by WaveBank(AudioEngine, string): version 46, five segments."""
    # Format: codec 0 (PCM), channels << 2, rate << 5, block align << 23, bit 31 = 16-bit.
    fmt = 0 | (1 << 2) | (RATE << 5) | (2 << 23) | (1 << 31)
    bank_data_off = 52
    bank_data = struct.pack("<II", 0, 1) + name64(WAVE_BANK_NAME) + struct.pack(
        "<IIIIQ", 24, 0, 4, 0, 0)   # entry size, name size, alignment, compact format, build time
    entries_off = bank_data_off + len(bank_data)
    entry = struct.pack("<IIIIII", SAMPLES << 4, fmt, 0, len(WAVE), 0, 0)  # duration, format,
    wave_off = entries_off + len(entry)                                   # play region, loop region
    segments = [(bank_data_off, len(bank_data)), (entries_off, len(entry)), (0, 0), (0, 0),
                (wave_off, len(WAVE))]
    header = b"WBND" + struct.pack("<II", 46, 44) + b"".join(struct.pack("<II", *s) for s in segments)
    assert len(header) == bank_data_off
    return header + bank_data + entry + WAVE


def sound_bank():
    """The .xsb file, read by SoundBank(AudioEngine, string), XactSound and XactClip.

    Each cue is a simple cue pointing at one complex sound: one clip whose one event (type 1,
    PlayWave at time 0) plays wave 0 of wave bank 0, with loop count 255 (forever) or 0.
    """
    n = len(CUES)
    header_size = 74
    wb_names_off = header_size
    wb_names = name64(WAVE_BANK_NAME)
    cue_names_off = wb_names_off + len(wb_names)
    cue_names = b"".join(name.encode() + b"\0" for name, _ in CUES)
    cues_off = cue_names_off + len(cue_names)
    sound_size = 10 + 9           # sound header with clip count, one clip entry
    event_size = 1 + 6 + 10       # event count, event header, PlayWave body
    sounds_off = cues_off + 5 * n
    events_off = sounds_off + sound_size * n
    cues = b"".join(struct.pack("<BI", 0, sounds_off + i * sound_size) for i in range(n))
    sounds = b""
    events = b""
    for i, (_, loops) in enumerate(CUES):
        sounds += struct.pack("<BHBhBHB", 0x01, 0, VOLUME_0DB, 0, 0, sound_size, 1)  # complex, 1 clip
        sounds += struct.pack("<BIHH", VOLUME_0DB, events_off + i * event_size, 0, 0)  # no filter
        events += struct.pack("<BIH", 1, 1, 0)   # 1 event: type 1 at 0 ms, no random offset
        events += struct.pack("<BBHBBHH", 0, 0, 0, 0, LOOP_FOREVER if loops else 0, 0, 0)
    header = b"SDBK" + struct.pack(
        "<HHHIIB" "HHHHBHHH" "IIIIIIIIII",
        43, 46, 0, 0, 0, 1,                       # tool version, format version, crc, time, platform
        n, 0, 0xFFFF, n, 1, n, len(cue_names), 0,  # simple cues, complex cues, -, total cues,
        cues_off, 0, cue_names_off, 0, 0, 0,       # wave banks, sounds, cue name bytes, -
        wb_names_off, 0, 0, sounds_off)
    assert len(header) == header_size
    return header + wb_names + cue_names + cues + sounds + events


def main():
    os.makedirs(OUT_DIR, exist_ok=True)
    for name, data in [("TentacleUprising.xgs", engine_settings()), ("Waves.xwb", wave_bank()),
                       ("Sounds.xsb", sound_bank())]:
        path = os.path.normpath(os.path.join(OUT_DIR, name))
        with open(path, "wb") as f:
            f.write(data)
        print("wrote %s (%d bytes)" % (path, len(data)))


if __name__ == "__main__":
    main()
