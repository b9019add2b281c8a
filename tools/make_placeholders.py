#!/usr/bin/env python3
# Writes the placeholder .xnb files under src/Content: flat textures, one silent sound, silent songs,
# video stand-ins and pass-through effects (MonoGame DesktopGL, XNB version 5, uncompressed).
# Songs name Audio/Music/silence.ogg (2 s): head -c 88200 /dev/zero | oggenc -r -C 1 -R 22050 -o silence.ogg -
import os, struct

OUT = os.path.join(os.path.dirname(os.path.abspath(__file__)), '..', 'src', 'Content')
i32 = lambda *v: struct.pack('<%di' % len(v), *v)

def n7(n):
    b = b''
    while n >= 0x80:
        b += bytes([n & 0x7f | 0x80]); n >>= 7
    return b + bytes([n])

def s(t):
    t = t.encode(); return n7(len(t)) + t

def xnb(name, readers, body):
    data = n7(len(readers)) + b''.join(s(r) + i32(0) for r in readers) + n7(0) + n7(1) + body
    path = os.path.join(OUT, name + '.xnb')
    os.makedirs(os.path.dirname(path), exist_ok=True)
    with open(path, 'wb') as f:
        f.write(b'XNBd\x05\x00' + i32(10 + len(data)) + data)

R = 'Microsoft.Xna.Framework.Content.'

