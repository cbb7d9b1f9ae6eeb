/*
 * Runs the built oraddlscriptdd and oraddlscript programs as child processes through dotnet, once
 * each per test, and checks what they print to standard output and standard error and the files
 * they write. Each test instance owns one temporary folder, which serves as every child's working
 * directory, so relative output paths land there and Dispose deletes them. Run starts a process
 * and returns its output with line ends normalised. Its overload without an error argument also
 * requires standard error to be empty. Script adds the connection and owner options for SCOTT
 * ahead of the options a test passes.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Xunit;

namespace tests
{
    /// <summary>
    /// Runs each built part as a user does, against the Oracle stand-in that stubs/Oracle/start
    /// loads: oraddlscriptdd (DataDirect) and oraddlscript (ODP.NET).
    /// </summary>
    public class ProgramTests : IDisposable
    {
        /// <summary>
        /// The expected list has one "TYPE NAME" line per object, in printed order. Its 11 lines
        /// are the source of the counts of 11 below. Callers Trim it before splitting, so the final
        /// newline yields no empty entry.
        /// </summary>
        private const string sObjects = "FUNCTION DEPT_COUNT\nINDEX EMP_DEPTNO_IX\nINDEX PK_DEPT\nINDEX PK_EMP\n"
            + "MATERIALIZED VIEW DEPT_SAL\nPROCEDURE RAISE_SAL\nSEQUENCE EMP_SEQ\nTABLE DEPT\nTABLE EMP\nVIEW EMP_DEPT\nVIEW OFFICES\n";

        /// <summary>
        /// xUnit builds a new instance for each test, so each test starts with its own empty
        /// folder.
        /// </summary>
        private string sFolder = Directory.CreateTempSubdirectory("oraddlscript").FullName;

        public void Dispose()
        {
            Directory.Delete(sFolder, true);
        }

        private string Run(string sProgram, out string sError, params string[] args)
        {
            ProcessStartInfo psi = new ProcessStartInfo("dotnet");
            psi.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, sProgram + ".dll"));
            foreach (string sArg in args)
                psi.ArgumentList.Add(sArg);
            psi.WorkingDirectory = sFolder;
            psi.RedirectStandardOutput = true;
            psi.RedirectStandardError = true;
            using (Process p = Process.Start(psi))
            {
                // Standard error is read asynchronously while standard output is read to its end,
                // so a child that fills the error pipe cannot block while this side waits on
                // output.
                System.Threading.Tasks.Task<string> error = p.StandardError.ReadToEndAsync();
                string sOutput = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                sError = error.Result;
                // Only the output is normalised to \n; callers that compare the error text exactly
                // normalise it themselves.
                return sOutput.Replace("\r\n", "\n");
            }
        }

        private string Run(string sProgram, params string[] args)
        {
            string sError;
            string sOutput = Run(sProgram, out sError, args);
            Assert.Equal("", sError);
            return sOutput;
        }

        // "MATERIALIZED VIEW DEPT_SAL" is the type "MATERIALIZED VIEW" and the name "DEPT_SAL".
        private static string[] TypeAndName(string sObject)
        {
            // Splitting at the last space keeps a two-word type such as MATERIALIZED VIEW whole.
            int i = sObject.LastIndexOf(' ');
            return new string[] { sObject.Substring(0, i), sObject.Substring(i + 1) };
        }

        // Scripts SCOTT's objects as SCOTT with the options given.
        private string Script(string sProgram, params string[] args)
        {
            // Data Source is given in host:port/service form, and -o picks SCOTT as the owner.
            string[] sScott = { "-s", "localhost:5432/orcl", "-u", "scott", "-p", "tiger", "-o", "SCOTT" };
            return Run(sProgram, sScott.Concat(args).ToArray());
        }

        [Theory]
        [InlineData("oraddlscriptdd")]
        [InlineData("oraddlscript")]
        public void HelpWithNoArguments(string sProgram)
        {
            string sOutput = Run(sProgram);
            Assert.StartsWith("oraddlscript 1.0.0.0 (c)", sOutput);
            Assert.Contains("usage: " + sProgram + " [options] [command]", sOutput);
        }

        [Theory]
        [InlineData("oraddlscriptdd")]
        [InlineData("oraddlscript")]
        public void ArgumentErrorsRunNothing(string sProgram)
        {
            string sError;
            // -s comes last with no value, so the program prints an error and nothing to standard
            // output.
            Assert.Equal("", Run(sProgram, out sError, "-u", "scott", "-p", "tiger", "-s"));
            Assert.Equal("/s: host or TNS name expected\n", sError.Replace("\r\n", "\n"));

            Assert.Equal("", Run(sProgram, out sError, "-s", "localhost:5432/orcl", "-u", "scott", "-p", "tiger",
                "-o", "SCOTT", "-f", "out.sql", "-F", "out"));
            Assert.Contains("Error: /f and /F mutually exclusive", sError);
            // Neither out.sql nor the out folder may exist, which shows that no script was
            // started.
            Assert.Empty(Directory.GetFileSystemEntries(sFolder));

            // A command given without -u and -p is refused before any connection is made.
            Assert.Equal("", Run(sProgram, out sError, "-s", "localhost:5432/orcl", "-o", "SCOTT", "l"));
            Assert.Contains("Error: username / password missing", sError);
        }

        [Theory]
        [InlineData("oraddlscriptdd")]
        [InlineData("oraddlscript")]
        public void ListOwnersFromTheWidestViewTheUserMayRead(string sProgram)
        {
            // The tag in parentheses names the view family used: system may read the DBA views,
            // while scott gets only the ALL views.
            Assert.Equal("Object owners on server localhost:5432 (DBA):\nSCOTT\n",
                Run(sProgram, "-s", "localhost:5432", "-svc", "orcl", "-u", "system", "-p", "manager"));
            Assert.Equal("Object owners on server localhost:5432 (ALL):\nSCOTT\n",
                Run(sProgram, "-s", "localhost:5432", "-svc", "orcl", "-u", "scott", "-p", "tiger"));
        }

        [Theory]
        [InlineData("oraddlscriptdd")]
        [InlineData("oraddlscript")]
        public void ListObjectsInBothConnectionForms(string sProgram)
        {
            // The service is given separately with -svc here, and combined into -s in the next
            // case. The server in the header echoes -s as given, and the explicit command l gives
            // the same list as no command.
            Assert.Equal("Objects in schema SCOTT on server localhost:5432 (ALL):\n" + sObjects,
                Run(sProgram, "-s", "localhost:5432", "-svc", "orcl", "-u", "scott", "-p", "tiger", "-o", "SCOTT"));
            Assert.Equal("Objects in schema SCOTT on server localhost:5432/orcl (DBA):\n" + sObjects,
                Run(sProgram, "-s", "localhost:5432/orcl", "-u", "system", "-p", "manager", "-o", "SCOTT", "l"));
        }

        [Theory]
        [InlineData("oraddlscriptdd")]
        [InlineData("oraddlscript")]
        public void WrongPasswordIsAnError(string sProgram)
        {
            string sError;
            Assert.Equal("", Run(sProgram, out sError, "-s", "localhost:5432/orcl", "-u", "scott", "-p", "wrong"));
            Assert.StartsWith("Error: ", sError);
            Assert.Contains("password authentication failed", sError);
        }

        [Theory]
        [InlineData("oraddlscriptdd")]
        [InlineData("oraddlscript")]
        public void ScriptToTheConsole(string sProgram)
        {
            // Command s writes the scripts to the console after the header line.
            string[] sLines = Script(sProgram, "s").Split('\n');
            Assert.Equal("Objects in schema SCOTT on server localhost:5432/orcl (ALL):", sLines[0]);
            Assert.Contains("CREATE TABLE scott.emp (", sLines);
            int nObjects = 0;
            // Each object's script ends with a line ending in ";" followed by a line holding only
            // "/". Starting at 1 skips the header and keeps i - 1 in range, and 11 slashes means
            // one per object.
            for (int i = 1; i < sLines.Length; i++)
            {
                if (sLines[i] == "/")
                {
                    Assert.EndsWith(";", sLines[i - 1]);
                    nObjects++;
                }
            }
            Assert.Equal(11, nObjects);
        }

        [Theory]
        [InlineData("oraddlscriptdd")]
        [InlineData("oraddlscript")]
        public void ScriptToOneFile(string sProgram)
        {
            // With -f, the console shows only the object list and the script goes to the file.
            Assert.Equal("Objects in schema SCOTT on server localhost:5432/orcl (ALL):\n" + sObjects,
                Script(sProgram, "-f", "out.sql"));
            string sScript = File.ReadAllText(Path.Combine(sFolder, "out.sql"));
            Assert.Equal(11, Regex.Matches(sScript, ";\n/\n").Count);
            Assert.Contains("CREATE OR REPLACE VIEW scott.offices AS", sScript);
        }

        [Theory]
        [InlineData("oraddlscriptdd")]
        [InlineData("oraddlscript")]
        public void ScriptToOneFilePerObject(string sProgram)
        {
            Assert.Equal("Objects in schema SCOTT on server localhost:5432/orcl (ALL):\n" + sObjects,
                Script(sProgram, "-F", "out"));
            foreach (string sObject in sObjects.Trim().Split('\n'))
            {
                string[] ss = TypeAndName(sObject);
                // With -F, each object goes to out/<type>/SCOTT.<name>.sql, with the type keeping
                // its space, as in out/MATERIALIZED VIEW/SCOTT.DEPT_SAL.sql.
                string sScript = File.ReadAllText(Path.Combine(sFolder, "out", ss[0], "SCOTT." + ss[1] + ".sql"));
                Assert.EndsWith(";\n/\n", sScript);
            }
            // The out folder must be the only entry, so nothing else is written beside it.
            Assert.Equal(new string[] { Path.Combine(sFolder, "out") }, Directory.GetFileSystemEntries(sFolder));
        }

        [Theory]
        [InlineData("oraddlscriptdd")]
        [InlineData("oraddlscript")]
        public void ScriptXmlAsOneDocumentOrOneEachObject(string sProgram)
        {
            // A single file holds one XML declaration and one ROWSET, and its first ROW has one
            // child per object, 11 in all.
            Script(sProgram, "-xml", "-f", "out.xml");
            string sXml = File.ReadAllText(Path.Combine(sFolder, "out.xml"));
            Assert.Single(Regex.Matches(sXml, "<\\?xml "));
            Assert.Single(Regex.Matches(sXml, "</ROWSET>"));
            Assert.Equal(11, XDocument.Parse(sXml).Root.Element("ROW").Elements().Count());

            Script(sProgram, "-xml", "-F", "out");
            foreach (string sObject in sObjects.Trim().Split('\n'))
            {
                string[] ss = TypeAndName(sObject);
                // The per-object XML files still take the .sql extension.
                XDocument doc = XDocument.Load(Path.Combine(sFolder, "out", ss[0], "SCOTT." + ss[1] + ".sql"));
                // Each child element is named after the type with spaces turned to underscores
                // plus _T, as in MATERIALIZED_VIEW_T.
                Assert.Equal(ss[1], doc.Root.Element("ROW").Element(ss[0].Replace(' ', '_') + "_T").Element("SCHEMA_OBJ").Element("NAME").Value);
            }
        }

        [Theory]
        [InlineData("oraddlscriptdd")]
        [InlineData("oraddlscript")]
        public void ScriptInUnicodeOrAscii(string sProgram)
        {
            // -T writes UTF-16 little-endian, which the byte order mark FF FE at the start shows.
            Script(sProgram, "-T", "-f", "out.sql");
            byte[] bytes = File.ReadAllBytes(Path.Combine(sFolder, "out.sql"));
            Assert.Equal(new byte[] { 0xFF, 0xFE }, bytes.Take(2));
            Assert.Contains("'Zürich'", Encoding.Unicode.GetString(bytes));

            // -O writes ASCII: every byte is below 0x80, and the ü in Zürich becomes '?'.
            Script(sProgram, "-O", "-F", "ascii");
            bytes = File.ReadAllBytes(Path.Combine(sFolder, "ascii", "VIEW", "SCOTT.OFFICES.sql"));
            Assert.All(bytes, b => Assert.True(b < 0x80));
            Assert.Contains("'Z?rich'", Encoding.ASCII.GetString(bytes));
        }
    }
}
