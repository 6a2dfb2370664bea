/*
 * These tests check antenna definition files by round trip. Most tests join plain lines with CRLF
 * into a temporary file and encrypt it with AntennaFileEncryptor into name.txt in a chosen folder.
 * They then check that the file validates, that the search finds it, that it decrypts, and that
 * AntennaFileReader reads it in imperial and metric units. TempWorkFolder holds every file made
 * under the temporary path. Folders made under the real built-in antenna path are recorded
 * separately so that Dispose can delete them.
 */
using LANNENIA.Common.Helpers;
using LANNENIA.Core.Enums;
using LANNENIA.Rendering.Common;
using LANNENIA.Rendering.Utilities;

namespace LANNENIA.Tests;

/// <summary>
/// Antenna definition files made with AntennaFileEncryptor and read back the way
/// the 3D view reads them. One test writes under LanneniaPaths' built-in AntennasDB folder and
/// reads LanneniaPaths.Instance, so the class shares the settings collection (not run in parallel).
/// </summary>
[Collection(nameof(SettingsTests))]
public class AntennaFileTests : IDisposable
{
    /// <summary>
    /// The reader splits this header at the comma and trims each part, which gives the definition
    /// "CBZ-TEST" and the type "PANEL".
    /// </summary>
    private const string Header = "CBZ-TEST, PANEL";
    // field 0 is not read; material, vertical, horizontal, thickness, flange, density, elevation,
    // distance, azimuth, horizontal and vertical orientation, length, element type, element id
    private const string Element = "1, steel ,2.00000000000000E+000,4,0.5,1,490,120,24,90,15,-5,36,PIPE,7.9";
    /// <summary>
    /// This folder holds the plain and encrypted files. It is removed in Dispose after the built-in
    /// folders.
    /// </summary>
    private readonly TempWorkFolder _temp = new();
    /// <summary>
    /// This list records the topmost folders a test created outside _temp. Each one is deleted
    /// recursively with everything under it.
    /// </summary>
    private readonly List<string> _made = new();

    public void Dispose()
    {
        foreach (var d in _made) Directory.Delete(d, recursive: true);
        _temp.Dispose();
    }

    /// <summary>
    /// The plain file gets a GUID name, so several calls in one test never overwrite each other.
    /// The target folder is created first, because EncryptFile only writes the file. The method
    /// returns the encrypted path, which is the one the assertions use.
    /// </summary>
    private string Encrypt(string folder, string name, params string[] lines)
    {
        var plain = _temp.File(Guid.NewGuid().ToString("N"));
        File.WriteAllText(plain, string.Join("\r\n", lines));
        Directory.CreateDirectory(folder);
        var path = Path.Combine(folder, name + ".txt");
        AntennaFileEncryptor.EncryptFile(plain, path);
        return path;
    }

    [Fact]
    public void EncryptedFile_InTheAntennaFolders_IsFoundValidatedAndReadInFeet()
    {
        // The test writes into the live AntennasDB folder, because FindAntennaFile is given
        // LanneniaPaths' own search paths.
        var builtIn = LanneniaPaths.Instance.BuiltInAntennaDbPath;
        var name = "T" + Guid.NewGuid().ToString("N");
        var top = Path.Combine(builtIn, name); // the highest folder this test makes
        // This loop walks up from builtIn to the first folder that already exists. If builtIn
        // exists, top stays builtIn/name. If only builtIn's parent exists, top becomes builtIn, so
        // Dispose removes exactly the folders this test created.
        for (var d = builtIn; !Directory.Exists(d); d = Path.GetDirectoryName(d)) top = d;
        _made.Add(top);
        var path = Encrypt(Path.Combine(builtIn, name, "panels"), name, Header, Element);

        // This check shows the file on disk is not the plain text.
        Assert.NotEqual(Header + "\r\n" + Element, File.ReadAllText(path));
        Assert.True(AntennaFileEncryptor.ValidateAntennaFile(path));
        // The bare name, with no .txt, is found two levels down in the panels subfolder.
        Assert.Equal(path, AntennaFileReader.FindAntennaFile(name, LanneniaPaths.Instance.AntennaSearchPaths));
        var def = AntennaFileReader.ReadAntennaFile(path, UnitSystem.Imperial);

        Assert.Equal(("CBZ-TEST", "PANEL"), (def.AntennaDef, def.AntennaType));
        var e = Assert.Single(def.Elements);
        // The material " steel " comes back trimmed and upper-cased, and the element id 7.9 comes
        // back as 7.
        Assert.Equal(("STEEL", "PIPE", 7), (e.MaterialName, e.ElementType, e.ElementID));
        // positions inches -> feet, sizes stay in inches
        Assert.Equal(new[] { 2, 4, 0.5, 1, 490, 10, 2, 90, 15, -5, 3 },
            new[] { e.Vertical, e.Horizontal, e.Thickness, e.Flange, e.Density, e.Elevation, e.Distance, e.Azimuth,
                    e.HorizontalOrientation, e.VerticalOrientation, e.Length });
    }

