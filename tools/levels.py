# Writes the preset levels Content/LandscapeTextures/Customs/custom<N>.dat.zip in the layout
# MonoLevelData reads: gently rolling ground, a ceiling where GameConstants.PremadeIsCavern says so.
# Run from the repository root.
import math, re, struct, zipfile
src = open('src/GameConstants.cs').read()
caverns = re.findall(r'true|false', re.search(r'PremadeIsCavern = \{(.*?)\}', src, re.S).group(1))
W, BIN, NBINS = 1600, 50, 5
def s(t): b = t.encode(); return bytes([len(b) & 127 | 128, len(b) >> 7]) + b
def i32(*v): return struct.pack('<%di' % len(v), *v)
def pts(p): return i32(len(p)) + b''.join(i32(*q) for q in p)
def arr(a): return i32(len(a)) + bytes(a)
for n in range(1, len(caverns) + 1):
    cav = caverns[n - 1] == 'true'
    ph, k = n * 0.7, 1 + n % 3
    floor = [int(680 + (20 + n % 4 * 12) * math.sin(2 * math.pi * k * x / W + ph)) for x in range(W)]
    ceil = [int(200 + 30 * math.sin(2 * math.pi * (k + 1) * x / W - ph)) for x in range(W)] if cav else [0] * W
    top = min(ceil) - 1 if cav else min(floor) - 1
    H = 900 - top
    g = bytearray(W * H)
    for y in range(H):
        Y = y + top
        for x in range(W):
            g[y * W + x] = 2 if floor[x] <= Y < floor[x] + 30 else 1 if Y >= floor[x] or Y < ceil[x] else 0
    start = [(W * (2 * i + 1) // 12, floor[W * (2 * i + 1) // 12] - 20 - top) for i in range(6)]
    feats = [(x, floor[x] - top) for x in range(20, W, 20)]
    bins = [min(floor[j] - ceil[j] for j in range(max(0, x - w // 2), min(W, x + w // 2 + 1)))
            for x, _ in feats for w in range(BIN, BIN * (NBINS + 1), BIN)]
    data = (s('RoboCritters preset level %d' % n)
        + s('P=levDim,b=isCav,P[]=startPositions,P[]=featPos,i=numFeatBins,i=binWidths,i[]=binDat,'
            'i[]=cheeseSetLens,P[]=cheeseHoles,i[]=cheeseRads,B=OverlayFormat,B[]=overlayA,B[]=groundTypes,B[]=GroundAlpha')
        + i32(W, H) + bytes([cav]) + pts(start) + pts(feats) + i32(NBINS, BIN, len(bins), *bins)
        + i32(1, 0) + i32(0) + i32(0) + bytes([0]) + arr(bytes(W * H)) + arr(g) + arr(bytes(255 if v else 0 for v in g)))
    with zipfile.ZipFile('src/Content/LandscapeTextures/Customs/custom%d.dat.zip' % n, 'w') as z:
        z.writestr(zipfile.ZipInfo('custom%d.dat' % n), data, zipfile.ZIP_DEFLATED, 9)
