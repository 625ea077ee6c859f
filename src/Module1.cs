/*
 * Converts native records, reached only through raw pointers and fixed byte offsets, into managed
 * config, data source, upload and consent objects, and supplies an assembly resolve handler that
 * loads missing assemblies from fixed folders. Every text field goes through ToManagedString,
 * which reads a 24-byte string record. Sequences are read from begin/end pointer pairs divided by
 * the element size, and key/value maps from a binary tree walked in order. The ToManaged overloads
 * call one another, so a config conversion fans out into per-item, per-string and per-map reads.
 * These methods only read native memory and never free it, so it must stay valid for the whole
 * call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

internal partial class Module1
{
    /// <summary>
    /// Runs the assembly resolution setup, then hands the parser pointer back unchanged; nothing in
    /// the parser's memory is read or written here.
    /// </summary>
    internal static unsafe DataExchangeLib.ApplicationDataParser* ConstructApplicationDataParser(DataExchangeLib.ApplicationDataParser* parser)
    {
        DataExchangeLib.Internal.SageDataExchangeAssemblyResolver.ResolveAssemblies();
        return parser;
    }

    internal static unsafe bool IsPasscodeEntered(DataExchangeLib.PasscodeEntryForm* form)
    {
        // Reads the single flag byte at offset 92 of the form record; any nonzero value counts as
        // entered and zero as not entered.
        return *((byte*)form + 92) != 0;
    }

    /// <summary>
    /// Tries each listed folder, in order, under the 32-bit common program files folder and loads
    /// the first file named after the requested assembly's simple name plus .dll. Returning null
    /// leaves the load to fail as it would without this handler.
    /// </summary>
    internal static Assembly ResolveAssembly(object sender, ResolveEventArgs args)
    {
        string[] folders = new string[]
        {
            "Sage Data Exchange",
            "Sage Data Exchange\\AppAdapters\\Sage.Accounts.Office.Adapter",
            "Sage Data Exchange\\ConnectivityAdapters\\GraphExcelAPI",
            "Sage Data Exchange\\ConnectivityAdapters\\Sdi",
            "Sage\\Central\\AutoUpdateClient"
        };

        string folderPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFilesX86);

        for (int i = 0; i < folders.Length; i++)
        {
            string folder = Path.Combine(folderPath, folders[i]);
            AssemblyName assemblyName = new AssemblyName(args.Name);
            string path = Path.Combine(folder, assemblyName.Name) + ".dll";

            if (File.Exists(path))
            {
                // The first folder that holds the file wins, even if a later folder holds another
                // copy.
                return Assembly.LoadFrom(path);
            }
        }

        return null;
    }

    private static unsafe string ToManagedString(byte* nativeString)
    {
        // The word at offset 20 decides where the text lives: 16 or more means it is in a separate
        // buffer whose address is the first word, and below 16 the characters sit inline from
        // offset 0. For example, 15 reads inline and 31 follows the pointer.
        sbyte* text = *(uint*)(nativeString + 20) >= 16u ? *(sbyte**)nativeString : (sbyte*)nativeString;
        // The text is read up to its first zero byte, so it must be terminated in either layout.
        return new string(text);
    }

    internal static unsafe Sage.Core.Microsoft.Graph.Entities.Config ToManaged(DataExchangeLib.ConnectivityAdapters.GraphExcelAPIAdapterConfig* unmanagedConfig)
    {
        Sage.Core.Microsoft.Graph.Entities.Config config = new Sage.Core.Microsoft.Graph.Entities.Config();
        byte* fields = (byte*)unmanagedConfig;
        // Tenant name and token cache are string records at 24 and 48; offset 0 is not read here.
        config.TenantName = ToManagedString(fields + 24);
        config.TokenCache = ToManagedString(fields + 48);
        return config;
    }

    internal static unsafe IEnumerable<Sage.Data.Exchange.Model.FileUploadItem> ToManaged(NativeFileUploadItemVector* unmanagedFileUploadItems)
    {
        IList<Sage.Data.Exchange.Model.FileUploadItem> items = new List<Sage.Data.Exchange.Model.FileUploadItem>();
        byte** bounds = (byte**)unmanagedFileUploadItems;
        // Count is the byte distance between the begin and end pointers divided by the 172-byte
        // item size, so 516 bytes gives 3 items; equal pointers give an empty list.
        uint count = (uint)((bounds[1] - bounds[0]) / 172);
        for (uint i = 0u; i < count; i++)
        {
            DataExchangeLib.FileUploadItem* item = (DataExchangeLib.FileUploadItem*)(bounds[0] + i * 172u);
            items.Add(ToManaged(item));
        }
        return items;
    }

    internal static unsafe Sage.Data.Exchange.Model.FileUploadItem ToManaged(DataExchangeLib.FileUploadItem* unmanagedItem)
    {
        Sage.Data.Exchange.Model.FileUploadItem item = new Sage.Data.Exchange.Model.FileUploadItem();
        byte* fields = (byte*)unmanagedItem;
        // Local path string at offset 0, remote path string at 24.
        item.LocalFilePath = ToManagedString(fields);
        item.RemoteFilePath = ToManagedString(fields + 24);
        return item;
    }

    private static unsafe void CopyDataSourceFields(DataExchangeLib.AppAdapters.DataSource* unmanagedDataSource, Sage.Accounts.Data.Exchange.Adapter.DataSource dataSource)
    {
        byte* fields = (byte*)unmanagedDataSource;
        // Both data source records start with the name string at 0 and the path string at 24.
        dataSource.Name = ToManagedString(fields);
        dataSource.Path = ToManagedString(fields + 24);
    }

    /// <summary>
    /// Office data sources carry only the shared name and path, so nothing past those two string
    /// records is read.
    /// </summary>
    internal static unsafe Sage.Accounts.Data.Exchange.Adapter.OfficeDataSource ToManaged(DataExchangeLib.AppAdapters.OfficeDataSource* unmanagedDataSource)
    {
        Sage.Accounts.Data.Exchange.Adapter.OfficeDataSource officeDataSource = new Sage.Accounts.Data.Exchange.Adapter.OfficeDataSource();
        CopyDataSourceFields((DataExchangeLib.AppAdapters.DataSource*)unmanagedDataSource, officeDataSource);
        return officeDataSource;
    }

    internal static unsafe Sage.Accounts.Data.Exchange.Adapter.SdiDataSource ToManaged(DataExchangeLib.AppAdapters.SdiDataSource* unmanagedDataSource)
    {
        Sage.Accounts.Data.Exchange.Adapter.SdiDataSource sdiDataSource = new Sage.Accounts.Data.Exchange.Adapter.SdiDataSource();
        CopyDataSourceFields((DataExchangeLib.AppAdapters.DataSource*)unmanagedDataSource, sdiDataSource);
        byte* fields = (byte*)unmanagedDataSource;
        // The licence strings follow at 200 and 224. The map record at 248 is read by the tree
        // overload, and the email string starts 8 bytes later at 256.
        sdiDataSource.LicenceProduct = ToManagedString(fields + 200);
        sdiDataSource.LicenceProvider = ToManagedString(fields + 224);
        sdiDataSource.LicensingAttributes = ToManaged((NativeLicensingAttributeMap*)(fields + 248));
        sdiDataSource.OwnerEmailAddress = ToManagedString(fields + 256);
        return sdiDataSource;
    }

    internal static unsafe IDictionary<string, string> ToManaged(NativeLicensingAttributeMap* unmanagedMap)
    {
        // Dictionary.Add throws ArgumentException if a key repeats, which aborts the whole
        // conversion.
        IDictionary<string, string> attributes = new Dictionary<string, string>();
        // The word at offset 0 points at the head node, whose parent word at 4 points at the root.
        byte* head = *(byte**)unmanagedMap;
        AddTreeNodes(*(byte**)(head + 4), attributes);
        return attributes;
    }

    private static unsafe void AddTreeNodes(byte* node, IDictionary<string, string> attributes)
    {
        // 64-byte nodes: left word at 0, right at 8, nil flag byte at 13 (set only on the head,
        // where empty child words lead), key string at 16 and value string at 40.
        if (node[13] == 0)
        {
            // Visits the left subtree, then the node, then the right subtree, so keys are added in
            // tree order; recursion depth equals the tree height.
            AddTreeNodes(*(byte**)node, attributes);
            attributes.Add(ToManagedString(node + 16), ToManagedString(node + 40));
            AddTreeNodes(*(byte**)(node + 8), attributes);
        }
    }

    internal static unsafe Sage.Accounts.Data.Exchange.Adapter.Config ToManaged(DataExchangeLib.AppAdapters.AccountsOfficeAdapterConfig* unmanagedConfig)
    {
        Sage.Accounts.Data.Exchange.Adapter.Config config = new Sage.Accounts.Data.Exchange.Adapter.Config();

        byte** officeBounds = (byte**)unmanagedConfig;
        // Office records are 252 bytes each, so 504 bytes between the pointers give 2 entries; the
        // array is sized before the loop and filled by index.
        uint officeCount = (uint)((officeBounds[1] - officeBounds[0]) / 252);
        config.OfficeDataSources = new Sage.Accounts.Data.Exchange.Adapter.OfficeDataSource[officeCount];
        for (uint i = 0u; i < officeCount; i++)
        {
            DataExchangeLib.AppAdapters.OfficeDataSource* officeDataSource = (DataExchangeLib.AppAdapters.OfficeDataSource*)(officeBounds[0] + i * 252u);
            config.OfficeDataSources[i] = ToManaged(officeDataSource);
        }

        // The second begin/end pair starts at offset 12, one word after the first pair ends; its
        // 280-byte records are counted the same way.
        byte** sdiBounds = (byte**)((byte*)unmanagedConfig + 12);
        uint sdiCount = (uint)((sdiBounds[1] - sdiBounds[0]) / 280);
        config.SdiDataSources = new Sage.Accounts.Data.Exchange.Adapter.SdiDataSource[sdiCount];
        for (uint i = 0u; i < sdiCount; i++)
        {
            DataExchangeLib.AppAdapters.SdiDataSource* sdiDataSource = (DataExchangeLib.AppAdapters.SdiDataSource*)(sdiBounds[0] + i * 280u);
            config.SdiDataSources[i] = ToManaged(sdiDataSource);
        }

        return config;
    }

    internal static unsafe Sage.Core.Desktop.UI.Sdi.ConsentDetails ToManaged(DataExchangeLib.ConsentDetails* unmanagedConsent)
    {
        Sage.Core.Desktop.UI.Sdi.ConsentDetails consentDetails = new Sage.Core.Desktop.UI.Sdi.ConsentDetails();
        byte* fields = (byte*)unmanagedConsent;
        // Application is embedded in place at offset 0 and Developer at 108, not reached through
        // pointers; the passcode string follows at 240.
        consentDetails.Application = ToManaged((DataExchangeLib.Application*)fields);
        consentDetails.Developer = ToManaged((DataExchangeLib.Developer*)(fields + 108));
        consentDetails.Passcode = ToManagedString(fields + 240);
        return consentDetails;
    }

    internal static unsafe Sage.Core.Desktop.UI.Sdi.Application ToManaged(DataExchangeLib.Application* unmanagedApplication)
    {
        Sage.Core.Desktop.UI.Sdi.Application application = new Sage.Core.Desktop.UI.Sdi.Application();
        byte* fields = (byte*)unmanagedApplication;
        application.Name = ToManagedString(fields);
        application.Description = ToManagedString(fields + 24);
        application.Website = ToManagedString(fields + 48);
        application.Domain = ToManagedString(fields + 72);
        // The property vector follows the four 24-byte strings, at offset 96.
        application.ExtensionProperties = ToManaged((NativeExtensionPropertyVector*)(fields + 96));
        return application;
    }

    internal static unsafe Sage.Core.Desktop.UI.Sdi.Developer ToManaged(DataExchangeLib.Developer* unmanagedDeveloper)
    {
        Sage.Core.Desktop.UI.Sdi.Developer developer = new Sage.Core.Desktop.UI.Sdi.Developer();
        byte* fields = (byte*)unmanagedDeveloper;
        developer.Name = ToManagedString(fields);
        developer.Company = ToManagedString(fields + 24);
        developer.Country = ToManagedString(fields + 48);
        developer.Email = ToManagedString(fields + 72);
        developer.Phone = ToManagedString(fields + 96);
        // Developer has five strings, so its property vector sits at 120.
        developer.ExtensionProperties = ToManaged((NativeExtensionPropertyVector*)(fields + 120));
        return developer;
    }

    internal static unsafe IDictionary<string, string> ToManaged(NativeExtensionPropertyVector* unmanagedProperties)
    {
        IDictionary<string, string> properties = new Dictionary<string, string>();
        byte** bounds = (byte**)unmanagedProperties;
        // 48-byte properties between the begin and end pointers: name string at 0, value at 24.
        for (byte* property = bounds[0]; property < bounds[1]; property += 48)
        {
            // A repeated property name makes Add throw; equal begin and end pointers give an empty
            // dictionary.
            properties.Add(ToManagedString(property), ToManagedString(property + 24));
        }
        return properties;
    }
}
