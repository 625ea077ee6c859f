// Stand-in for the vendor's managed assemblies: the classes Module1 fills, with the members it sets.
using System.Collections.Generic;

namespace Sage.Core.Microsoft.Graph.Entities
{
    public class Config
    {
        public string TenantName { get; set; }
        public string TokenCache { get; set; }
    }
}

namespace Sage.Data.Exchange.Model
{
    public class FileUploadItem
    {
        public string LocalFilePath { get; set; }
        public string RemoteFilePath { get; set; }
    }
}

namespace Sage.Accounts.Data.Exchange.Adapter
{
    public class DataSource
    {
        public string Name { get; set; }
        public string Path { get; set; }
    }

    public class OfficeDataSource : DataSource
    {
    }

    public class SdiDataSource : DataSource
    {
        public string LicenceProduct { get; set; }
        public string LicenceProvider { get; set; }
        public IDictionary<string, string> LicensingAttributes { get; set; }
        public string OwnerEmailAddress { get; set; }
    }

    public class Config
    {
        public OfficeDataSource[] OfficeDataSources { get; set; }
        public SdiDataSource[] SdiDataSources { get; set; }
    }
}

namespace Sage.Core.Desktop.UI.Sdi
{
    public class ConsentDetails
    {
        public Application Application { get; set; }
        public Developer Developer { get; set; }
        public string Passcode { get; set; }
    }

    public class Application
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public string Website { get; set; }
        public string Domain { get; set; }
        public IDictionary<string, string> ExtensionProperties { get; set; }
    }

    public class Developer
    {
        public string Name { get; set; }
        public string Company { get; set; }
        public string Country { get; set; }
        public string Email { get; set; }
        public string Phone { get; set; }
        public IDictionary<string, string> ExtensionProperties { get; set; }
    }
}
