/*
 * Round-trips config documents through XmlTools and checks a file write, each test working in its
 * own temporary folder. xUnit builds a new class instance for every test, so the constructor makes
 * a fresh folder and Dispose deletes it with all its contents.
 */
using System;
using System.IO;
using Xunit;

public class DataTests : IDisposable
{
    private readonly string temp = Path.Combine(Path.GetTempPath(), "datatest-" + Guid.NewGuid().ToString("N"));

    public DataTests()
    {
        Directory.CreateDirectory(this.temp);
    }

    public void Dispose()
    {
        Directory.Delete(this.temp, true);
    }

    /// <summary>
    /// Writes the text, loads it, saves the object to a second file and requires the saved text to
    /// equal the input exactly. The returned object lets the caller check its fields.
    /// </summary>
    private object RoundTrip(string document)
    {
        string input = Path.Combine(this.temp, "in.xml"), output = Path.Combine(this.temp, "out.xml");
        File.WriteAllText(input, document);
        object read = XmlTools.LoadXml(input, null, true);
        XmlTools.SaveXml(output, read);
        Assert.Equal(document, File.ReadAllText(output));
        return read;
    }

    [Fact]
    public void ConfigDocumentsReadAndWriteBackUnchanged()
    {
        // The expected text uses \n line breaks and two-space indents, so a round trip passes only
        // if SaveXml writes exactly those.
        const string Head = "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n";
        const string Ns = "xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"";
        XmlCachedVersionInfo cached = (XmlCachedVersionInfo)this.RoundTrip(Head + "<CachedVersionInfo " + Ns + " SafeMode=\"true\" Id=\"3\">\n"
            + "  <BuildId>6f9619ff-8b86-d011-b42d-00c04fc964ff</BuildId>\n</CachedVersionInfo>");
        Assert.Equal(3, cached.Id);
        Assert.True(cached.SafeMode);
        Assert.Equal(Guid.Parse("6f9619ff-8b86-d011-b42d-00c04fc964ff"), cached.BuildId);

        // The second bundle has empty strings and a zero size, which must be written back as empty
        // attributes rather than left out.
        XmlVersion version = (XmlVersion)this.RoundTrip(Head + "<Version " + Ns + " Id=\"2\" MainBundleChanged=\"false\" Mandatory=\"true\">\n"
            + "  <Servers>\n    <Server Type=\"TEST\">http://localhost:8080/a;http://localhost:8080/b</Server>\n  </Servers>\n"
            + "  <Bundles>\n    <Bundle Id=\"main\" MD5=\"0123abcd\" Size=\"1024\" UrlLive=\"http://localhost/main.unity3d\" UrlTest=\"http://localhost/t/main.unity3d\" />\n"
            + "    <Bundle Id=\"tracks\" MD5=\"\" Size=\"0\" UrlLive=\"\" UrlTest=\"\" />\n  </Bundles>\n</Version>");
        Assert.Equal(ServerType.TEST, version.Servers[0].Type);
        Assert.Equal("http://localhost:8080/a;http://localhost:8080/b", version.Servers[0].UrlList);
        Assert.Equal(1024L, version.BundleList[0].Size);
        Assert.Equal("tracks", version.BundleList[1].Id);
    }

    [Fact]
    public void WriteAllBytesReplacesALongerFile()
    {
        FileInfo file = new FileInfo(Path.Combine(this.temp, "data.bin"));
        Utilities.AppGlobals.WriteAllBytes(file, new byte[] { 1, 2, 3, 4 });
        // Writing one byte over a four-byte file must leave just that byte, with no trailing 2, 3,
        // 4.
        Utilities.AppGlobals.WriteAllBytes(file, new byte[] { 5 });
        Assert.Equal(new byte[] { 5 }, File.ReadAllBytes(file.FullName));
    }

    [Fact]
    public void VersionDefaultsAndBundleUpdates()
    {
        // Neither MainBundleChanged nor Mandatory is given, and both read as true.
        XmlVersion version = (XmlVersion)XmlTools.ReadXml("<Version Id=\"1\"/>", null);
        Assert.True(version.MainBundleChanged && version.Mandatory);
        // No bundle named main exists yet, so this update changes nothing.
        version.UpdateMd5("main", "ff");
        version.AddBundle(new XmlBundle());
        version.AddBundle(new XmlBundle("main", "", "", "00", 1));
        version.UpdateMd5("main", "ff");
        version.UpdateSize("main", 7);
        // The default bundle sits at index 0, so main is at index 1; ToString writes MD5 and Size
        // after the URLs, unlike the order in the file above.
        Assert.Equal("<Bundle Id=\"main\" UrlLive=\"\" UrlTest=\"\" MD5=\"ff\" Size=\"7\" />", version.BundleList[1].ToString());
        Assert.Equal("", version.BundleList[0].Md5);
    }
}
