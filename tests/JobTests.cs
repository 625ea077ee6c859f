/*
 * Each test runs in a new random folder, which the constructor makes current and Dispose undoes.
 * xUnit builds a new instance for every test, so each test gets its own folder. Place copies an
 * assembly into a shared-folder path as Probe.dll, which the resolver then finds by that name. The
 * conversion tests compare Jobs' Describe strings.
 */
using System;
using System.IO;
using System.Reflection;
using Xunit;

public unsafe class JobTests : IDisposable
{
    /// <summary>
    /// Field initialisers run before the constructor body, so this keeps the folder from before the
    /// change.
    /// </summary>
    private readonly string directory = Environment.CurrentDirectory;

    public JobTests()
    {
        // Under Mono the shared program folders lie below the current directory: a new one in the output.
        Environment.CurrentDirectory = Directory.CreateDirectory(Path.GetRandomFileName()).FullName;
    }

    public void Dispose()
    {
        Environment.CurrentDirectory = directory;
    }

    private static void Place(string folder, Type type)
    {
        Directory.CreateDirectory(folder);
        // Renaming the file keeps the assembly's own name, so loading "Probe" gives back an
        // assembly named as the copied one.
        File.Copy(type.Assembly.Location, Path.Combine(folder, "Probe.dll"));
    }

    [Fact]
    public void ConstructingTheParserRegistersTheResolver()
    {
        Place("Sage Data Exchange", typeof(Module1));
        // Nothing named Probe sits beside the tests, so the load below has to go through the
        // resolver that this call registers.
        Module1.ConstructApplicationDataParser(null);
        Assert.Equal("DataExchangeLib", Assembly.Load("Probe").GetName().Name);
    }

    [Fact]
    public void ResolverLoadsFromTheFirstSharedFolderThatHoldsTheAssembly()
    {
        Place("Sage Data Exchange\\AppAdapters\\Sage.Accounts.Office.Adapter", typeof(Module1));
        Place("Sage Data Exchange\\ConnectivityAdapters\\Sdi", typeof(FactAttribute));
        // Both folders hold a Probe.dll, and getting DataExchangeLib shows the adapter folder won.
        // The version in the request does not stop the match.
        Assert.Equal("DataExchangeLib", Module1.ResolveAssembly(null, new ResolveEventArgs("Probe, Version=9.0.0.0")).GetName().Name);
        Assert.Null(Module1.ResolveAssembly(null, new ResolveEventArgs("Missing")));
    }

    [Fact]
    public void PasscodeIsEnteredWhenItsFlagIsSet()
    {
        Assert.False(Jobs.PasscodeEntered(0));
        // Any nonzero flag counts as entered: 2 passes as well as 1.
        Assert.True(Jobs.PasscodeEntered(2));
    }

    [Fact]
    public void ConvertsGraphConfig()
    {
        Assert.Equal("{northwind-trade, token-cache-0016}", Jobs.GraphConfig());
    }

    [Fact]
    public void ConvertsFileUploadItems()
    {
        Assert.Equal("[{a.xlsx, /Shared/ledger.xlsx}, {C:\\b.xlsx, /b.xlsx}]", Jobs.FileUploads());
        // A zeroed vector has begin equal to end, so it converts to an empty collection.
        Assert.Empty(Module1.ToManaged((NativeFileUploadItemVector*)Jobs.Allocate(12)));
    }

    [Fact]
    public void ConvertsOfficeConfig()
    {
        // The SDI record lists its own properties before the inherited Name and Path, so Online
        // and /42 come last.
        Assert.Equal("{[{Main, C:\\A}, {Branch, C:\\B}], [{Accounts, Licensing, [{a, 1}, {b, 2}, {c, 3}], owner@example.com, Online, /42}]}", Jobs.OfficeConfig());
    }

    [Fact]
    public void ConvertsConsentDetails()
    {
        Assert.Equal("{{Sync, Syncs stock levels online, sync.example/app, sync.example, [{kind, stock}, {version, 2}]}, {Jo, Bloggs, GB, jo@bloggs.example.com, +44 1, [{partner, yes}]}, ABCD-1234}", Jobs.Consent());
    }
}
