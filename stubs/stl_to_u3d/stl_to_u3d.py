#!/usr/bin/env python3
"""STAND-IN for the STL -> U3D converter that Pdf3DExportService runs as
    python stl_to_u3d.py <in.stl> <out.u3d>

The real converter is not available. This stand-in reads a binary STL (80-byte header, uint32 count, 50-byte triangles) and
writes the plainest U3D file (ECMA-363) that carries its triangles: a file header, a view node
"Default" with its view resource, a model node "Mesh" with a shading modifier, a lit texture shader
and a material, a CLOD mesh declaration and one CLOD base mesh continuation holding every position
and face. The header sets the "no compression" profile flag and every value is written as a plain
little-endian field; there are no progressive (resolution update) blocks and no normals (the
viewer computes them). Python 3 standard library only.

Exit 0 on success; 1 with a message on stderr on any error; 2 on wrong arguments.
"""
import math
import struct
import sys

NO_COMPRESSION = 0x00000004   # profile flag
UTF8 = 106                    # character encoding (IANA MIBenum)
SHADER_LIGHTING = 0x1
ALPHA_ALWAYS, BLEND_MULTIPLY = 0x617, 0x606


class Data:
    """Data section of one block: plain little-endian fields."""

    def __init__(self):
        self.b = bytearray()

    def u32(self, *values):
        for v in values:
            self.b += struct.pack("<I", v)
        return self

    def f32(self, *values):
        for v in values:
            self.b += struct.pack("<f", v)
        return self

    def string(self, s):
        raw = s.encode("utf-8")
        self.b += struct.pack("<H", len(raw)) + raw
        return self

    def pad(self):
        self.b += b"\0" * (-len(self.b) % 4)
        return self


def block(block_type, data):
    """Block = type, data size, metadata size (0), data padded to 4 bytes."""
    raw = bytes(data.b)
    return struct.pack("<III", block_type, len(raw), 0) + raw + b"\0" * (-len(raw) % 4)


def chain(name, chain_type, blocks):
    """Modifier chain (0xFFFFFF14); chain_type 0 = node, 1 = model resource."""
    d = Data().string(name).u32(chain_type, 0).pad().u32(len(blocks))
    d.b += b"".join(blocks)
    return block(0xFFFFFF14, d)


def read_stl(path):
    with open(path, "rb") as f:
        raw = f.read()
    if len(raw) < 84:
        raise ValueError(f"{path}: {len(raw)} bytes, shorter than a binary STL header (84)")
    (count,) = struct.unpack_from("<I", raw, 80)
    if len(raw) < 84 + 50 * count:
        raise ValueError(f"{path}: not a binary STL ({count} triangles need {84 + 50 * count} bytes, file has {len(raw)})")
    if count == 0:
        raise ValueError(f"{path}: the STL holds no triangles")
    triangles = []
    for i in range(count):
        v = struct.unpack_from("<12f", raw, 84 + 50 * i)   # normal, then 3 vertices
        triangles.append((v[3:6], v[6:9], v[9:12]))
    return triangles


def mesh_of(triangles):
    """Shared positions (exact duplicates merged) and faces as position indices."""
    index, positions, faces = {}, [], []
    for tri in triangles:
        face = []
        for p in tri:
            if not all(math.isfinite(c) for c in p):
                raise ValueError("the STL holds a vertex that is not a finite number")
            if p not in index:
                index[p] = len(positions)
                positions.append(p)
            face.append(index[p])
        faces.append(face)
    return positions, faces


def view_matrix(positions):
    """Camera transform (column-major 4x4) looking north at the model from its side, Y up: the
    export writes the tower's (X, Z, -Y), so its height runs along +Y and north along -Z."""
    lo = [min(p[i] for p in positions) for i in range(3)]
    hi = [max(p[i] for p in positions) for i in range(3)]
    centre = [(a + b) / 2 for a, b in zip(lo, hi)]
    radius = max(math.dist(lo, hi) / 2, 1e-3)
    distance = radius / math.tan(math.radians(34.5 / 2)) * 1.2
    eye = (centre[0], centre[1], centre[2] + distance)
    # columns: camera x = east (+X), camera y (up) = +Y, camera z (it looks down -z) = +Z, position
    return [1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, eye[0], eye[1], eye[2], 1], distance + 2 * radius


