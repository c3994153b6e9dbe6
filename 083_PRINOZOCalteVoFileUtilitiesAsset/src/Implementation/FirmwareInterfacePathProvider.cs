/*
 * Looks up a firmware release by its logical parameter interface version through an HTTP query and
 * returns the path of that release's interface XML file. The version's string form goes into the
 * query, and the JSON reply is read as an array of release records. The first record whose
 * LpiVersionString equals that string exactly supplies the directory. An empty reply or no exact
 * match throws InvalidOperationException.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Serialization;
using System.IO;

namespace PRINOZO.CalteVo.FileUtilities.AssetsHarvester.Implementation
{
    public class FirmwareInterfacePathProvider : IFirmwareInterfacePathProvider
    {
        public async Task<string> GetFirmwareInterfaceFilePathAsync(
            ILogicalParameterInterfaceVersion logicalParameterInterfaceVersion)
        {
            var versionToFind = logicalParameterInterfaceVersion.ToString();

            // Invariant formatting keeps the version text in the query independent of the current
            // culture.
            var urlForFirmwareInterface = FormattableString.Invariant(
                $"http://firmware-db.example/api/v0/firmware-release/by-lpi-version?lpiVersion={versionToFind}");
            
            //  ACQUIRE DATA
            string stringResult = string.Empty;
            // Default credentials send the current user's identity, so the query runs under the
            // caller's account.
            var httpClientHandler = new HttpClientHandler {UseDefaultCredentials = true};
            using (httpClientHandler)
            using (var httpClient = new HttpClient(httpClientHandler))
            {
                stringResult = await httpClient.GetStringAsync(urlForFirmwareInterface).ConfigureAwait(false);
            }
            
            if (string.IsNullOrWhiteSpace(stringResult))
            {
                // This also catches systems that prohibit anonymous access from the query.
                throw new InvalidOperationException("No information found for LPI version of " + versionToFind);
            }
            
            //  DATABASE CONVERSION
            var releases = ((ISerializer<FirmwareReleaseDatabaseModel[]>) new JsonSerializer<FirmwareReleaseDatabaseModel[]>(
                false, false, true)).DeserializeFromString(stringResult);
            // The match is exact and case-sensitive, so a record whose version differs only in
            // case or formatting is not picked.
            var release = releases.FirstOrDefault(f => f.LpiVersionString == versionToFind);
            if (release == null)
            {
                throw new InvalidOperationException("Could not find a firmware release with LPI version of " +
                                                    versionToFind);
            }

            // The result is Directory, then "interface", then "PiccoloInterface.xml", joined with
            // the platform separator.
            return  Path.Combine(release.Directory, "interface","PiccoloInterface.xml");
        }

        /// <summary>
        /// Shape of one release record in the JSON reply; this file reads only Directory and
        /// LpiVersionString.
        /// </summary>
        private class FirmwareReleaseDatabaseModel
        {
            public int Id { get; set; }
            public string VersionString { get; set; }
            public string SortableVersionString { get; set; }
            public int Tier { get; set; }
            public bool Processed { get; set; }
            public string Directory { get; set; }
            public string LogInfo { get; set; }
            public DateTime DateTimeCreated { get; set; }
            public string LpiVersionString { get; set; }
            public string FirmwareConfigurationString { get; set; }
            public int FirmwareReleaseTypeId { get; set; }
            public string FirmwareReleaseType { get; set; }
        }
    }
}
