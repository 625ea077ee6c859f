using System.Collections;
using System.Linq;
using System.Runtime.InteropServices;

/// <summary>Runs the jobs on sample records in the native 32-bit layout, in pinned, zeroed memory.</summary>
internal static unsafe class Jobs
{
    internal static byte* Allocate(int size)
    {
        return (byte*)GCHandle.Alloc(new byte[size], GCHandleType.Pinned).AddrOfPinnedObject();
    }

    /// <summary>24-byte string records in a row: under 16 characters inline, longer on the heap.</summary>
    private static void Strings(byte* record, params string[] texts)
    {
        foreach (string text in texts)
        {
            byte* chars = text.Length < 16 ? record : *(byte**)record = Allocate(text.Length + 1);
            for (int i = 0; i < text.Length; i++)
            {
                chars[i] = (byte)text[i];
            }
            // The capacity word at offset 20 tells the two forms apart.
            *(uint*)(record + 20) = (uint)System.Math.Max(text.Length, 15);
            record += 24;
        }
    }

    /// <summary>Begin, end and capacity words over count new elements.</summary>
    private static byte* Vector(byte* vector, int count, int size)
    {
        byte* begin = *(byte**)vector = Allocate(count * size);
        *(byte**)(vector + 4) = *(byte**)(vector + 8) = begin + count * size;
        return begin;
    }

    internal static bool PasscodeEntered(byte flag)
    {
        byte* form = Allocate(96);
        // The entered flag is the byte at offset 92.
        form[92] = flag;
        return Module1.IsPasscodeEntered((DataExchangeLib.PasscodeEntryForm*)form);
    }

    internal static string GraphConfig()
    {
        byte* config = Allocate(72);
        // Tenant at 24 and token cache at 48: 15 characters stay inline, 16 go to the heap.
        Strings(config + 24, "northwind-trade", "token-cache-0016");
        return Describe(Module1.ToManaged((DataExchangeLib.ConnectivityAdapters.GraphExcelAPIAdapterConfig*)config));
    }

    internal static string FileUploads()
    {
        byte* vector = Allocate(12);
        byte* items = Vector(vector, 2, 172);
        Strings(items, "a.xlsx", "/Shared/ledger.xlsx");
        Strings(items + 172, "C:\\b.xlsx", "/b.xlsx");
        return Describe(Module1.ToManaged((NativeFileUploadItemVector*)vector));
    }

    internal static string OfficeConfig()
    {
        byte* config = Allocate(24);
        byte* office = Vector(config, 2, 252);
        Strings(office, "Main", "C:\\A");
        Strings(office + 252, "Branch", "C:\\B");
        // The SDI vector starts 12 bytes in; its licence strings start at 200, the map at 248.
        byte* sdi = Vector(config + 12, 1, 280);
        Strings(sdi, "Online", "/42");
        Strings(sdi + 200, "Accounts", "Licensing");
        // Head node: nil flag 13, parent word 4 on the root, the middle of three 64-byte nodes.
        byte* head = *(byte**)(sdi + 248) = Allocate(64);
        byte* nodes = Allocate(192);
        head[13] = 1;
        *(byte**)(head + 4) = nodes + 64;
        *(byte**)nodes = *(byte**)(nodes + 8) = *(byte**)(nodes + 128) = *(byte**)(nodes + 136) = head;
        *(byte**)(nodes + 64) = nodes;
        *(byte**)(nodes + 72) = nodes + 128;
        Strings(nodes + 16, "a", "1");
        Strings(nodes + 80, "b", "2");
        Strings(nodes + 144, "c", "3");
        *(uint*)(sdi + 252) = 3;
        Strings(sdi + 256, "owner@example.com");
        return Describe(Module1.ToManaged((DataExchangeLib.AppAdapters.AccountsOfficeAdapterConfig*)config));
    }

    internal static string Consent()
    {
        byte* consent = Allocate(264);
        // Application from 0, its properties at 96; developer from 108, its properties at 228.
        Strings(consent, "Sync", "Syncs stock levels online", "sync.example/app", "sync.example");
        Strings(Vector(consent + 96, 2, 48), "kind", "stock", "version", "2");
        Strings(consent + 108, "Jo", "Bloggs", "GB", "jo@bloggs.example.com", "+44 1");
        Strings(Vector(consent + 228, 1, 48), "partner", "yes");
        Strings(consent + 240, "ABCD-1234"); // passcode
        return Describe(Module1.ToManaged((DataExchangeLib.ConsentDetails*)consent));
    }

    /// <summary>A managed result's property values, nested, with collections in brackets.</summary>
    private static string Describe(object value)
    {
        return value as string ?? (value is IEnumerable
            ? "[" + string.Join(", ", ((IEnumerable)value).Cast<object>().Select(Describe)) + "]"
            : "{" + string.Join(", ", value.GetType().GetProperties().Select(p => Describe(p.GetValue(value)))) + "}");
    }
}
