/*
 * Declares P/Invoke entry points into the native Lodrwc.dll library, which reads and writes the
 * record groups of a lod file. Every call uses the stdcall convention and returns an int, except
 * SetDataValidate. No call carries a handle, so each one acts on a single object kept inside the
 * DLL: createCLodRW sets it up, DeleteObj releases it, and the other calls act on whatever that
 * object holds. Reading follows the same steps for each group: a Read call loads the group, a Size
 * call reports how many records it holds, and an At call copies one record, chosen by zero-based
 * index, into a caller-supplied struct. Writing goes the other way, with one Write call per record
 * that passes every field by value.
 */
using System.ComponentModel.Design.Serialization;
using System.Runtime.InteropServices;
using System.Text;
using System.Xml.Serialization;

namespace LANNENIA.DataAccess.Binary.Native
{
    /// <summary>
    /// The class holds only two constants on the managed side. All state lives in the DLL, so every
    /// caller in the process, on any thread, shares the one native object, and this class adds no
    /// locking around it.
    /// </summary>
    public static class LodRWNative
    {
        /// <summary>
        /// The runtime resolves this name through its DLL search at the first call to any method
        /// here, not when the class loads. A missing library therefore surfaces as
        /// DllNotFoundException, and a misspelled export as EntryPointNotFoundException, only at
        /// that call.
        /// </summary>
        private const string DllName = "Lodrwc.dll";
        /// <summary>
        /// Holds -999, a return value that callers can test for. Because it is negative, it can
        /// never be confused with a record count from a Size call.
        /// </summary>
        private const int ERR_OBJDOESNTEXIST = -999; //Read lod file before using this method

        /// <summary>
        /// Takes thirteen positional arguments that must match the native signature in order and
        /// width: seven ANSI strings (LodPath through Units, plus ProjUnits), four bools marshaled
        /// as single bytes, and two 16-bit shorts for Standard and TowerType. Many neighbouring
        /// arguments share a type, so swapping two of them compiles cleanly and goes wrong only at
        /// run time.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        public static extern int createCLodRW([MarshalAs(UnmanagedType.LPStr)] string LodPath, [MarshalAs(UnmanagedType.LPStr)] string ProgramDataPath, [MarshalAs(UnmanagedType.LPStr)] string TxDbPath, [MarshalAs(UnmanagedType.LPStr)] string GuyDbPath, [MarshalAs(UnmanagedType.LPStr)] string AppPath,
            [MarshalAs(UnmanagedType.LPStr)] string Units, [MarshalAs(UnmanagedType.U1)] bool ForRead, short Standard,
            short TowerType, [MarshalAs(UnmanagedType.U1)] bool fComment, [MarshalAs(UnmanagedType.LPStr)] string ProjUnits,
            [MarshalAs(UnmanagedType.U1)] bool SortData, [MarshalAs(UnmanagedType.U1)] bool isKeepData);
        /// <summary>
        /// Pairs with createCLodRW. Calling it in a finally block keeps the native object from
        /// outliving a read or write that throws partway through.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        public static extern int DeleteObj();
        /// <summary>
        /// It takes no arguments and returns an int, so the status it reports comes from state
        /// inside the DLL, not from anything passed here.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        public static extern int GetConstructorReturnCode();
        /// <summary>
        /// Both outputs are 16-bit shorts passed by reference, the same type as the Standard and
        /// TowerType arguments of createCLodRW, so values read here can be passed back unchanged.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        public static extern int ReadStdTT(ref short standard, ref short towerType);

        /// <summary>
        /// The read side yields a 32-bit int, but WriteOtherMountingFormat takes a short, so a
        /// value copied from here to there must fit in -32768..32767. For example, 1 round-trips
        /// unchanged, while 70000 needs a cast and arrives as 4464.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        public static extern int ReadOtherMountingFormat(ref int flag);

