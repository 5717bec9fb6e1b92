/*
 * Reads version details from assembly metadata for display. The release version comes from the
 * VersionService assembly, while the beta number is parsed from the informational version of the
 * entry assembly. PegasusVersionWithBeta combines the two values.
 */
using System;
using System.Reflection;

namespace Seltera.Pegasus.Services;

public class VersionService : IVersionService
{
    public string PegasusVersion
    {
        get
        {
            var version = typeof(VersionService).Assembly.GetName().Version;
            if (version == null)
            {
                throw new Exception("Cannot read Pegasus version");
            }

            return $"{version.Major}.{version.Minor}.{version.Build}";
        }
    }

    public string PegasusVersionWithBeta
    {
        get
        {
            var betaVersion = BetaVersion;
            // For example, version 1.4.2 with beta 3 gives "1.4.2 (Beta 3)"; without a beta number
            // the plain version is returned.
            return betaVersion == null ? PegasusVersion : $"{PegasusVersion} (Beta {betaVersion})";
        }
    }

    public int? BetaVersion
    {
        get
        {
            var informationalVersion =
                Assembly.GetEntryAssembly()?.GetCustomAttribute<AssemblyInformationalVersionAttribute>()
                    ?.InformationalVersion;

            if (informationalVersion == null)
            {
                return null;
            }

            var hyphenIndex = informationalVersion.IndexOf("-", StringComparison.InvariantCulture);
            // The text after the first hyphen must parse as a whole integer: "1.4.2-3" gives 3,
            // while "1.4.2-beta3" or a hyphen at index 0 gives null.
            if (hyphenIndex > 0 && int.TryParse(informationalVersion[(hyphenIndex + 1)..], out var beta))
            {
                return beta;
            }

            return null;
        }
    }
}