def u3d(triangles):
    positions, faces = mesh_of(triangles)
    identity = [1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1]
    camera, far = view_matrix(positions)

    view_node = Data().string("Default").u32(1).string("").f32(*camera).string("Default")
    view_node.u32(0).f32(0.1, far, 34.5).f32(100, 100, 0, 0).u32(0, 0)   # perspective, near, far, fov, port, no backdrops/overlays
    model_node = Data().string("Mesh").u32(1).string("").f32(*identity).string("Mesh").u32(3)  # front and back visible
    shading = Data().string("Mesh").u32(1, 0x1, 1, 1).string("Shader")      # chain index 1, meshes, 1 list of 1 shader

    declaration = Data().string("Mesh").u32(0)                                # chain index 0
    declaration.u32(0x1, len(faces), len(positions), 0, 0, 0, 0, 1)          # no normals; 1 shading
    declaration.u32(0, 0, 0)                                                  # shading: no colours, no texture layers, id 0
    declaration.u32(len(positions), len(positions))                          # CLOD: min and max resolution = all
    declaration.u32(1000, 1000, 1000).f32(1, 1, 1, 1, 1).f32(0.9, 0.5, 0.985).u32(0)  # quality, inverse quant., normal params, 0 bones

    base = Data().string("Mesh").u32(0).u32(len(faces), len(positions), 0, 0, 0, 0)
    for p in positions:
        base.f32(*p)
    for face in faces:
        base.u32(0, *face)                                                    # shading id, 3 position indices

    shader = Data().string("Shader").u32(SHADER_LIGHTING).f32(0).u32(ALPHA_ALWAYS, BLEND_MULTIPLY, 1, 0, 0).string("Material")
    material = Data().string("Material").u32(0x3F).f32(0.2, 0.2, 0.2, 0.6, 0.6, 0.65, 0.3, 0.3, 0.3, 0, 0, 0, 0.1, 1)
    view = Data().string("Default").u32(1).string("").u32(0, 0).f32(0, 0, 0, 1, 0, 1000)  # one pass from the world root, no fog

    declarations = b"".join([
        chain("Default", 0, [block(0xFFFFFF24, view_node)]),
        chain("Mesh", 0, [block(0xFFFFFF22, model_node), block(0xFFFFFF45, shading)]),
        chain("Mesh", 1, [block(0xFFFFFF31, declaration)]),
        block(0xFFFFFF53, shader),
        block(0xFFFFFF54, material),
        block(0xFFFFFF52, view),
    ])
    continuations = block(0xFFFFFF3B, base)

    header_size = 12 + 24
    declaration_size = header_size + len(declarations)
    file_size = declaration_size + len(continuations)
    header = Data()
    header.b += struct.pack("<HHIIQI", 256, 0, NO_COMPRESSION, declaration_size, file_size, UTF8)
    return block(0x00443355, header) + declarations + continuations


def main(argv):
    if len(argv) != 3:
        print("usage: stl_to_u3d.py <in.stl> <out.u3d>", file=sys.stderr)
        return 2
    try:
        data = u3d(read_stl(argv[1]))
        with open(argv[2], "wb") as f:
            f.write(data)
    except (OSError, ValueError, struct.error) as e:
        print(f"stl_to_u3d (stand-in): {e}", file=sys.stderr)
        return 1
    print(f"stl_to_u3d (stand-in): wrote {argv[2]} ({len(data)} bytes)")
    return 0


if __name__ == "__main__":
    sys.exit(main(sys.argv))
