// Lodrwc.cpp: stands in for the maker's native Lodrwc.dll on machines where that library cannot be
// had (Linux/macOS builds and tests). It is a replacement written from its callers
// (002_LANNENIADataAccess/src/Binary/Native/LodRWNative.cs and BinaryLodRepository.cs), not the
// maker's code, and its .min files are in a format of its own: they are
// not interchangeable with files written by the real library.
//
// Exports only the functions the C# code calls (the Read* functions that LodRWNative.cs declares
// and nothing calls are left out). One global object, created by createCLodRW and freed by DeleteObj, holds the header
// and one vector per record kind. Write mode keeps what the Write* calls give and writes the file at
// DeleteObj; read mode parses and checks the file in createCLodRW (header), ReadLod fills the vectors.
//
// File format ("LODRWC-STUB-MIN"): the magic line below, int32 format version, the packed Header,
// then for each collection in the fixed order of LodRW: uint32 count, uint32 record size, records.
// Built by stubs/Lodrwc/Lodrwc.targets: g++ -std=c++17 -shared -fPIC -> Lodrwc.dll (ELF).
#include <cstdint>
#include <cstdio>
#include <cstring>
#include <cstddef>
#include <string>
#include <vector>

#ifdef _WIN32
#define EXPORT extern "C" __declspec(dllexport)
#define CALL __stdcall
#else
#define EXPORT extern "C" __attribute__((visibility("default")))
#define CALL
#endif

enum { OK = 0, ERR_OPEN = -1, ERR_FORMAT = -2, ERR_MODE = -3, ERR_INDEX = -4, ERR_WRITE = -5, ERR_ARG = -6,
       ERR_OBJDOESNTEXIST = -999 };

// ---------------------------------------------------------------- structs (the packed layouts of LodRWNative.cs)
#pragma pack(push, 1)
struct Comment { char Text[81]; char IsCommentLine[2]; };
struct MetaData { char location[81], location_id[81], owner[81], fabricator[81], installer[81], client[81], country[81],
                  date_built[12], date_mod[12], comment[2001]; };
struct NativeMastGeometry { float topelev, botelev, fwbot, fwtop, ph; int32_t nleg, sub; char ptype[2], pltype[7]; Comment comment; };
struct NativeG_MaterialType { int32_t id, ec; float orient, height, width, web, flange, cornerrad, project_area, project_orient;
                              char shape[9]; Comment comment; };
struct NativeG_MaterialProperty { int32_t id; float elastic, unit_weight, fu, fy, temp_coef; Comment comment; };
struct NativeTowerComponent { int32_t id, mattype; float lengthoff, lengthcomp, stitchspacing; char flange[2], leftendid[7],
                              crossoverid[7], rightendid[7], leftspliceid[7], rightspliceid[7]; Comment comment; };
struct NativeTxLineCluster { int32_t id, cir_numoflines; float cir_radius; int32_t rec_nor_numoflines; float rec_nor_spacing;
                             int32_t rec_tan_numoflines; float rec_tan_spacing; char type[13]; Comment comment; };
struct NativeMount { float elevation; int32_t member_type, num_members; float length, distance, azimuth, hor_orientation,
                     ver_orientation, roll_orientation, bare_weight, bare_wind, iced_weight, iced_wind, Ka;
                     int16_t group_id, hide_it; char materialtype[9]; Comment comment; };
struct NativeMicrowaveAntenna { float elevation, azimuth, size, locdistance, locazimuth, shield; char type[7]; Comment comment; };
struct NativeAntenna { float elev, dist, azim, hor, vert, roll; int32_t groupid; float Ka; int16_t antid, mntid, mntpipeid;
                       char name[29]; Comment comment; };
struct NativeAntennaMount { float elev, dist, azim, hor, vert, roll; int32_t dagroupid; float Ka; int16_t antid, mntid, mntpipeid;
                            char name[29]; Comment comment; };
struct NativeHoleInShell { float dist, azim, width, height; int32_t shape; float radius; int32_t id, polesectionId;
                           char secname[7]; Comment comment; };
struct NativeGuyCable { float elevation, azimuth, diameter, hight, radius, attach_radius, attazh_azimuth, tension;
                        int32_t repeat; float ang_guy, ang_attach; char type[7]; Comment comment; };
struct NativeShroud { float elevbot, elevtop; int32_t matid, nosides; float diam, thickness, orient, dragfact; Comment comment; };
struct NativeTxLineOffset { float elev, spacing; int16_t no_of_lines, wt; float faceazim, faceoffset, legazim, legoffset,
                            orientation; int32_t group; char type[13]; Comment comment; };
struct NativeDiscreteAppOffset { float elevation; int32_t member_type, num_members; float length, faceazim, faceoffset, legazim,
                                 legoffset, hor_orientation, ver_orientation, roll_orientation, Ka; int32_t group_id;
                                 char materialtype[9]; Comment comment; };
struct NativeMicrowaveAntennaOffset { float elevation, orientation, size, faceazim, faceoffset, legazim, legoffset, shielding;
                                      char type[7]; Comment comment; };
struct NativeAntennaOffset { float elevation, faceazim, faceoffset, legazim, legoffset, hor, vert, roll, Ka;
                             int16_t antid, mntid, mntpipeid; char name[29]; Comment comment; };
typedef NativeAntennaOffset NativeAntennaMountOffset;
#pragma pack(pop)