        /// <summary>
        /// ref passes the address of the caller's float, so the DLL writes the result straight into
        /// that variable. The int return value is a separate status and is not the azimuth.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        public static extern int ReadTrueTowerAzim(ref float towerAzimuth);

        /// <summary>
        /// Both coordinates come back as single-precision floats with about seven significant
        /// digits. A latitude such as 45.1234567 is therefore held only to about five decimal
        /// places.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        public static extern int ReadlatitLongit(ref float latitude, ref float longitude);
        /// <summary>
        /// The StringBuilder is marshaled as an ANSI char buffer that the DLL fills in place. No
        /// length is passed with it, so the caller must create it with enough Capacity for the
        /// longest title before the call and read ToString() afterwards.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        public static extern int ReadProjectTitle(StringBuilder title);
        /// <summary>
        /// The same buffer rule as ReadProjectTitle applies: set the capacity first, because the
        /// native side cannot see how large the buffer is.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        public static extern int ReadUnits(StringBuilder units);

        /// <summary>
        /// Fills an int by reference. The version and the call's status are two separate values.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        public static extern int ReadFileVersion(ref int version);
        /// <summary>
        /// The parameter name differs from the read side's towerAzimuth, but only position and type
        /// cross into the DLL, so names on either side carry no meaning there.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        public static extern int WriteTrueTowerAzim(float trueazim);
        /// <summary>
        /// Latitude comes first and longitude second, the same order as ReadlatitLongit. Both are
        /// floats, so swapping them compiles and stores the coordinates reversed.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        public static extern int WriteLatitLongit(float latitude, float longitude);
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        public static extern int WriteOtherMountingFormat(short flag);
        /// <summary>
        /// Unlike every other bool here, this one has no MarshalAs attribute, so the default rule
        /// applies and it is passed as a 4-byte Win32 BOOL, not a single byte. The method returns
        /// void, so there is no status to check.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        public static extern void SetDataValidate(bool isWiriteErrors);

        //Methods for reading lad data
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        public static extern int ReadLod();
        /// <summary>
        /// The text goes out as a null-terminated ANSI string in the system code page. Characters
        /// outside that code page are replaced during conversion, so some non-Latin text may not
        /// arrive intact.
        /// </summary>
        [DllImport(DllName, CallingConvention=CallingConvention.StdCall)]
        public static extern int WriteComment([MarshalAs(UnmanagedType.LPStr)] string Comment);

        /// <summary>
        /// It takes no arguments, so whatever it writes must come from state the DLL already holds.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        public static extern int WriteRecordComment();

        /// <summary>
        /// This is the first of the three ladder calls: load the ladder records, then use
        /// LaddersSize and LaddersAt to copy them out one by one.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        public static extern int ReadLadders();

        /// <summary>
        /// The count bounds LaddersAt. With a size of 3, the valid indexes are 0, 1 and 2, so a
        /// loop runs i from 0 while i &lt; 3.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        public static extern int LaddersSize();

        //index correcpond to vector of ladders stored in C++ object Indexing start from 0
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        public static extern int LaddersAt(int index, ref NativeLadderGeometry ladderStruct);

