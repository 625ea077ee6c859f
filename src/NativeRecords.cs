/*
 * Each struct has no fields, only a Size, so a pointer to it steps by whole records, and the jobs'
 * strides of 172, 252 and 280 bytes match these sizes. The jobs cast raw pinned buffers to these
 * pointer types.
 */
using System.Runtime.InteropServices;

// Opaque native records in their 32-bit layout, sized as Module1's offsets give.
namespace DataExchangeLib
{
    /// <summary>
    /// Without a Size, C# gives an empty struct a size of one byte, so this and PasscodeEntryForm
    /// work only as pointer types.
    /// </summary>
    internal struct ApplicationDataParser { }

    internal struct PasscodeEntryForm { }

    [StructLayout(LayoutKind.Sequential, Size = 172)]
    internal struct FileUploadItem { }

    [StructLayout(LayoutKind.Sequential, Size = 108)]
    internal struct Application { }

    [StructLayout(LayoutKind.Sequential, Size = 132)]
    internal struct Developer { }

    [StructLayout(LayoutKind.Sequential, Size = 264)]
    internal struct ConsentDetails { }
}

namespace DataExchangeLib.AppAdapters
{
    [StructLayout(LayoutKind.Sequential, Size = 200)]
    internal struct DataSource { }

    [StructLayout(LayoutKind.Sequential, Size = 252)]
    internal struct OfficeDataSource { }

    [StructLayout(LayoutKind.Sequential, Size = 280)]
    internal struct SdiDataSource { }

    [StructLayout(LayoutKind.Sequential, Size = 24)]
    internal struct AccountsOfficeAdapterConfig { }
}

namespace DataExchangeLib.ConnectivityAdapters
{
    [StructLayout(LayoutKind.Sequential, Size = 72)]
    internal struct GraphExcelAPIAdapterConfig { }
}

/// <summary>
/// Twelve bytes hold three 4-byte words, begin, end and capacity, which is the layout Jobs.Vector
/// writes.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 12)]
internal struct NativeFileUploadItemVector { }

[StructLayout(LayoutKind.Sequential, Size = 8)]
internal struct NativeLicensingAttributeMap { }

[StructLayout(LayoutKind.Sequential, Size = 12)]
internal struct NativeExtensionPropertyVector { }