// natural alignment
struct NativePanelProperty { float topelev, botelev; int32_t mat_leg, mat_diag, mat_hor, mat_brace, mat_sub_diag, mat_sub_hor,
                             mat_gusset; int16_t leg_ref, diag_ref, hor_ref, brace_ref, subdiag_ref, subhor_ref, gusset_ref;
                             char ptype[2]; Comment comment; };
struct NativeLadderGeometry { float botelev, topelev, width, step, distance, azimuth, orientation; int32_t rail, rung, safety_rail;
                              float disttop, azimtop; Comment comment; };
struct NativeTxLine { float topelev, botelev; int16_t no_of_lines, wt; float distance, azimuth, orientation, spacing;
                      int16_t shape, mat_ref; float dv, dh, bare_wt, bare_wind_area, disttop, azimtop, dist_off_face;
                      char type[13]; Comment comment; };
struct NativePoleSection { int32_t csides; float length, diambot, diamtop, thickness; int32_t id, ftypebot, ftypetop, fwtypebot,
                           fwtypetop, polesectionId; char sectionname[7]; Comment comment; };
struct NativePoleAssembly { float elvbase; int32_t boltnum; float boltdiam, boltstrength; int32_t polesectionId;
                            float actualtopelev, actualbotelev, ratio, sliplength, tensilearea; int16_t threads;
                            char bolttype[7], secname[7]; Comment comment; };
struct NativePoleFlange { int32_t id; float outdiam, indiam, thickness, recess; int32_t mattype, boltnum; float holediam, radius,
                          startazim; int32_t gussetid, gussetnum; float gussetstartazim; Comment comment; };
struct NativeFlangeGusset { int32_t gasset_id; float copestophor, copestopver, copesbothor, copesbotver;
                            int32_t weldspole, weldsflange, matertype; Comment comment; };
struct NativeReinforcing { int32_t id, vmaterial, vweld; float vnorm, vtang; int32_t hmaterial, hweld; float hnorm, htang; Comment comment; };
struct NativeG_WeldLines { int32_t id; float size, length, pitch, strength; char type[7]; Comment comment; };
struct NativeG_WeldGroup { int32_t g_id, l_id; float gage_dist, end_dist, rotat, length;
                           int16_t ns, fs, around, br_matid, br_wldbot, br_wldtop; Comment comment; };
struct NativeOutrigger { float guyelev, mast_top_elev, mast_bot_elev; int32_t id_mat_upper, id_mat_lower, type; Comment comment; };
struct NativeLadderGeometryOffset { int32_t group; float elev, width, step, faceazim, faceoffset, legazim, legoffset, orientation;
                                    int32_t rail, rung, safety_rail; Comment comment; };

#define SIZE(T, n) static_assert(sizeof(T) == n, #T " size must match its packed struct in LodRWNative.cs")
SIZE(Comment, 83); SIZE(MetaData, 2592); SIZE(NativeMastGeometry, 120); SIZE(NativePanelProperty, 136);
SIZE(NativeG_MaterialType, 132); SIZE(NativeG_MaterialProperty, 107); SIZE(NativeTowerComponent, 140);
SIZE(NativeLadderGeometry, 132); SIZE(NativeTxLine, 156); SIZE(NativeTxLineCluster, 124); SIZE(NativeMount, 152);
SIZE(NativeMicrowaveAntenna, 114); SIZE(NativeAntenna, 150); SIZE(NativeAntennaMount, 150); SIZE(NativePoleSection, 136);
SIZE(NativePoleAssembly, 140); SIZE(NativePoleFlange, 136); SIZE(NativeFlangeGusset, 116); SIZE(NativeHoleInShell, 122);
SIZE(NativeReinforcing, 120); SIZE(NativeG_WeldLines, 112); SIZE(NativeG_WeldGroup, 120); SIZE(NativeGuyCable, 134);
SIZE(NativeOutrigger, 108); SIZE(NativeShroud, 115); SIZE(NativeLadderGeometryOffset, 132); SIZE(NativeTxLineOffset, 132);
SIZE(NativeDiscreteAppOffset, 144); SIZE(NativeMicrowaveAntennaOffset, 122); SIZE(NativeAntennaOffset, 154);
static_assert(offsetof(NativeTxLine, type) == 60 && offsetof(NativePoleAssembly, secname) == 49 &&
              offsetof(NativePanelProperty, comment) == 52 && offsetof(NativeG_WeldGroup, comment) == 36, "offsets");

// ---------------------------------------------------------------- helpers
// Copies at most N-1 bytes of s (NULL = "") and NUL-terminates; does not cut a UTF-8 sequence in two.
template <size_t N> static void put(char (&dst)[N], const char* s) {
    size_t n = s ? strlen(s) : 0;
    if (n > N - 1) { n = N - 1; while (n > 0 && (static_cast<unsigned char>(s[n]) & 0xC0) == 0x80) --n; }
    memset(dst, 0, N);
    if (n) memcpy(dst, s, n);
}

#pragma pack(push, 1)
struct Header { int16_t standard, towerType; int32_t otherMountingFormat; float trueAzim, latitude, longitude;
                char units[2]; char title[81]; MetaData md; };
#pragma pack(pop)
static const char MAGIC[] = "LODRWC-STUB-MIN\n";  // without the NUL
static const int32_t FORMAT_VERSION = 1;

