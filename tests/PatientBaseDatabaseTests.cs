using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using ProFit.OfficeSystem.PatientBase.Ui.Options;
using Xunit;

namespace ProFit.Tests.PatientBase
{
    /// <summary>
    /// Patient data: the PatientBase database runs on SQL Server, which these machines lack, so its schema
    /// script (114's PatientBaseSchema.sql) is checked against the code that calls it: every stored
    /// procedure the program's C# names is declared, with every parameter the caller passes.
    /// </summary>
    public class PatientBaseDatabaseTests
    {
        private static readonly string RepoRoot = new DirectoryInfo(AppContext.BaseDirectory).Parent.Parent.Parent.Parent.FullName;

        private static readonly Regex MemberStart = new Regex(@"^\s*(public|private|protected|internal)\b[^=;]*\(", RegexOptions.Multiline);
        private static readonly Regex ProcedureName = new Regex(@"""(?:EXEC\s+)?(?:dbo\.)?(usp_\w+)", RegexOptions.IgnoreCase);
        private static readonly Regex ParameterName = new Regex(@"(?:ParameterName\s*=\s*|new SqlParameter\(\s*|AddWithValue\(\s*|Parameter\()""@?(\w+)""");

        [Fact]
        public void SchemaScriptDeclaresEveryProcedureTheCodeCallsWithTheParametersItPasses()
        {
            var declared = DeclaredProcedures(File.ReadAllText(Path.Combine(RepoRoot, "114_ProFitOfficeSystemPatientBaseDat/src/PatientBaseSchema.sql")));
            var called = CalledProcedures();

            Assert.True(called.Count >= 58, $"only {called.Count} procedures found in the callers");
            var missing = new List<string>();
            foreach (var (procedure, parameters) in called)
            {
                if (!declared.TryGetValue(procedure, out var declaredParameters))
                {
                    missing.Add(procedure);
                    continue;
                }
                missing.AddRange(parameters.Where(p => !declaredParameters.Contains(p)).Select(p => procedure + " @" + p));
            }
            Assert.Empty(missing);
        }

        /// <summary>
        /// PatientBase host: the database list (114's LocalSqlServersMetadata) reads each database's state only
        /// through the setting rows its status query selects: a database the script makes holds each.
        /// </summary>
        [Fact]
        public void SchemaScriptGivesTheSettingRowsTheDatabaseStatusQueryReads()
        {
            string script = File.ReadAllText(Path.Combine(RepoRoot, "114_ProFitOfficeSystemPatientBaseDat/src/PatientBaseSchema.sql"));
            string lister = File.ReadAllText(Path.Combine(RepoRoot, "114_ProFitOfficeSystemPatientBaseDat/src/LocalSqlServersMetadata.cs"));
            var read = Regex.Matches(lister, @"WHERE\s+DS\.\[SettingName\]\s*=\s*'(\w+)'").Select(m => m.Groups[1].Value).ToList();

            Assert.NotEmpty(read);
            Assert.All(read, setting => Assert.Matches(@"INSERT dbo\.DatabaseSettings \(SettingName[^)]*\) VALUES \('" + setting + "'", script));
        }

        /// <summary>
        /// The sync options' picker (015's SyncOptionsViewModel, whose constructor reaches the sync service and the
        /// dispatcher) offers its intervals in the minutes the sync service reads: a day is 1440, a week 10080.
        /// </summary>
        [Fact]
        public void SyncOptionsOfferTheDailyAndWeeklyIntervalsInMinutes()
        {
            var options = (SyncOptionsViewModel)RuntimeHelpers.GetUninitializedObject(typeof(SyncOptionsViewModel));
            typeof(SyncOptionsViewModel).GetMethod("CreateSyncScheduleOptions", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(options, null);

            Assert.Equal(new[] { 2, 5, 15, 30, 60, 1440, 10080, 0 }, options.SyncScheduleOptions.Select(o => o.Value));
        }

        /// <summary>Each CREATE PROCEDURE of the script with the parameters its header declares.</summary>
        private static Dictionary<string, HashSet<string>> DeclaredProcedures(string script) =>
            Regex.Matches(script, @"CREATE\s+PROCEDURE\s+(?:dbo\.)?(\w+)(.*?)\bAS\s*$", RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.Singleline)
                .ToDictionary(m => m.Groups[1].Value,
                    m => new HashSet<string>(Regex.Matches(m.Groups[2].Value, @"@(\w+)").Select(p => p.Groups[1].Value), StringComparer.OrdinalIgnoreCase),
                    StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Every procedure named in the C# of the part folders, with the parameter names set in the
        /// member that names it.
        /// </summary>
        private static Dictionary<string, HashSet<string>> CalledProcedures()
        {
            var called = new Dictionary<string, HashSet<string>>(StringComparer.OrdinalIgnoreCase);
            var files = Directory.GetDirectories(RepoRoot).Where(d => Regex.IsMatch(Path.GetFileName(d), @"^\d{3}_")).SelectMany(d => Directory.GetFiles(d, "*.cs", SearchOption.AllDirectories));
            foreach (string file in files)
            {
                string text = File.ReadAllText(file);
                if (!text.Contains("usp_"))
                {
                    continue;
                }
                var starts = MemberStart.Matches(text).Select(m => m.Index).Append(text.Length).ToList();
                foreach (Match procedure in ProcedureName.Matches(text))
                {
                    int start = starts.LastOrDefault(s => s <= procedure.Index);
                    int end = starts.First(s => s > procedure.Index);
                    var parameters = ParameterName.Matches(text.Substring(start, end - start)).Select(p => p.Groups[1].Value);
                    string name = procedure.Groups[1].Value;
                    if (!called.TryGetValue(name, out var set))
                    {
                        called[name] = set = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                    }
                    set.UnionWith(parameters);
                }
            }
            return called;
        }

        [Fact]
        public void LoginWithNoPasswordTypedIsAFailedLoginNotAnException()
        {
            var provider = new ProFit.OfficeSystem.PatientBase.Data.SqlPatientBaseDataProvider("Server=127.0.0.1,1;Connect Timeout=1");

            Assert.Same(ProFit.OfficeSystem.PatientBase.Data.LoginData.FailedLogin, provider.Login("admin", null));
        }
    }
}
