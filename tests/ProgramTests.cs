using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace tests
{
    /// <summary>
    /// Runs each built part as a user does, against the Oracle stand-in that stubs/Oracle/start
    /// loads: oraddlscriptdd is 001_oraddlscript, oraddlscript is 002_oraddlscript.
    /// </summary>
    public class ProgramTests : IDisposable
    {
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
                System.Threading.Tasks.Task<string> error = p.StandardError.ReadToEndAsync();
                string sOutput = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                sError = error.Result;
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
            Assert.Equal("", Run(sProgram, out sError, "-u", "scott", "-p", "tiger", "-s"));
            Assert.Equal("/s: host or TNS name expected\n", sError.Replace("\r\n", "\n"));

            Assert.Equal("", Run(sProgram, out sError, "-s", "localhost:5432/orcl", "-u", "scott", "-p", "tiger",
                "-o", "SCOTT", "-f", "out.sql", "-F", "out"));
            Assert.Contains("Error: /f and /F mutually exclusive", sError);
            Assert.Empty(Directory.GetFileSystemEntries(sFolder));

            Assert.Equal("", Run(sProgram, out sError, "-s", "localhost:5432/orcl", "-o", "SCOTT", "l"));
            Assert.Contains("Error: username / password missing", sError);
        }

        [Theory]
        [InlineData("oraddlscriptdd")]
        [InlineData("oraddlscript")]
        public void ListOwnersFromTheWidestViewTheUserMayRead(string sProgram)
        {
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
            string sObjects = "FUNCTION DEPT_COUNT\nINDEX EMP_DEPTNO_IX\nINDEX PK_DEPT\nINDEX PK_EMP\nPROCEDURE RAISE_SAL\n"
                + "SEQUENCE EMP_SEQ\nTABLE DEPT\nTABLE EMP\nVIEW EMP_DEPT\nVIEW OFFICES\n";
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
    }
}