struct CollBase {
    virtual ~CollBase() {}
    virtual Comment* last() = 0;
    virtual void save(std::string& out) const = 0;
    virtual bool load(const char*& p, const char* end, bool fill) = 0;
};
template <class T> struct Coll : CollBase {
    std::vector<T> v;
    explicit Coll(std::vector<CollBase*>& reg) { reg.push_back(this); }
    Comment* last() override { return v.empty() ? nullptr : &v.back().comment; }
    void save(std::string& out) const override {
        uint32_t hdr[2] = { static_cast<uint32_t>(v.size()), sizeof(T) };
        out.append(reinterpret_cast<const char*>(hdr), sizeof hdr);
        if (!v.empty()) out.append(reinterpret_cast<const char*>(v.data()), v.size() * sizeof(T));
    }
    bool load(const char*& p, const char* end, bool fill) override {
        uint32_t hdr[2];
        if (end - p < static_cast<ptrdiff_t>(sizeof hdr)) return false;
        memcpy(hdr, p, sizeof hdr); p += sizeof hdr;
        if (hdr[1] != sizeof(T) || static_cast<uint64_t>(end - p) < static_cast<uint64_t>(hdr[0]) * sizeof(T)) return false;
        if (fill) { v.resize(hdr[0]); if (hdr[0]) memcpy(v.data(), p, hdr[0] * sizeof(T)); }
        p += hdr[0] * sizeof(T);
        return true;
    }
};

// The one object. Collections are saved/loaded in declaration order (the order of `reg`).
struct LodRW {
    std::string path;
    bool forRead = false;
    Header h{};
    std::string file;          // read mode: the whole file, checked by the constructor
    CollBase* lastColl = nullptr;  // collection of the record written last (comment target)
    std::vector<CollBase*> reg;
    Coll<NativeMastGeometry> mastGeometry{reg};
    Coll<NativePanelProperty> mastMaterials{reg};
    Coll<NativeG_MaterialType> materialTypes{reg};
    Coll<NativeG_MaterialProperty> materialProps{reg};
    Coll<NativeTowerComponent> towerComponents{reg};
    Coll<NativeLadderGeometry> ladders{reg};
    Coll<NativeTxLine> txLines{reg};
    Coll<NativeTxLineCluster> txLinesCluster{reg};
    Coll<NativeMount> otherMountings{reg};
    Coll<NativeMicrowaveAntenna> microwaveAntennas{reg};
    Coll<NativeAntenna> panelAntennas{reg};
    Coll<NativeAntennaMount> antennaMounts{reg};
    Coll<NativePoleSection> poleSections{reg};
    Coll<NativePoleAssembly> poleAssemblies{reg};
    Coll<NativePoleFlange> poleFlanges{reg};
    Coll<NativeFlangeGusset> flangeGussets{reg};
    Coll<NativeHoleInShell> holesInShell{reg};
    Coll<NativeReinforcing> reinforcings{reg};
    Coll<NativeG_WeldLines> weldLines{reg};
    Coll<NativeG_WeldGroup> weldGroups{reg};
    Coll<NativeGuyCable> guys{reg};
    Coll<NativeOutrigger> outriggers{reg};
    Coll<NativeShroud> shrouds{reg};
    Coll<NativeLadderGeometryOffset> laddersOff{reg};
    Coll<NativeTxLineOffset> txLinesOff{reg};
    Coll<NativeDiscreteAppOffset> otherMountingsOff{reg};
    Coll<NativeMicrowaveAntennaOffset> microwaveAntennasOff{reg};
    Coll<NativeAntennaOffset> panelAntennasOff{reg};
    Coll<NativeAntennaMountOffset> antennaMountsOff{reg};

    // Walks the collections after the header; fill=false only checks the framing.
    bool parse(bool fill) {
        const char* p = file.data() + sizeof MAGIC - 1 + sizeof(int32_t) + sizeof(Header);
        const char* end = file.data() + file.size();
        for (CollBase* c : reg) if (!c->load(p, end, fill)) return false;
        return p == end;
    }
    int open() {
        FILE* f = fopen(path.c_str(), "rb");
        if (!f) return ERR_OPEN;
        char buf[65536];
        for (size_t n; (n = fread(buf, 1, sizeof buf, f)) > 0;) file.append(buf, n);
        fclose(f);
        const size_t head = sizeof MAGIC - 1 + sizeof(int32_t) + sizeof(Header);
        int32_t version = 0;
        if (file.size() < head || file.compare(0, sizeof MAGIC - 1, MAGIC) != 0) return ERR_FORMAT;
        memcpy(&version, file.data() + sizeof MAGIC - 1, sizeof version);
        if (version != FORMAT_VERSION) return ERR_FORMAT;
        memcpy(&h, file.data() + sizeof MAGIC - 1 + sizeof version, sizeof h);
        return parse(false) ? OK : ERR_FORMAT;
    }
    // Fields the library computes, never written by the program, from the pole sections:
    //  polesectionId: 1-based position of the section (for assemblies and holes: of the section named by secname, 0 = none);
    //  actualbotelev = elvbase, actualtopelev = elvbase + section length;
    //  sliplength: overlap with the assembly below (its actual top minus this actual bottom, >= 0);
    //  ratio: sliplength / bottom diameter of this section (slip-splice length ratio), 0 without a diameter.
    void derive() {
        auto& secs = poleSections.v;
        for (size_t i = 0; i < secs.size(); ++i) secs[i].polesectionId = static_cast<int32_t>(i + 1);
        auto find = [&](const char* name) -> NativePoleSection* {
            for (auto& s : secs) if (strcmp(s.sectionname, name) == 0) return &s;
            return nullptr;
        };
        for (auto& hole : holesInShell.v) { NativePoleSection* s = find(hole.secname); hole.polesectionId = s ? s->polesectionId : 0; }
        NativePoleAssembly* below = nullptr;
        for (auto& a : poleAssemblies.v) {
            NativePoleSection* s = find(a.secname);
            a.polesectionId = s ? s->polesectionId : 0;
            a.actualbotelev = a.elvbase;
            a.actualtopelev = a.elvbase + (s ? s->length : 0.0f);
            a.sliplength = below && below->actualtopelev > a.actualbotelev ? below->actualtopelev - a.actualbotelev : 0.0f;
            a.ratio = s && s->diambot > 0 ? a.sliplength / s->diambot : 0.0f;
            below = &a;
        }
    }
    int save() {
        derive();
        std::string out(MAGIC, sizeof MAGIC - 1);
        out.append(reinterpret_cast<const char*>(&FORMAT_VERSION), sizeof FORMAT_VERSION);
        out.append(reinterpret_cast<const char*>(&h), sizeof h);
        for (const CollBase* c : reg) c->save(out);
        FILE* f = fopen(path.c_str(), "wb");
        if (!f) return ERR_WRITE;
        bool ok = fwrite(out.data(), 1, out.size(), f) == out.size();
        return (fclose(f) == 0 && ok) ? OK : ERR_WRITE;
    }
};

