// Stand-in for Windows.Management.Deployment.PackageManager, which these machines lack. The
// installed packages are the folders, named by package full name
// (Name_Version_Architecture_ResourceId_PublisherId), in the folder that the environment variable
// WINDOWSAPPS names.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Windows.Management.Deployment
{
    public class PackageManager
    {
        /// <summary>
        /// The full names of the installed packages whose Name_PublisherId is packageFamilyName.
        /// </summary>
        public IEnumerable<string> FindPackages(string packageFamilyName)
        {
            string folder = Environment.GetEnvironmentVariable("WINDOWSAPPS");
            if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder))
            {
                return Enumerable.Empty<string>();
            }

            return Directory.GetDirectories(folder)
                .Select(Path.GetFileName)
                .Where(fullName =>
                {
                    string[] parts = fullName.Split('_');
                    return parts.Length == 5 && string.Equals(parts[0] + "_" + parts[4], packageFamilyName, StringComparison.OrdinalIgnoreCase);
                })
                .ToList();
        }
    }
}