    [Fact]
    public void ReadAntennaFile_Metric_GivesSizesInMillimetresAndPositionsInMetres()
    {
        // In metric, sizes go from inches to millimetres, so vertical 2 becomes 50.8. Positions go
        // from inches to metres, so elevation 120 becomes 3.048 and length 36 becomes 0.9144.
        // Angles and density stay unchanged.
        var e = AntennaFileReader.ReadAntennaFile(Encrypt(_temp.Path, "m", Header, Element), UnitSystem.Metric).Elements.Single();

        var expected = new[] { 50.8, 101.6, 12.7, 25.4, 490, 3.048, 0.6096, 90, 15, -5, 0.9144 };
        var actual = new[] { e.Vertical, e.Horizontal, e.Thickness, e.Flange, e.Density, e.Elevation, e.Distance, e.Azimuth,
                             e.HorizontalOrientation, e.VerticalOrientation, e.Length };
        // Each value is compared to 9 decimal places, because the unit products are not exact in
        // binary.
        for (int i = 0; i < expected.Length; i++) Assert.Equal(expected[i], actual[i], 9);
    }

    [Fact]
    public void ReadAntennaFile_SkipsShortLines_ZeroesBadNumbers_AndGivesNullForNoFile()
    {
        // The header has no comma, so the definition and type are both empty. The 8-field line is
        // skipped. The 13-field line is read: vertical "x" becomes 0, elevation 24 inches becomes
        // 2 feet, and the missing type and id become "" and 0.
        var path = Encrypt(_temp.Path, "odd", "ONLY-ONE-FIELD", "1,A,2,2,2,2,1,12", "1,b,x,1,1,1,1,24,0,0,0,0,12");

        var def = AntennaFileReader.ReadAntennaFile(path, UnitSystem.Imperial);

        Assert.Equal(("", ""), (def.AntennaDef, def.AntennaType));
        var e = Assert.Single(def.Elements);
        Assert.Equal(("B", 0.0, 2.0, "", 0), (e.MaterialName, e.Vertical, e.Elevation, e.ElementType, e.ElementID));
        // A missing file gives null rather than an exception.
        Assert.Null(AntennaFileReader.ReadAntennaFile(_temp.File("none.txt"), UnitSystem.Imperial));
    }

    [Fact]
    public void DecryptFile_GivesBackThePlainText()
    {
        var path = Encrypt(_temp.Path, "round", Header, Element);

        // Decryption must give back the exact CRLF-joined text written by Encrypt.
        AntennaFileEncryptor.DecryptFile(path, _temp.File("plain.txt"));

        Assert.Equal(Header + "\r\n" + Element, File.ReadAllText(_temp.File("plain.txt")));
    }

    [Fact]
    public void AccentedText_ComesBackWhole_FromDecryptFileAndTheReader()
    {
        // The accented letter and the degree sign must survive encryption, DecryptFile, and the
        // reader's split of the header.
        var path = Encrypt(_temp.Path, "accent", "CBZ-TÉST, PANEL 90°", Element);

        AntennaFileEncryptor.DecryptFile(path, _temp.File("plain.txt"));

        Assert.Equal("CBZ-TÉST, PANEL 90°\r\n" + Element, File.ReadAllText(_temp.File("plain.txt")));
        var def = AntennaFileReader.ReadAntennaFile(path, UnitSystem.Imperial);
        Assert.Equal(("CBZ-TÉST", "PANEL 90°"), (def.AntennaDef, def.AntennaType));
        Assert.Equal(7, Assert.Single(def.Elements).ElementID);
    }

    /// <summary>
    /// Each case is written as one string with LF breaks. The cases are a header alone, a header
    /// without a comma, and an element with 7 of the required 13 fields.
    /// </summary>
    [Theory]
    [InlineData(Header)]                      // no element line
    [InlineData("CBZ-TEST\n" + Element)]      // header without a type
    [InlineData(Header + "\n1,A,2,2,2,2,1")]  // element line short of 13 fields
    public void ValidateAntennaFile_RejectsMalformedContent(string content)
    {
        var path = Encrypt(_temp.Path, "bad", content);

        Assert.False(AntennaFileEncryptor.ValidateAntennaFile(path));
    }

    [Fact]
    public void ValidateAntennaFile_ReadsPlainTextWhenToldItIsNotEncrypted_AndFailsWithoutAFile()
    {
        // Plain text with an LF break passes validation when isEncrypted is false.
        File.WriteAllText(_temp.File("plain.txt"), Header + "\n" + Element);

        Assert.True(AntennaFileEncryptor.ValidateAntennaFile(_temp.File("plain.txt"), isEncrypted: false));
        // A missing file returns false instead of throwing.
        Assert.False(AntennaFileEncryptor.ValidateAntennaFile(_temp.File("none.txt")));
    }

    [Fact]
    public void FindAntennaFile_TakesTheFirstFolderWithAMatch_SearchingSubfolders()
    {
        var user = Path.Combine(_temp.Path, "user");
        var builtIn = Path.Combine(_temp.Path, "builtin");
        var inBuiltIn = Encrypt(builtIn, "ANT-1", Header, Element);
        var inUser = Encrypt(Path.Combine(user, "deep", "er"), "ANT-1", Header, Element);
        var missing = Path.Combine(_temp.Path, "missing");

        // Folders are tried in argument order. The missing folder is skipped without error, and
        // user matches three levels deep before builtIn is tried.
        Assert.Equal(inUser, AntennaFileReader.FindAntennaFile("ANT-1", missing, user, builtIn));
        // A name that already ends in .txt is accepted as well.
        Assert.Equal(inBuiltIn, AntennaFileReader.FindAntennaFile("ANT-1.txt", builtIn, user));
        Assert.Null(AntennaFileReader.FindAntennaFile("ANT-2", user, builtIn));
        // A name that is only whitespace finds nothing.
        Assert.Null(AntennaFileReader.FindAntennaFile(" ", user, builtIn));
    }
}