static LodRW* g = nullptr;

#define NEED_OBJ if (!g) return ERR_OBJDOESNTEXIST
#define NEED_WRITE NEED_OBJ; if (g->forRead) return ERR_MODE

// New zeroed record at the end of collection m (write mode only); it becomes the comment target.
template <class T> static T* add(Coll<T> LodRW::*m) {
    if (!g || g->forRead) return nullptr;
    Coll<T>& c = g->*m;
    c.v.emplace_back();
    T* r = &c.v.back();
    memset(r, 0, sizeof(T));
    put(r->comment.IsCommentLine, "N");
    g->lastColl = &c;
    return r;
}
#define ADD(member) auto* r = add(&LodRW::member); if (!r) return g ? ERR_MODE : ERR_OBJDOESNTEXIST

template <class T> static int at(Coll<T> LodRW::*m, int32_t i, T* out) {
    NEED_OBJ;
    const std::vector<T>& v = (g->*m).v;
    if (!out || i < 0 || i >= static_cast<int32_t>(v.size())) return ERR_INDEX;
    memcpy(out, &v[i], sizeof(T));
    return OK;
}
#define COLL(Name, member, T) \
    EXPORT int32_t CALL Name##Size() { NEED_OBJ; return static_cast<int32_t>(g->member.v.size()); } \
    EXPORT int32_t CALL Name##At(int32_t i, T* rec) { return at(&LodRW::member, i, rec); }

// ---------------------------------------------------------------- 3.1 lifecycle
EXPORT int32_t CALL createCLodRW(const char* LodPath, const char* /*ProgramDataPath*/, const char* /*TxDbPath*/,
                                 const char* /*GuyDbPath*/, const char* /*AppPath*/, const char* Units, bool ForRead,
                                 int16_t Standard, int16_t TowerType, bool /*fComment*/, const char* /*ProjUnits*/,
                                 bool /*SortData*/, bool /*isKeepData*/) {
    delete g;  // a bracket left open by an earlier caller is dropped unsaved
    g = nullptr;
    if (!LodPath || !*LodPath) return ERR_ARG;
    LodRW* o = new LodRW;
    o->path = LodPath;
    o->forRead = ForRead;
    int rc = OK;
    if (ForRead) {
        rc = o->open();
    } else {
        o->h.standard = Standard;
        o->h.towerType = TowerType;
        put(o->h.units, Units && *Units ? Units : "I");
        FILE* f = fopen(LodPath, "ab");  // fail early if the file cannot be written; written at DeleteObj
        if (f) fclose(f); else rc = ERR_OPEN;
    }
    if (rc < 0) { delete o; return rc; }
    g = o;
    return OK;
}

EXPORT int32_t CALL DeleteObj() {
    NEED_OBJ;
    int rc = g->forRead ? OK : g->save();
    delete g;
    g = nullptr;
    return rc;
}

EXPORT int32_t CALL ReadLod() {
    NEED_OBJ;
    if (!g->forRead) return ERR_MODE;
    return g->parse(true) ? OK : ERR_FORMAT;
}

EXPORT void CALL SetDataValidate(int32_t /*isWiriteErrors*/) {}

// ---------------------------------------------------------------- 3.2 header read
EXPORT int32_t CALL ReadStdTT(int16_t* standard, int16_t* towerType) {
    NEED_OBJ;
    if (standard) *standard = g->h.standard;
    if (towerType) *towerType = g->h.towerType;
    return OK;
}
EXPORT int32_t CALL ReadOtherMountingFormat(int32_t* flag) { NEED_OBJ; if (flag) *flag = g->h.otherMountingFormat; return OK; }
EXPORT int32_t CALL ReadTrueTowerAzim(float* a) { NEED_OBJ; if (a) *a = g->h.trueAzim; return OK; }
EXPORT int32_t CALL ReadlatitLongit(float* lat, float* lon) {
    NEED_OBJ;
    if (lat) *lat = g->h.latitude;
    if (lon) *lon = g->h.longitude;
    return OK;
}
EXPORT int32_t CALL ReadProjectTitle(char* title) { NEED_OBJ; if (title) memcpy(title, g->h.title, sizeof g->h.title); return OK; }
EXPORT int32_t CALL ReadUnits(char* units) { NEED_OBJ; if (units) memcpy(units, g->h.units, sizeof g->h.units); return OK; }
EXPORT int32_t CALL ReadFileVersion(int32_t* version) { NEED_OBJ; if (version) *version = FORMAT_VERSION; return OK; }
EXPORT int32_t CALL ReadMetaData(MetaData* md) { NEED_OBJ; if (md) memcpy(md, &g->h.md, sizeof *md); return OK; }

