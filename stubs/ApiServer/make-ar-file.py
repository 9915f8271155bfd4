# Makes stubs/ApiServer/data/ar-25416.json.gz, the AR file the API stand-in serves for route 25416 (its arfileurl):
# the gzipped JSON that PeldaRia.AR.ARData.LoadFromByteData reads, from the route's geometry and video points in
# data/routes.json. Run from the checkout's root: python3 stubs/ApiServer/make-ar-file.py
import json, math, gzip, bisect
d = json.load(open('stubs/ApiServer/data/routes.json'))
r = [r for r in d['routes'] if r['id'] == 25416][0]
g, vp = r['geometry'], r['videopoints']
lat0, lon0, alt0 = g[0]['latitude'], g[0]['longitude'], g[0]['altitude']
pts = [((p['longitude'] - lon0) * math.cos(math.radians(lat0)) * 111320, p['altitude'] - alt0, (p['latitude'] - lat0) * 110540, p['distance']) for p in g]
gd = [p[3] for p in pts]
def interp(xs, ys, x):
    i = max(1, min(len(xs) - 1, bisect.bisect_left(xs, x)))
    t = (x - xs[i - 1]) / (xs[i] - xs[i - 1]); t = max(0, min(1, t))
    return i, ys[i - 1] + (ys[i] - ys[i - 1]) * t
H = 1.6
frames = math.ceil(vp[-1]['videotime'] * 30000 / 1001)
pos, rot = [], []
for f in range(frames):
    _, dist = interp([v['videotime'] for v in vp], [v['distance'] for v in vp], f * 1001 / 30000)
    i, _ = interp(gd, gd, dist)
    a, b = pts[i - 1], pts[i]
    t = max(0, min(1, (dist - a[3]) / (b[3] - a[3])))
    x, y, z = (a[k] + (b[k] - a[k]) * t for k in range(3))
    pos.append({'x': round(x, 2), 'y': round(y + H, 2), 'z': round(z, 2)})
    dx, dy, dz = b[0] - a[0], b[1] - a[1], b[2] - a[2]
    rot.append({'x': round(-math.degrees(math.atan2(dy, math.hypot(dx, dz))), 1), 'y': round(math.degrees(math.atan2(dx, dz)) % 360, 1), 'z': 0})
def obj(kind, dist, x=0.0):
    return {'ObjectTypeId': kind, 'Distance': dist, 'PositionOffset': {'x': x, 'y': 0, 'z': 0}, 'RotationOffset': {'x': 0, 'y': 0, 'z': 0},
            'Scale': {'x': 1, 'y': 1, 'z': 1}, 'ManualVisibility': 0, 'TimeData': None, 'CustomUrl': '', 'ArName': ''}
split = [p for p in r['pois'] if p['issplit']][0]['distance']
data = {'Route': {'Visibility': [], 'CameraPositions': pos, 'CameraRotations': rot, 'LightRotationFrames': [], 'LightRotations': [],
                  'ShadowIntensityFrames': [], 'ShadowIntensities': [], 'SphericalHarmonics': [], 'SlamSegments': [0],
                  'CameraProjectionParameters': [{'alpha': 1000, 'beta': 1000, 'cx': 960, 'cy': 540}],
                  'LeftHanded': False, 'VideoFrameOffset': 0, 'VideoFrameOffsetMac': -1, 'CameraHeight': H, 'RiderScale': 1.0},
        # Sign, Box, Sphere, SplitGate, FinishGate, Bariccade (ARObjectType)
        'Objects': [obj(0, 40, 3), obj(5, 80, -3), obj(3, split), obj(4, r['length'])]}
open('stubs/ApiServer/data/ar-25416.json.gz', 'wb').write(gzip.compress(json.dumps(data, separators=(',', ':')).encode(), 9, mtime=0))
print(frames)