# Shapes: 'o' is an ellipse, 'f' a frame with a transparent middle, an (x, y, w, h) tuple a transparent window.
def tex(name, w, h, rgba, shape=None):
    px = bytes(rgba if len(rgba) == 4 else rgba + (255,))
    clear, rows = b'\0\0\0\0', []
    for y in range(h):
        if shape == 'o':
            row = b''.join(px if ((x + .5) / w * 2 - 1) ** 2 + ((y + .5) / h * 2 - 1) ** 2 <= 1 else clear for x in range(w))
        elif shape == 'f' or isinstance(shape, tuple):
            x0, y0, ww, hh = shape if isinstance(shape, tuple) else (max(2, w // 16),) * 2 + (w - 2 * max(2, w // 16), h - 2 * max(2, w // 16))
            row = px * w if not y0 <= y < y0 + hh else px * x0 + clear * ww + px * (w - x0 - ww)
        else:
            row = px * w
        rows.append(row)
    pix = b''.join(rows)
    xnb(name, [R + 'Texture2DReader'], i32(0, w, h, 1, len(pix)) + pix)

W = (255, 255, 255)  # textures the code tints
CLEAR = (0, 0, 0, 0)
S = 'Sprites/'
sprites = {
    'main-menu-back': (1600, 900, (60, 70, 95)), 'main-menu-back2': (1600, 900, CLEAR),
    'main-menu-sun': (256, 256, (170, 140, 90), 'o'), 'main-menu-sun-haze': (512, 512, (60, 50, 30), 'o'),
    'main-menu-sun-haze2': (512, 512, (40, 35, 25), 'o'), 'startScreenTitle': (930, 100, (200, 160, 60)),
    'nukeFlash': (16, 16, W), 'debug': (4, 4, W), 'levelgenscreen': (1366, 768, (50, 60, 75), (604, 253, 512, 288)),
    'levelgenscreen-add': (1366, 768, CLEAR), 'roundedDialog': (700, 220, (40, 45, 60)), 'roundedSquare': (64, 64, (50, 55, 70)),
    'border': (64, 16, (220, 220, 230), 'f'), 'frame': (400, 288, (200, 200, 210), (10, 10, 380, 268)),
    'controllers': (600, 340, (90, 90, 100)), 'crosshair': (64, 64, (230, 200, 60), 'f'),
    'buttonA': (48, 48, (60, 160, 60), 'o'), 'buttonB': (48, 48, (190, 60, 60), 'o'), 'buttonX': (48, 48, (60, 90, 190), 'o'),
    'buttonY': (48, 48, (200, 180, 50), 'o'), 'buttonStart': (48, 32, (180, 180, 180)), 'trigger_left': (48, 48, (150, 150, 150)),
    'trigger_right': (48, 48, (150, 150, 150)), 'bumper_left': (64, 32, (150, 150, 150)), 'bumper_right': (64, 32, (150, 150, 150)),
    'xboxControllerStart': (40, 40, (160, 160, 160), 'o'), 'xboxControllerBack': (40, 40, (160, 160, 160), 'o'),
    'xboxControllerLeftThumbstick': (48, 48, (120, 120, 120), 'o'), 'xboxControllerRightThumbstick': (48, 48, (120, 120, 120), 'o'),
    'buttonDpad': (48, 48, (120, 120, 120)),
    'Crate-Health': (32, 32, (200, 60, 60)), 'Crate-Ammo': (32, 32, (200, 160, 60)), 'Crate-Energy': (32, 32, (60, 160, 200)),
    'Crate-Money': (32, 32, (80, 170, 80)), 'Crate-Chunk': (8, 8, (140, 100, 60)),
    'Icon-Bullet': (40, 40, (110, 110, 110), 'o'), 'Icon-BigBullet': (40, 40, (80, 80, 80), 'o'), 'Icon-Missile': (40, 40, (150, 150, 170)),
    'Icon-Merv': (40, 40, (170, 80, 160), 'o'), 'Icon-Nuke': (40, 40, (220, 200, 60), 'o'), 'Icon-Mine': (40, 40, (90, 90, 90)),
    'Icon-Mine-base': (40, 40, W, 'o'), 'Icon-Mine-top': (40, 40, CLEAR), 'Icon-QuesMark': (40, 40, (130, 130, 160)),
    'Icon-Shop': (40, 40, (90, 150, 110)), 'Icon-shuffle': (40, 40, (160, 120, 90)), 'IconWhiteFrame': (44, 44, W, 'f'),
    'pointy-bit': (12, 8, W), 'jetPack': (40, 40, (150, 150, 170)), 'noSign': (40, 40, (200, 40, 40), 'o'),
    'deathIcon': (40, 40, (120, 40, 40)), 'computerIcon': (48, 48, (120, 140, 160)), 'playerIcon': (48, 48, W),
    'hostRect': (36, 40, (220, 200, 80), 'f'), 'tickBox': (32, 32, W, 'f'), 'tick': (24, 24, (80, 200, 80)),
    'locks': (111, 55, (150, 150, 150)), 'icon_green': (24, 24, (80, 200, 80), 'o'), 'icon_orange': (24, 24, (230, 150, 50), 'o'),
    'icon_red': (24, 24, (200, 50, 50), 'o'), 'menuArrow': (64, 64, (220, 220, 220)), 'circular-arrow-simple': (64, 64, (200, 200, 200), 'f'),
    '1-2-3': (128, 512, W), 'redx': (96, 96, (200, 40, 40)),
    'cloud': (256, 128, (235, 235, 240), 'o'), 'mist': (512, 128, (220, 220, 230, 12), 'o'), 'snowflake': (8, 8, W, 'o'),
    'smoke': (32, 32, W, 'o'), 'smoke2': (32, 32, W, 'o'), 'smallParticle': (4, 4, W), 'noise': (128, 128, (128, 128, 128)),
    'explosion': (64, 64, (250, 160, 60), 'o'), 'dirt': (6, 6, (110, 80, 50)), 'flame': (350, 40, (250, 150, 50)),
    'SpecialHighlight': (96, 96, W, 'o'), 'SpecialHighlight2': (96, 96, W, 'o'), 'FirePulse': (64, 64, (250, 140, 50), 'o'),
    'sonicWave': (128, 128, (150, 200, 255), 'o'), 'shockwaveParticle': (16, 16, (150, 200, 255), 'o'), 'portal_strip': (256, 32, (150, 100, 200)),
    'Warp-Inner': (64, 64, (170, 120, 230), 'o'), 'Warp-Inner-Shade': (64, 64, (40, 20, 60), 'o'), 'Warp-Outer': (96, 96, (120, 90, 200), 'f'),
    'Warp-Outer-Shade': (96, 96, (30, 20, 50), 'f'), 'Warp-Halo1': (128, 128, (90, 60, 150), 'f'), 'Warp-Halo2': (128, 128, (60, 40, 110), 'f'),
    'bolt': (16, 6, W), 'bolt1': (128, 128, (180, 200, 255), 'o'), 'bolt2': (128, 128, (140, 160, 230), 'o'),
    'normalBullet': (10, 10, (60, 60, 60), 'o'), 'missile': (24, 10, (150, 150, 160)), 'nuke': (18, 18, (220, 200, 60), 'o'),
    'merv': (14, 14, (170, 80, 160), 'o'), 'mine': (16, 16, W, 'o'), 'mine-top': (8, 8, W, 'o'), 'mine-top-glow': (24, 24, W, 'o'),
    'tank': (22, 18, W), 'roll_2': (28, 28, (230, 230, 230), 'o'), 'shield': (64, 64, W, 'o'), 'shield-add': (64, 64, W, 'o'),
    'rabbit-ears': (125, 20, (230, 230, 230)), 'airoplane': (96, 40, (160, 170, 180)), 'airoplane-prop': (12, 40, (80, 80, 80)),
    'turret': (24, 8, (200, 200, 200)), 'turret2': (24, 8, (200, 200, 200)), 'jumpAim': (100, 100, (200, 200, 200), 'f'),
    'arrow3': (64, 16, W), 'arrow2-add': (64, 16, W), 'arrow-outline': (66, 18, (40, 40, 40), 'f'), 'missileLine': (8, 8, W),
    'healthBar': (8, 8, W), 'hudBarEnd': (7, 10, W), 'ammoDivider': (3, 9, (30, 30, 30)), 'ammoDivider-Add': (3, 9, W),
    'hudBack': (250, 64, CLEAR), 'hudBack2': (236, 60, (150, 150, 150)), 'hudBalls': (236, 60, CLEAR), 'hudBalls2': (236, 60, CLEAR),
    'hudShade': (250, 64, CLEAR), 'hud-Add': (250, 64, CLEAR), 'fuel-back': (40, 6, (40, 40, 40)), 'fuel-front': (40, 6, W),
    'fuel-end': (3, 8, W), 'tank-balls-on': (60, 12, W), 'tank-balls-off': (60, 12, (80, 80, 80)),
    'boundSquare': (32, 32, W, 'f'), 'boundCircle': (32, 32, W, 'o'), 'speechBubble': (48, 44, W, 'o'),
    'emoteLaugh': (170, 102, (240, 200, 80)), 'emoteScared': (170, 102, (120, 160, 220)), 'emoteDeath': (170, 102, (200, 60, 60)),
    'exclamation': (24, 48, (250, 200, 40)),
    # Critter sheets: one row of frames (25 + 2 gutters) x (28 + 2 gutters), frame count from the animation profiles.
    'sheep': (18 * 31, 34, (230, 230, 230)), 'pig': (18 * 31, 34, (230, 230, 230)), 'mouse': (18 * 31, 34, (230, 230, 230)),
    'duck': (30 * 31, 34, (230, 230, 230)), 'rabbit': (32 * 29, 32, (230, 230, 230)), 'cat': (18 * 25, 28, (230, 230, 230)),
}
for k, v in sprites.items():
    tex(S + k, *v)

L = 'LandscapeTextures/'
tex(L + 'shopscreen', 1600, 900, (55, 65, 80))
tex(L + 'rock', 16, 16, W)
bg = [(110, 150, 190), (170, 180, 200), (200, 170, 120), (70, 60, 90), (220, 200, 120)]
ground = [(100, 75, 50), (200, 205, 215), (170, 120, 70), (60, 55, 60), (230, 190, 60)]
grass = [(70, 120, 50), (235, 240, 245), (150, 140, 70), (80, 70, 90), (240, 210, 90)]
feature = [(60, 90, 40), (150, 170, 190), (120, 90, 50), (40, 35, 50), (200, 160, 40)]
for n in range(5):
    tex(L + 'L%dBG' % n, 1600, 900, bg[n])
    tex(L + 'L%dGT' % n, 64, 64, ground[n])
    tex(L + 'L%dGT2' % n, 64, 64, grass[n])
    for f, (w, h) in enumerate([(48, 80), (64, 96), (40, 64), (80, 120), (56, 72), (72, 100)]):
        tex(L + 'L%dF%d' % (n, f), w, h, feature[n])
modes = 'Skirmish Pure DogFight Basic_Survival Lottery Survival Mirror_Lottery Nuke_DogFight Missile_Madness Jet_Skirmish Flying_Lottery Shuffle Mayhem'
for i, m in enumerate(modes.split()):
    tex(L + 'GmodeSshots/' + m, 480, 270, (60 + i * 37 % 120, 70 + i * 53 % 110, 90 + i * 29 % 100))
for m in 'Aim Basics DownButNotOut Movement Hop Roll Emotes Emotes2 Emp Fire WeaponWheel JetPack Shield Jump Shockwave Plane PlaneCrash AccuAim SelfDestruct1 SelfDestruct2'.split():
    tex('InstructionsScreens/' + m, 640, 360, (90, 100, 120))

# 0.1 s of silence, 16-bit mono PCM at 22050 Hz, after a WAVEFORMATEX header.
pcm = bytes(4410)
xnb('Audio/Sfx/silence', [R + 'SoundEffectReader'], i32(18) + struct.pack('<hhiihhh', 1, 1, 22050, 44100, 2, 16, 0) + i32(len(pcm)) + pcm + i32(0, 2205, 100))
songs = ['Intro', 'Choicescreens', 'Endscreen', 'Aerial', 'DemonStep', 'Replay']
songs += ['%s-%d' % (l, k) for l, c in zip('Woodland Winter WildWest Gothic Cheesetastic'.split(), (3, 3, 4, 3, 4)) for k in range(1, c + 1)]
for m in songs:
    xnb('Audio/Music/Music-' + m, [R + 'SongReader', R + 'Int32Reader'], s('silence.ogg') + n7(2) + i32(2000))

for v, ms, w, h in [('logo', 6000, 1280, 720), ('big_nuke', 6000, 1600, 900), ('small-nuke', 4000, 320, 240)]:
    xnb('Video/' + v, ['Microsoft.Xna.Framework.Media.VideoStandInReader, RoboCritters'], s(v + '.ogv') + i32(ms, w, h) + struct.pack('<f', 30) + i32(0))

# MGFX v10 for OpenGL: one GLSL pixel shader (texture unit 0 times the vertex colour, the varyings of
# SpriteBatch's vertex shader), no constant buffers, the named parameters, one technique with one pass.
GLSL = b'''#ifdef GL_ES
precision mediump float;
#endif
uniform sampler2D ps_s0;
varying vec4 vFrontColor;
varying vec4 vTexCoord0;
void main()
{
\tgl_FragColor = texture2D(ps_s0, vTexCoord0.xy) * vFrontColor;
}
'''

def param(cls, typ, name, rows, cols, elements=0):
    p = bytes([cls, typ]) + s(name) + s('') + i32(0) + bytes([rows, cols])
    if elements:
        return p + i32(elements) + param(cls, typ, '', rows, cols) * elements + i32(0)
    return p + i32(0, 0) + (b'\0' * 4 * rows * cols if typ == 3 else b'')

FLOAT, FLOAT2, TEX = (0, 3, 1, 1), (1, 3, 1, 2), (3, 7, 0, 0)
effects = {
    'AlphaMap_WithOutline': [('PIXEL_SIZE_X', FLOAT), ('PIXEL_SIZE_Y', FLOAT), ('MaskTexture', TEX)],
    'NukeVideo': [],
    'BloomExtract': [('BloomThreshold', FLOAT)],
    'GaussianBlur': [('SampleWeights', FLOAT, 15), ('SampleOffsets', FLOAT2, 15)],
    'BloomCombine': [('BloomIntensity', FLOAT), ('BaseIntensity', FLOAT), ('BloomSaturation', FLOAT),
                     ('BaseSaturation', FLOAT), ('BaseTexture', TEX)],
}
for key, (name, params) in enumerate(effects.items(), 0x51ACE0):
    tx = [i for i, p in enumerate(params) if p[1] == TEX]
    samplers = bytes([len(tx)]) + b''.join(bytes([0, 1, 1, 0]) + s('ps_s1') + bytes([i]) for i in tx)
    shader = b'\0' + i32(len(GLSL)) + GLSL + samplers + b'\0\0'
    ps = i32(len(params)) + b''.join(param(c, ty, n, r, k, *e) for n, (c, ty, r, k), *e in params)
    fx = b'MGFX' + bytes([10, 0]) + i32(key, 0, 1) + shader + ps
    fx += i32(1) + s('Technique1') + i32(0, 1) + s('Pass1') + i32(0, -1, 0) + b'\0\0\0' + b'MGFX'
    xnb(name, [R + 'EffectReader'], i32(len(fx)) + fx)