// ---------------------------------------------------------------- 3.3 header write and comments
EXPORT int32_t CALL WriteProjectTitle(const char* pname) { NEED_WRITE; put(g->h.title, pname); return OK; }
EXPORT int32_t CALL WriteTrueTowerAzim(float a) { NEED_WRITE; g->h.trueAzim = a; return OK; }
EXPORT int32_t CALL WriteLatitLongit(float lat, float lon) { NEED_WRITE; g->h.latitude = lat; g->h.longitude = lon; return OK; }
EXPORT int32_t CALL WriteOtherMountingFormat(int16_t flag) { NEED_WRITE; g->h.otherMountingFormat = flag; return OK; }
EXPORT int32_t CALL WriteMetaData(const char* location, const char* location_id, const char* owner, const char* fabricator,
                                  const char* installer, const char* client, const char* country, const char* date_built,
                                  const char* date_mod, const char* comment) {
    NEED_WRITE;
    MetaData& m = g->h.md;
    put(m.location, location); put(m.location_id, location_id); put(m.owner, owner); put(m.fabricator, fabricator);
    put(m.installer, installer); put(m.client, client); put(m.country, country); put(m.date_built, date_built);
    put(m.date_mod, date_mod); put(m.comment, comment);
    return OK;
}
// Both act on the record written last (the C# calls them right after each record write).
EXPORT int32_t CALL WriteComment(const char* text) {
    NEED_WRITE;
    Comment* c = g->lastColl ? g->lastColl->last() : nullptr;
    if (!c) return ERR_INDEX;
    put(c->Text, text);
    return OK;
}
EXPORT int32_t CALL WriteRecordComment() {
    NEED_WRITE;
    Comment* c = g->lastColl ? g->lastColl->last() : nullptr;
    if (!c) return ERR_INDEX;
    put(c->IsCommentLine, "Y");
    return OK;
}

// ---------------------------------------------------------------- 3.4 collection read
COLL(MastGeometry, mastGeometry, NativeMastGeometry)
COLL(MastMaterials, mastMaterials, NativePanelProperty)
COLL(TowerComponents, towerComponents, NativeTowerComponent)
COLL(Ladders, ladders, NativeLadderGeometry)
COLL(TxLines, txLines, NativeTxLine)
COLL(TxLinesCluster, txLinesCluster, NativeTxLineCluster)
COLL(OtherMountings, otherMountings, NativeMount)
COLL(MicrowaveAntennas, microwaveAntennas, NativeMicrowaveAntenna)
COLL(PanelAntennas, panelAntennas, NativeAntenna)
COLL(AntennaMounts, antennaMounts, NativeAntennaMount)
COLL(PoleSection, poleSections, NativePoleSection)
COLL(PoleAssembly, poleAssemblies, NativePoleAssembly)
COLL(PoleFlange, poleFlanges, NativePoleFlange)
COLL(FlangeGusset, flangeGussets, NativeFlangeGusset)
COLL(HoleInShell, holesInShell, NativeHoleInShell)
COLL(Reinforcing, reinforcings, NativeReinforcing)
COLL(G_WeldLines, weldLines, NativeG_WeldLines)
COLL(G_WeldGroup, weldGroups, NativeG_WeldGroup)
COLL(GuyGeometry, guys, NativeGuyCable)
COLL(DesOutrigger, outriggers, NativeOutrigger)
COLL(Shrouds, shrouds, NativeShroud)
COLL(LaddersOff, laddersOff, NativeLadderGeometryOffset)
COLL(TxLinesOff, txLinesOff, NativeTxLineOffset)
COLL(OtherMountingsOff, otherMountingsOff, NativeDiscreteAppOffset)
COLL(MicrowaveAntennasOff, microwaveAntennasOff, NativeMicrowaveAntennaOffset)
COLL(PanelAntennasOff, panelAntennasOff, NativeAntennaOffset)
COLL(AntennaMountsOff, antennaMountsOff, NativeAntennaMountOffset)
// Materials: types and properties are kept as written (two lists, each in write order) and share one count;
// the C# reads property i for i < G_MaterialSize(), so the count covers the longer list.
EXPORT int32_t CALL G_MaterialSize() {
    NEED_OBJ;
    size_t n = g->materialTypes.v.size(), m = g->materialProps.v.size();
    return static_cast<int32_t>(n > m ? n : m);
}
EXPORT int32_t CALL G_MaterialTypeAt(int32_t i, NativeG_MaterialType* rec) { return at(&LodRW::materialTypes, i, rec); }
EXPORT int32_t CALL G_MaterialPropertyAt(int32_t i, NativeG_MaterialProperty* rec) { return at(&LodRW::materialProps, i, rec); }