        /// <summary>
        /// Takes twelve positional values: nine floats for elevations, width, step, position and
        /// orientation, then three ints named mrail, mrung and msafer. The bottom elevation comes
        /// before the top here, the reverse of WriteMastGeometry, so check mapping code against
        /// each signature and do not copy it between them.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        public static extern int WriteLadder(float belev, float telev, float width, float step, float dist, float azim,
            float disttop, float azimtop, float orient, int mrail, int mrung, int msafer);

        /// <summary>
        /// Loads the microwave antenna group. As with ladders, call MicrowaveAntennasSize next and
        /// copy each record out with MicrowaveAntennasAt.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        public static extern int ReadMicrowaveAntennas();
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        public static extern int MicrowaveAntennasSize();
        /// <summary>
        /// The struct goes by reference, so the DLL writes into the caller's instance. Its managed
        /// layout must match the native layout field for field, or values land in the wrong members
        /// without any error.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        public static extern int MicrowaveAntennasAt(int index, ref NativeMicrowaveAntenna mgStruct);

        /// <summary>
        /// The type string comes before six floats. It is marshaled to a temporary ANSI copy that
        /// lasts only for this call.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        public static extern int WriteAntenna([MarshalAs(UnmanagedType.LPStr)] string type, float elev, float azim, float size,
            float radius, float orient, float shild);

        /// <summary>
        /// Loads the mast geometry records that MastGeometrySize counts and MastGeometryAt copies
        /// out.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        public static extern int ReadMastGeometry();
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        public static extern int MastGeometrySize();
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        public static extern int MastGeometryAt(int index, ref NativeMastGeometry mgStruct);

        /// <summary>
        /// Takes twelve arguments: five floats beginning with the top elevation and then the
        /// bottom, the type string, three ints, the ptype string, and two more floats. Argument
        /// order is the only link to the native fields.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        public static extern int WriteMastGeometry(float telev, float belev, float bfw, float tfw, float tph,
            [MarshalAs(UnmanagedType.LPStr)] string type, int lc, int sd, int pc, [MarshalAs(UnmanagedType.LPStr)] string ptype, float anl_bfw,
            float anl_tfw);

        /// <summary>
        /// Loads the mast material records. Each one is read into a NativePanelProperty struct
        /// through MastMaterialsAt.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        public static extern int ReadMastMaterials();
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        public static extern int MastMaterialsSize();
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        public static extern int MastMaterialsAt(int index, ref NativePanelProperty ppStruct);

        /// <summary>
        /// Seven ints (leg, diag, hor, brac, subd, subh, gus) are followed by seven shorts in the
        /// same order with a _ref suffix. Keep the two runs aligned, because an int slot and a
        /// short slot are both integral and a shifted value still compiles.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        public static extern int WriteMastMaterials(float telev, float belev, int leg, int diag, int hor, int brac,
            int subd, int subh, int gus, short leg_ref, short diag_ref, short hor_ref, short brac_ref,
            short subd_ref, short subh_ref, short gus_ref);

        /// <summary>
        /// One read call and one size call serve two per-index accessors, G_MaterialTypeAt and
        /// G_MaterialPropertyAt, so one count bounds both. With a size of 2, both accept indexes 0
        /// and 1.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        public static extern int G_ReadMaterial();
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        public static extern int G_MaterialSize();
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        public static extern int G_MaterialTypeAt(int index, ref NativeG_MaterialType mtStruct);
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        public static extern int G_MaterialPropertyAt(int index, ref NativeG_MaterialProperty mpStruct);

        /// <summary>
        /// Both this method and G_WriteMaterialProperty take an int id as their first argument. The
        /// DLL receives that number as the only value common to the two calls.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        public static extern int G_WriteMaterialType(int id, [MarshalAs(UnmanagedType.LPStr)] string shape, int ec, float orient, float height,
            float width, float web, float flange, float cornerrad, float project_area, float project_orient);

        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        public static extern int G_WriteMaterialProperty(int id, float elastic, float unit_weight, float fu, float fy, float temp_coef);

        //Read TowerComponents data
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        public static extern int ReadTowerComponents();
        /// <summary>
        /// Returns the number of tower component records available to TowerComponentsAt after
        /// ReadTowerComponents.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        public static extern int TowerComponentsSize();
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        public static extern int TowerComponentsAt(int index, ref NativeTowerComponent tcStruct);

        /// <summary>
        /// Six of its eleven arguments are strings: flange and the left, crossover, right and
        /// splice ids. Each is converted to an ANSI copy that is freed when the call returns, so
        /// the DLL cannot hold on to the pointer.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        public static extern int WriteTowerComponents(int id, int matid, float lengthoff, float lengthcomp, [MarshalAs(UnmanagedType.LPStr)] string flange,
            [MarshalAs(UnmanagedType.LPStr)] string leftid, [MarshalAs(UnmanagedType.LPStr)] string crossoverid,
            [MarshalAs(UnmanagedType.LPStr)] string rightid, float stitch, [MarshalAs(UnmanagedType.LPStr)] string leftspliceid, [MarshalAs(UnmanagedType.LPStr)] string rightspliceid);

        /// <summary>
        /// Loads the transmission line group that TxLinesSize counts and TxLinesAt copies out.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        public static extern int ReadTxLines();
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        public static extern int TxLinesSize();
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        public static extern int TxLinesAt(int index, ref NativeTxLine txStruct);

        /// <summary>
        /// nline and wmult are 16-bit shorts, so values above 32767 cannot be passed. The remaining
        /// numeric arguments are floats.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        public static extern int WriteTxLine([MarshalAs(UnmanagedType.LPStr)] string ltype, float belev, float telev, short nline,
            float distbot, float azimbot, float disttop, float azimtop, float orient, float cc, short wmult);

        /// <summary>
        /// Loads the line clusters. They are read into NativeTxLineCluster structs, separate from
        /// the plain line records.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        public static extern int ReadTxLinesCluster();
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        public static extern int TxLinesClusterSize();
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        public static extern int TxLinesClusterAt(int index, ref NativeTxLineCluster txStruct);

        /// <summary>
        /// After Id and the line type come three count-and-dimension pairs: cir_nlines with
        /// cir_radius, recn_nlines with recn_spacing, and rect_nlines with rect_spacing. Each count
        /// is an int and each dimension a float.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        public static extern int WriteTxLineCluster(int Id, [MarshalAs(UnmanagedType.LPStr)] string ltype, int cir_nlines, float cir_radius, int recn_nlines, float recn_spacing, int rect_nlines, float rect_spacing);

        //Read OtherMountings data
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        public static extern int ReadOtherMountings();
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        public static extern int OtherMountingsSize();
        /// <summary>
        /// Copies one mounting record by zero-based index into a NativeMount struct.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        public static extern int OtherMountingsAt(int index, ref NativeMount mStruct);

        /// <summary>
        /// Takes twenty arguments that interleave floats, ints and shorts, ending with the float Ka
        /// and the mattype string. Every slot's width must match the native signature, because
        /// passing a short where an int is expected shifts all later arguments on the stack.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        public static extern int WriteOtherMounting(float elev, int matn, int elemc, float length, float dist, float azim,
            float horient, float vorient, short groupid, short hide_it, int tableref, float drawelev, float drawazim,
            float drawrad, float roll, short pipetype, short pipeid, short mntid, float Ka, [MarshalAs(UnmanagedType.LPStr)] string mattype);

        //Read PanelAntennas data
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        public static extern int ReadPanelAntennas();
        /// <summary>
        /// Reports how many panel antenna records were loaded by ReadPanelAntennas.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        public static extern int PanelAntennasSize();
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        public static extern int PanelAntennasAt(int index, ref NativeAntenna antStruct);

        /// <summary>
        /// Has the same twelve-argument shape as WriteAntennaMount; the two differ only in entry
        /// point and in the name of the int group argument. Passing a record to the wrong one
        /// compiles without complaint.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        public static extern int WritePanelAntenna(float elev, float dist, float azim, float hor, float vert, float roll,
            int groupid, short antid, short mntid, short mntpipeid, float Ka, [MarshalAs(UnmanagedType.LPStr)] string type);

        //Read AntennaMounts data
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        public static extern int ReadAntennaMounts();
        /// <summary>
        /// Returns the mount count that bounds AntennaMountsAt.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        public static extern int AntennaMountsSize();
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        public static extern int AntennaMountsAt(int index, ref NativeAntennaMount mntStruct);

        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        public static extern int WriteAntennaMount(float elev, float dist, float azim, float hor, float vert, float roll,
            int dagroupid, short antid, short mntid, short mntpipeid, float Ka, [MarshalAs(UnmanagedType.LPStr)] string type);

        //Read sections of Pole
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        public static extern int PoleSectionSize();
        /// <summary>
        /// Pole sections, like the assembly and flange groups below, are reached through a Size and
        /// At pair declared here without a Read call of their own.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        public static extern int PoleSectionAt(int index, ref NativePoleSection psStruct);

        /// <summary>
        /// Takes eleven arguments: the name string, an int side count, four floats, and five ints
        /// beginning with id.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        public static extern int WritePoleSection([MarshalAs(UnmanagedType.LPStr)] string name, int csides, float length, float diambot,
            float diamtop, float thickness, int id, int ftypebot, int ftypetop, int fwtypebot, int fwtypetop);

        //Read assemblies of pole
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        public static extern int PoleAssemblySize();
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        public static extern int PoleAssemblyAt(int index, ref NativePoleAssembly paStruct);

        /// <summary>
        /// threads is a 16-bit short. The other numeric values are floats, apart from the int
        /// boltnum.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        public static extern int WritePoleAssembly([MarshalAs(UnmanagedType.LPStr)] string secname, float elvbase, int boltnum,
            [MarshalAs(UnmanagedType.LPStr)] string bolttype, float boltdiam, float boltstrength, short threads, float tensilearea);

        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        public static extern int PoleFlangeSize();
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        public static extern int PoleFlangeAt(int index, ref NativePoleFlange pfStruct);

        /// <summary>
        /// Takes thirteen arguments, mixing ints for ids, counts and material type with floats for
        /// the dimensions and azimuths.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        public static extern int WritePoleFlange(int id, float outdiam, float indiam, float theckness, float recess, int mattype,
            int boltnum, float holediam, float radius, float startazim, int gussetid, int gussetnum, float gussetatartazim);

        //Read flange gusset data
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        public static extern int ReadFlangeGusset();
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        public static extern int FlangeGussetSize();
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        public static extern int FlangeGussetAt(int index, ref NativeFlangeGusset fgStruct);

        /// <summary>
        /// Loads nothing; it writes one gusset record whose first argument is the gusset id.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        public static extern int WriteFlangeGusset(int gasset_id, float copestophor, float copestopver, float copesbothor,
            float copesbotver, int weldspole, int weldsflange, int matertype);

        //Read holes in shell
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        public static extern int ReadHoleInShell();
        /// <summary>
        /// Counts the shell hole records loaded by ReadHoleInShell.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        public static extern int HoleInShellSize();
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        public static extern int HoleInShellAt(int index, ref NativeHoleInShell hsStruct);

        /// <summary>
        /// shape is an int code and radius a float. id comes last here, not first as in several
        /// other Write calls.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        public static extern int WriteHoleInShell([MarshalAs(UnmanagedType.LPStr)] string secname, float dist,
            float azim, float width, float height, int shape, float radius, int id);

        //Reinforcing
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        public static extern int ReadReinforcing();
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        public static extern int ReinforcingSize();
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        public static extern int ReinforcingAt(int index, ref NativeReinforcing rStruct);

        /// <summary>
        /// After id come two parallel runs of four values: vmaterial, vweld, vnorm, vtang, then
        /// hmaterial, hweld, hnorm, htang. Each run is int, int, float, float.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        public static extern int WriteReinforcing(int id, int vmaterial, int vweld, float vnorm, float vtang, int hmaterial,
            int hweld, float hnorm, float htang);

        //WeldLines
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        public static extern int G_ReadWeldLines();
        /// <summary>
        /// Returns the number of weld line records that G_WeldLinesAt accepts, counting from index
        /// 0.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        public static extern int G_WeldLinesSize();
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        public static extern int G_WeldLinesAt(int index, ref NativeG_WeldLines wlStruct);

        /// <summary>
        /// The weld type string sits between id and four floats. It is converted to ANSI for this
        /// call only.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        public static extern int G_WriteWeldLines(int id, [MarshalAs(UnmanagedType.LPStr)] string type, float size, float length,
            float pitch, float strength);

        //WeldGroup
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        public static extern int G_ReadWeldGroup();
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        public static extern int G_WeldGroupSize();
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        public static extern int G_WeldGroupAt(int index, ref NativeG_WeldGroup wgStruct);

        /// <summary>
        /// Takes two int ids, four floats and then six shorts. Only shorts follow the floats, so
        /// the last six values must each fit in 16 bits.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        public static extern int G_WriteWeldGroup(int g_id, int l_id, float gage_dist, float end_dist, float rotat, float length,
            short ns, short fs, short around, short br_matid, short br_wldbot, short br_wldtop);

        //Guy geometries
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        public static extern int ReadGuyGeometry();
        [DllImport(DllName, CallingConvention=CallingConvention.StdCall)]
        public static extern int GuyGeometrySize();
        /// <summary>
        /// Only the struct type decides what the DLL writes. The parameter name txStruct has no
        /// effect on marshaling.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        public static extern int GuyGeometryAt(int index, ref NativeGuyCable txStruct);

        /// <summary>
        /// Takes twelve arguments, with the type string third. repeat is the only int; all other
        /// numeric values are floats.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        public static extern int WriteGuy(float elev, float azim, [MarshalAs(UnmanagedType.LPStr)] string type, float diam, float hight, float radius,
            float attradius, float attazim, float tension, int repeat, float angguy, float angatt);

        //Des Outrigger
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        public static extern int ReadDesOutrigger();
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        public static extern int DesOutriggerSize();
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        public static extern int DesOutriggerAt(int index, ref NativeOutrigger txStruct);

        /// <summary>
        /// The three elevations come first, then two material ids and a type, all ints.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        public static extern int WriteDesOutrigger(float guyelev, float mast_top_elev, float mast_bot_elev, int id_mat_upper, int id_mat_lower, int type);

        //Read shrouds
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        public static extern int ReadShrouds();
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        public static extern int ShroudsSize();
        /// <summary>
        /// Copies one shroud record into a NativeShroud struct by zero-based index.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        public static extern int ShroudsAt(int index, ref NativeShroud txStruct);

        /// <summary>
        /// Takes eight arguments: two elevations, two ints for material and sides, then four
        /// floats.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        public static extern int WriteShroud(float belev, float telev, int matid, int sides, float diam, float thick,
            float orient, float dragfact);

        //Meta Data
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        public static extern int WriteProjectTitle([MarshalAs(UnmanagedType.LPStr)] string pname);

        /// <summary>
        /// Takes ten ANSI strings in a fixed order. date_built and date_mod are strings too, so any
        /// date formatting happens in the caller and the DLL receives the text as given.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        public static extern int WriteMetaData([MarshalAs(UnmanagedType.LPStr)] string location, [MarshalAs(UnmanagedType.LPStr)] string location_id, [MarshalAs(UnmanagedType.LPStr)] string owner,
            [MarshalAs(UnmanagedType.LPStr)] string fabricator, [MarshalAs(UnmanagedType.LPStr)] string installer, [MarshalAs(UnmanagedType.LPStr)] string client, [MarshalAs(UnmanagedType.LPStr)] string country,
            [MarshalAs(UnmanagedType.LPStr)] string date_built, [MarshalAs(UnmanagedType.LPStr)] string date_mod, [MarshalAs(UnmanagedType.LPStr)] string comment);

        /// <summary>
        /// Unlike the group readers, the metadata comes back in one call into a single MetaData
        /// struct, with no Size or At step.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        public static extern int ReadMetaData(ref MetaData md);

        //Off Ladder
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        public static extern int ReadLaddersOff();
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        public static extern int LaddersOffSize();
        /// <summary>
        /// Offset ladders are copied into their own struct type, NativeLadderGeometryOffset, kept
        /// apart from the plain ladder records.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        public static extern int LaddersOffAt(int index, ref NativeLadderGeometryOffset ladderStruct);

        /// <summary>
        /// The offset form starts with an int group and a single elevation. It places the ladder by
        /// face azimuth and offset plus leg azimuth and offset, where WriteLadder takes distance
        /// and azimuth at bottom and top.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        public static extern int WriteLadderOffset(int group, float elev,
            float width, float step, float faceazim, float faceoffset, float legazim, float legoffset, float orient,
            int mrail, int mrung, int msafer);

        //Off TxLine
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        public static extern int ReadTxLinesOff();
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        public static extern int TxLinesOffSize();
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        public static extern int TxLinesOffAt(int index, ref NativeTxLineOffset txStruct);

        /// <summary>
        /// Here the int group comes last, whereas WriteLadderOffset takes it first, so the two
        /// offset writers cannot share argument-building code unchanged.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        public static extern int WriteTxLineOffset([MarshalAs(UnmanagedType.LPStr)] string ltype, float elev,
            float cc, short nline, short wmult, float faceazim, float faceoff, float legazim, float legoff, float orient,
            int group);

        //Read OtherMountingsOff data
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        public static extern int ReadOtherMountingsOff();
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        public static extern int OtherMountingsOffSize();
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        public static extern int OtherMountingsOffAt(int index, ref NativeDiscreteAppOffset mStruct);

        /// <summary>
        /// The entry point name is looked up exactly as written, so it must match the export in
        /// Lodrwc.dll character for character. groupid is an int here, while WriteOtherMounting
        /// takes a short.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        public static extern int WriteDiscreAppOffset(float elev, int matn, int elemc, float length, float faceazim, float faceoffset, float legazim, float legoffset,
            float horient, float vorient, int groupid, float roll, float Ka, [MarshalAs(UnmanagedType.LPStr)] string mattype);

        //Read microwave antenna offset
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        public static extern int ReadMicrowaveAntennasOff();
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        public static extern int MicrowaveAntennasOffSize();
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        public static extern int MicrowaveAntennasOffAt(int index, ref NativeMicrowaveAntennaOffset aStruct);

        /// <summary>
        /// After the type string come eight floats: elevation, azimuth, size, the four face and leg
        /// placement values, and the last float, shild.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        public static extern int WriteMicrowaveAntennaOffset([MarshalAs(UnmanagedType.LPStr)] string type, float elev,
            float azim,
            float size,
            float faceazim,
            float faceoffset,
            float legazim,
            float legoffset,
            float shild);

        //Read PanelAntennasOff data
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        public static extern int ReadPanelAntennasOff();
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        public static extern int PanelAntennasOffSize();
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        public static extern int PanelAntennasOffAt(int index, ref NativeAntennaOffset antStruct);

        /// <summary>
        /// Unlike WritePanelAntenna, it has no int group argument; the record starts with the
        /// elevation and the four face and leg placement values.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        public static extern int WritePanelAntennaOffset(float elev, float faceazim, float faceoffset, float legazim, float legoffset,
            float hor, float vert, float roll, short antid, short mntid, short mntpipeid, float Ka, [MarshalAs(UnmanagedType.LPStr)] string type);

        //Read Antenna mounts data
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        public static extern int ReadAntennaMountsOff();
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        public static extern int AntennaMountsOffSize();
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        public static extern int AntennaMountsOffAt(int index, ref NativeAntennaMountOffset mntStruct);

        /// <summary>
        /// Has the same thirteen-argument shape as WritePanelAntennaOffset, so only the entry point
        /// decides which group the record joins.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        public static extern int WriteAntennaMountOffset(float elev, float faceazim, float faceoffset, float legazim, float legoffset,
            float hor, float vert, float roll, short antid, short mntid, short mntpipeid, float Ka, [MarshalAs(UnmanagedType.LPStr)] string type);
    }
}