// ---------------------------------------------------------------- 3.5 collection write
EXPORT int32_t CALL WriteMastGeometry(float telev, float belev, float bfw, float tfw, float tph, const char* type, int32_t lc,
                                      int32_t sd, int32_t /*pc*/, const char* ptype, float /*anl_bfw*/, float /*anl_tfw*/) {
    ADD(mastGeometry);
    r->topelev = telev; r->botelev = belev; r->fwbot = bfw; r->fwtop = tfw; r->ph = tph; r->nleg = lc; r->sub = sd;
    put(r->ptype, ptype);  // 1-letter panel code
    put(r->pltype, type);  // full panel type name (e.g. "XS", up to 6 chars); MappingExtensions reads it before ptype
    return OK;
}
EXPORT int32_t CALL WriteMastMaterials(float telev, float belev, int32_t leg, int32_t diag, int32_t hor, int32_t brac,
                                       int32_t subd, int32_t subh, int32_t gus, int16_t leg_ref, int16_t diag_ref,
                                       int16_t hor_ref, int16_t brac_ref, int16_t subd_ref, int16_t subh_ref, int16_t gus_ref) {
    ADD(mastMaterials);
    r->topelev = telev; r->botelev = belev; r->mat_leg = leg; r->mat_diag = diag; r->mat_hor = hor; r->mat_brace = brac;
    r->mat_sub_diag = subd; r->mat_sub_hor = subh; r->mat_gusset = gus; r->leg_ref = leg_ref; r->diag_ref = diag_ref;
    r->hor_ref = hor_ref; r->brace_ref = brac_ref; r->subdiag_ref = subd_ref; r->subhor_ref = subh_ref; r->gusset_ref = gus_ref;
    return OK;
}
EXPORT int32_t CALL G_WriteMaterialType(int32_t id, const char* shape, int32_t ec, float orient, float height, float width,
                                        float web, float flange, float cornerrad, float project_area, float project_orient) {
    ADD(materialTypes);
    r->id = id; put(r->shape, shape); r->ec = ec; r->orient = orient; r->height = height; r->width = width; r->web = web;
    r->flange = flange; r->cornerrad = cornerrad; r->project_area = project_area; r->project_orient = project_orient;
    return OK;
}
EXPORT int32_t CALL G_WriteMaterialProperty(int32_t id, float elastic, float unit_weight, float fu, float fy, float temp_coef) {
    ADD(materialProps);
    r->id = id; r->elastic = elastic; r->unit_weight = unit_weight; r->fu = fu; r->fy = fy; r->temp_coef = temp_coef;
    return OK;
}
EXPORT int32_t CALL WriteTowerComponents(int32_t id, int32_t matid, float lengthoff, float lengthcomp, const char* flange,
                                         const char* leftid, const char* crossoverid, const char* rightid, float stitch,
                                         const char* leftspliceid, const char* rightspliceid) {
    ADD(towerComponents);
    r->id = id; r->mattype = matid; r->lengthoff = lengthoff; r->lengthcomp = lengthcomp; r->stitchspacing = stitch;
    put(r->flange, flange); put(r->leftendid, leftid); put(r->crossoverid, crossoverid); put(r->rightendid, rightid);
    put(r->leftspliceid, leftspliceid); put(r->rightspliceid, rightspliceid);
    return OK;
}
EXPORT int32_t CALL WriteLadder(float belev, float telev, float width, float step, float dist, float azim, float disttop,
                                float azimtop, float orient, int32_t mrail, int32_t mrung, int32_t msafer) {
    ADD(ladders);
    r->botelev = belev; r->topelev = telev; r->width = width; r->step = step; r->distance = dist; r->azimuth = azim;
    r->disttop = disttop; r->azimtop = azimtop; r->orientation = orient; r->rail = mrail; r->rung = mrung; r->safety_rail = msafer;
    return OK;
}
EXPORT int32_t CALL WriteTxLine(const char* ltype, float belev, float telev, int16_t nline, float distbot, float azimbot,
                                float disttop, float azimtop, float orient, float cc, int16_t wmult) {
    ADD(txLines);
    put(r->type, ltype); r->botelev = belev; r->topelev = telev; r->no_of_lines = nline; r->distance = distbot;
    r->azimuth = azimbot; r->disttop = disttop; r->azimtop = azimtop; r->orientation = orient; r->spacing = cc; r->wt = wmult;
    return OK;
}
EXPORT int32_t CALL WriteTxLineCluster(int32_t Id, const char* ltype, int32_t cir_nlines, float cir_radius, int32_t recn_nlines,
                                       float recn_spacing, int32_t rect_nlines, float rect_spacing) {
    ADD(txLinesCluster);
    r->id = Id; put(r->type, ltype); r->cir_numoflines = cir_nlines; r->cir_radius = cir_radius;
    r->rec_nor_numoflines = recn_nlines; r->rec_nor_spacing = recn_spacing;
    r->rec_tan_numoflines = rect_nlines; r->rec_tan_spacing = rect_spacing;
    return OK;
}
EXPORT int32_t CALL WriteOtherMounting(float elev, int32_t matn, int32_t elemc, float length, float dist, float azim,
                                       float horient, float vorient, int16_t groupid, int16_t hide_it, int32_t /*tableref*/,
                                       float /*drawelev*/, float /*drawazim*/, float /*drawrad*/, float roll,
                                       int16_t /*pipetype*/, int16_t /*pipeid*/, int16_t /*mntid*/, float Ka, const char* mattype) {
    ADD(otherMountings);
    r->elevation = elev; r->member_type = matn; r->num_members = elemc; r->length = length; r->distance = dist;
    r->azimuth = azim; r->hor_orientation = horient; r->ver_orientation = vorient; r->roll_orientation = roll;
    r->group_id = groupid; r->hide_it = hide_it; r->Ka = Ka; put(r->materialtype, mattype);
    return OK;
}
EXPORT int32_t CALL WriteAntenna(const char* type, float elev, float azim, float size, float radius, float orient, float shild) {
    ADD(microwaveAntennas);
    put(r->type, type); r->elevation = elev; r->azimuth = azim; r->size = size; r->locdistance = radius;
    r->locazimuth = orient; r->shield = shild;
    return OK;
}
template <class T> static void setAntenna(T* r, float elev, float dist, float azim, float hor, float vert, float roll,
                                          int16_t antid, int16_t mntid, int16_t mntpipeid, float Ka, const char* type) {
    r->elev = elev; r->dist = dist; r->azim = azim; r->hor = hor; r->vert = vert; r->roll = roll;
    r->antid = antid; r->mntid = mntid; r->mntpipeid = mntpipeid; r->Ka = Ka; put(r->name, type);
}
EXPORT int32_t CALL WritePanelAntenna(float elev, float dist, float azim, float hor, float vert, float roll, int32_t groupid,
                                      int16_t antid, int16_t mntid, int16_t mntpipeid, float Ka, const char* type) {
    ADD(panelAntennas);
    setAntenna(r, elev, dist, azim, hor, vert, roll, antid, mntid, mntpipeid, Ka, type);
    r->groupid = groupid;
    return OK;
}
EXPORT int32_t CALL WriteAntennaMount(float elev, float dist, float azim, float hor, float vert, float roll, int32_t dagroupid,
                                      int16_t antid, int16_t mntid, int16_t mntpipeid, float Ka, const char* type) {
    ADD(antennaMounts);
    setAntenna(r, elev, dist, azim, hor, vert, roll, antid, mntid, mntpipeid, Ka, type);
    r->dagroupid = dagroupid;
    return OK;
}
EXPORT int32_t CALL WritePoleSection(const char* name, int32_t csides, float length, float diambot, float diamtop,
                                     float thickness, int32_t id, int32_t ftypebot, int32_t ftypetop, int32_t fwtypebot,
                                     int32_t fwtypetop) {
    ADD(poleSections);
    put(r->sectionname, name); r->csides = csides; r->length = length; r->diambot = diambot; r->diamtop = diamtop;
    r->thickness = thickness; r->id = id; r->ftypebot = ftypebot; r->ftypetop = ftypetop; r->fwtypebot = fwtypebot;
    r->fwtypetop = fwtypetop;
    return OK;
}
EXPORT int32_t CALL WritePoleAssembly(const char* secname, float elvbase, int32_t boltnum, const char* bolttype, float boltdiam,
                                      float boltstrength, int16_t threads, float tensilearea) {
    ADD(poleAssemblies);
    put(r->secname, secname); r->elvbase = elvbase; r->boltnum = boltnum; put(r->bolttype, bolttype); r->boltdiam = boltdiam;
    r->boltstrength = boltstrength; r->threads = threads; r->tensilearea = tensilearea;
    return OK;
}
EXPORT int32_t CALL WritePoleFlange(int32_t id, float outdiam, float indiam, float theckness, float recess, int32_t mattype,
                                    int32_t boltnum, float holediam, float radius, float startazim, int32_t gussetid,
                                    int32_t gussetnum, float gussetatartazim) {
    ADD(poleFlanges);
    r->id = id; r->outdiam = outdiam; r->indiam = indiam; r->thickness = theckness; r->recess = recess; r->mattype = mattype;
    r->boltnum = boltnum; r->holediam = holediam; r->radius = radius; r->startazim = startazim; r->gussetid = gussetid;
    r->gussetnum = gussetnum; r->gussetstartazim = gussetatartazim;
    return OK;
}
EXPORT int32_t CALL WriteFlangeGusset(int32_t gasset_id, float copestophor, float copestopver, float copesbothor,
                                      float copesbotver, int32_t weldspole, int32_t weldsflange, int32_t matertype) {
    ADD(flangeGussets);
    r->gasset_id = gasset_id; r->copestophor = copestophor; r->copestopver = copestopver; r->copesbothor = copesbothor;
    r->copesbotver = copesbotver; r->weldspole = weldspole; r->weldsflange = weldsflange; r->matertype = matertype;
    return OK;
}
EXPORT int32_t CALL WriteHoleInShell(const char* secname, float dist, float azim, float width, float height, int32_t shape,
                                     float radius, int32_t id) {
    ADD(holesInShell);
    put(r->secname, secname); r->dist = dist; r->azim = azim; r->width = width; r->height = height; r->shape = shape;
    r->radius = radius; r->id = id;
    return OK;
}
EXPORT int32_t CALL WriteReinforcing(int32_t id, int32_t vmaterial, int32_t vweld, float vnorm, float vtang, int32_t hmaterial,
                                     int32_t hweld, float hnorm, float htang) {
    ADD(reinforcings);
    r->id = id; r->vmaterial = vmaterial; r->vweld = vweld; r->vnorm = vnorm; r->vtang = vtang; r->hmaterial = hmaterial;
    r->hweld = hweld; r->hnorm = hnorm; r->htang = htang;
    return OK;
}
EXPORT int32_t CALL G_WriteWeldLines(int32_t id, const char* type, float size, float length, float pitch, float strength) {
    ADD(weldLines);
    r->id = id; put(r->type, type); r->size = size; r->length = length; r->pitch = pitch; r->strength = strength;
    return OK;
}
EXPORT int32_t CALL G_WriteWeldGroup(int32_t g_id, int32_t l_id, float gage_dist, float end_dist, float rotat, float length,
                                     int16_t ns, int16_t fs, int16_t around, int16_t br_matid, int16_t br_wldbot, int16_t br_wldtop) {
    ADD(weldGroups);
    r->g_id = g_id; r->l_id = l_id; r->gage_dist = gage_dist; r->end_dist = end_dist; r->rotat = rotat; r->length = length;
    r->ns = ns; r->fs = fs; r->around = around; r->br_matid = br_matid; r->br_wldbot = br_wldbot; r->br_wldtop = br_wldtop;
    return OK;
}
EXPORT int32_t CALL WriteGuy(float elev, float azim, const char* type, float diam, float hight, float radius, float attradius,
                             float attazim, float tension, int32_t repeat, float angguy, float angatt) {
    ADD(guys);
    r->elevation = elev; r->azimuth = azim; put(r->type, type); r->diameter = diam; r->hight = hight; r->radius = radius;
    r->attach_radius = attradius; r->attazh_azimuth = attazim; r->tension = tension; r->repeat = repeat;
    r->ang_guy = angguy; r->ang_attach = angatt;
    return OK;
}
EXPORT int32_t CALL WriteDesOutrigger(float guyelev, float mast_top_elev, float mast_bot_elev, int32_t id_mat_upper,
                                      int32_t id_mat_lower, int32_t type) {
    ADD(outriggers);
    r->guyelev = guyelev; r->mast_top_elev = mast_top_elev; r->mast_bot_elev = mast_bot_elev;
    r->id_mat_upper = id_mat_upper; r->id_mat_lower = id_mat_lower; r->type = type;
    return OK;
}
EXPORT int32_t CALL WriteShroud(float belev, float telev, int32_t matid, int32_t sides, float diam, float thick, float orient,
                                float dragfact) {
    ADD(shrouds);
    r->elevbot = belev; r->elevtop = telev; r->matid = matid; r->nosides = sides; r->diam = diam; r->thickness = thick;
    r->orient = orient; r->dragfact = dragfact;
    return OK;
}
EXPORT int32_t CALL WriteLadderOffset(int32_t group, float elev, float width, float step, float faceazim, float faceoffset,
                                      float legazim, float legoffset, float orient, int32_t mrail, int32_t mrung, int32_t msafer) {
    ADD(laddersOff);
    r->group = group; r->elev = elev; r->width = width; r->step = step; r->faceazim = faceazim; r->faceoffset = faceoffset;
    r->legazim = legazim; r->legoffset = legoffset; r->orientation = orient; r->rail = mrail; r->rung = mrung;
    r->safety_rail = msafer;
    return OK;
}
EXPORT int32_t CALL WriteTxLineOffset(const char* ltype, float elev, float cc, int16_t nline, int16_t wmult, float faceazim,
                                      float faceoff, float legazim, float legoff, float orient, int32_t group) {
    ADD(txLinesOff);
    put(r->type, ltype); r->elev = elev; r->spacing = cc; r->no_of_lines = nline; r->wt = wmult; r->faceazim = faceazim;
    r->faceoffset = faceoff; r->legazim = legazim; r->legoffset = legoff; r->orientation = orient; r->group = group;
    return OK;
}
EXPORT int32_t CALL WriteDiscreAppOffset(float elev, int32_t matn, int32_t elemc, float length, float faceazim, float faceoffset,
                                         float legazim, float legoffset, float horient, float vorient, int32_t groupid,
                                         float roll, float Ka, const char* mattype) {
    ADD(otherMountingsOff);
    r->elevation = elev; r->member_type = matn; r->num_members = elemc; r->length = length; r->faceazim = faceazim;
    r->faceoffset = faceoffset; r->legazim = legazim; r->legoffset = legoffset; r->hor_orientation = horient;
    r->ver_orientation = vorient; r->group_id = groupid; r->roll_orientation = roll; r->Ka = Ka; put(r->materialtype, mattype);
    return OK;
}
EXPORT int32_t CALL WriteMicrowaveAntennaOffset(const char* type, float elev, float azim, float size, float faceazim,
                                                float faceoffset, float legazim, float legoffset, float shild) {
    ADD(microwaveAntennasOff);
    put(r->type, type); r->elevation = elev; r->orientation = azim; r->size = size; r->faceazim = faceazim;
    r->faceoffset = faceoffset; r->legazim = legazim; r->legoffset = legoffset; r->shielding = shild;
    return OK;
}
static void setAntennaOffset(NativeAntennaOffset* r, float elev, float faceazim, float faceoffset, float legazim, float legoffset,
                             float hor, float vert, float roll, int16_t antid, int16_t mntid, int16_t mntpipeid, float Ka,
                             const char* type) {
    r->elevation = elev; r->faceazim = faceazim; r->faceoffset = faceoffset; r->legazim = legazim; r->legoffset = legoffset;
    r->hor = hor; r->vert = vert; r->roll = roll; r->antid = antid; r->mntid = mntid; r->mntpipeid = mntpipeid; r->Ka = Ka;
    put(r->name, type);
}
EXPORT int32_t CALL WritePanelAntennaOffset(float elev, float faceazim, float faceoffset, float legazim, float legoffset,
                                            float hor, float vert, float roll, int16_t antid, int16_t mntid, int16_t mntpipeid,
                                            float Ka, const char* type) {
    ADD(panelAntennasOff);
    setAntennaOffset(r, elev, faceazim, faceoffset, legazim, legoffset, hor, vert, roll, antid, mntid, mntpipeid, Ka, type);
    return OK;
}
EXPORT int32_t CALL WriteAntennaMountOffset(float elev, float faceazim, float faceoffset, float legazim, float legoffset,
                                            float hor, float vert, float roll, int16_t antid, int16_t mntid, int16_t mntpipeid,
                                            float Ka, const char* type) {
    ADD(antennaMountsOff);
    setAntennaOffset(r, elev, faceazim, faceoffset, legazim, legoffset, hor, vert, roll, antid, mntid, mntpipeid, Ka, type);
    return OK;
}
