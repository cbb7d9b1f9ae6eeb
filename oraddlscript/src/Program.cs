/*
 * Parses command-line switches into connection settings, an owner, an output target and an
 * output-file encoding, then picks one Command and runs it against an Oracle database through
 * ODP.NET. Each database branch tries the DBA_, then ALL_, then USER_ catalog views in turn, keeps
 * the first query whose reader could be created, and shows which level answered in its heading.
 * Scripting first reads the matching object list fully into memory and closes that reader. It then
 * calls DBMS_METADATA once per object, using one reused parameterised command. Output goes to the
 * console, to one file, or to one file per object, by swapping Console.Out and later restoring the
 * saved console writer.
 */
using System;
using System.Collections.Generic;
using System.Text;

using System.IO;
using System.Data;
using Oracle.DataAccess.Client;
using deviolib;

namespace oraddlscript
{
    /// <summary>
    /// The action Main settles on after parsing and validation. Null means an error was reported
    /// and no branch does any work; Help is the starting value.
    /// </summary>
    enum Command
    {
        Null,
        Help,
        ListOwners,
        ListObjects,
        ScriptObjects,
        ScriptGrants
    };

    /// <summary>
    /// Selects which kind of metadata the scripting step asks for. Main starts with DDL, and a
    /// value of Granted turns a ScriptObjects choice into ScriptGrants before dispatch.
    /// </summary>
    enum MetaGet
    {
        DDL,
        Granted
    }

    class Program
    {
        /// <summary>
        /// Works in three stages: one pass over args that fills the settings, a validation step
        /// that may set bError, and a switch on the chosen Command. In the scripting branch
        /// Console.Out is shared state, because every redirect to a file works by replacing it and
        /// must put the saved writer back.
        /// </summary>
        static void Main(string[] args)
        {
            // Help is the starting value, so running with no arguments at all prints the usage
            // text.
            Command command = Command.Help;
            int iArg = 0;
            // Any parse or validation error sets this flag. Once it is set, the command becomes
            // Null and nothing runs, but later checks still print their own messages.
            bool bError = false;

            string sServer = "";
            string sServiceName = "";
            string sOwner = "";
            string sUsername = "";
            string sPassword = "";
            string sCommand = "";
            string sOutFile = "";
            string sOutDir = "";

            // Used only for output files: it is passed to each StreamWriter and never applied to
            // the console itself. The -O, -A, -U and -T switches replace it, and the last one
            // given wins.
            Encoding ecHost = Console.OutputEncoding;
            bool bXml = false;

            MetaGet meta = MetaGet.DDL;

            // Options that take a value advance iArg inside the loop to consume it. When the value
            // is missing, iArg already equals args.Length, so the loop's own increment ends
            // parsing after the error is recorded.
            for (; iArg < args.Length; iArg++)
            {
                // Matching is case-sensitive: -f names a file and -F a folder, -o is the owner and
                // -O picks ASCII, -s is the server while a bare s is the script command.
                switch (args[iArg])
                {
                    // Accepts a TNS name, a host, or host:port. The colon form is split into host
                    // and port only when -svc is also given; otherwise the text goes to Data
                    // Source unchanged.
                    case "/s": case "-s":
                        iArg++;
                        if (iArg < args.Length)
                            sServer = args[iArg];
                        else
                        {
                            Console.Error.WriteLine("/s: host or TNS name expected");
                            bError = true;
                        }
                        break;
                    case "/svc": case "-svc":
                        iArg++;
                        if (iArg < args.Length)
                            sServiceName = args[iArg];
                        else
                        {
                            Console.Error.WriteLine("/svc: service name expected");
                            bError = true;
                        }
                        break;
                    case "/o": case "-o":
                        iArg++;
                        if (iArg < args.Length)
                            sOwner = args[iArg];
                        else
                        {
                            Console.Error.WriteLine("/user: owner name expected");
                            bError = true;
                        }
                        break;
                    case "/u": case "-u":
                        iArg++;
                        if (iArg < args.Length)
                            sUsername = args[iArg];
                        else
                        {
                            Console.Error.WriteLine("/u: username expected");
                            bError = true;
                        }
                        break;
                    case "/p": case "-p":
                        iArg++;
                        if (iArg < args.Length)
                            sPassword = args[iArg];
                        else
                        {
                            Console.Error.WriteLine("/p: password expected");
                            bError = true;
                        }
                        break;
                    // -f collects every scripted object into one file, while -F writes one file
                    // per object under a folder tree, so the two cannot be combined.
                    case "-f": case "/f":
                        iArg++;
                        if (iArg < args.Length)
                            sOutFile = args[iArg];
                        else
                        {
                            Console.Error.WriteLine("/f: filename expected");
                            bError = true;
                        }
                        break;
                    case "-F": case "/F":
                        iArg++;
                        if (iArg < args.Length)
                        {
                            sOutDir = args[iArg];
                            // The folder must end in the platform's separator because paths are built later by
                            // plain concatenation.
                            if (!sOutDir.EndsWith(Path.DirectorySeparatorChar))
                                sOutDir += Path.DirectorySeparatorChar;
                        }
                        else
                        {
                            Console.Error.WriteLine("/F: directory expected");
                            bError = true;
                        }
                        break;
                    // These four switches take no value and only change the encoding used for
                    // output files.
                    case "-O": case "/O":
                        ecHost = System.Text.Encoding.ASCII;
                        break;
                    case "-A": case "/A":
                        ecHost = System.Text.Encoding.Default;
                        break;
                    case "-U": case "/U":
                        ecHost = System.Text.Encoding.UTF8;
                        break;
                    case "-T": case "/T":
                        ecHost = System.Text.Encoding.Unicode;
                        break;
                    // Only "s" is tested later. "l" still counts as a command word, so with -f or
                    // -F it keeps the tool listing instead of scripting, and without credentials
                    // it turns into an error instead of help.
                    case "l": case "s":
                        sCommand = args[iArg];
                        break;
                    // Switches scripting from DBMS_METADATA.GET_DDL to GET_XML and turns on the
                    // header and trailer merging used for single-file or console XML output.
                    case "-xml": case "/xml":
                        bXml = true;
                        break;
                    default:
                        Console.Error.WriteLine("Error: unrecognized command/option " + args[iArg]);
                        // Setting the index past the end stops parsing at the first unknown
                        // argument, and bError keeps anything from running.
                        bError = true;
                        iArg = args.Length;
                        break;
                }
            }

            // Missing credentials are not an error when no command word is given, and the tool
            // shows help instead. With l or s present they become an error.
            if (sUsername == "" || sPassword == "")
            {
                if (sCommand == "")
                    command = Command.Help;
                else
                {
                    bError = true;
                    Console.Error.WriteLine("Error: username / password missing");
                }
            }

            // Checked after the loop, so the order in which -f and -F appear does not matter.
            if (sOutFile != "" && sOutDir != "")
            {
                bError = true;
                Console.Error.WriteLine("Error: /f and /F mutually exclusive");
            }

            // An error wins over every other setting. A request that would otherwise list or
            // script becomes Null, and no connection is opened.
            if (bError)
                command = Command.Null;
            else if (sUsername != "" && sPassword != "")
            {
                // Without -s, -u or -p the command stays Help. With -s alone the tool lists
                // owners. With -o it lists objects, unless "s" is given or an output target is
                // set while no command word is present. In that case it scripts.
                if (sServer != "")
                {
                    // Example: -s db -u scott -p x -o HR -F out has no command word but has a
                    // folder, so it scripts HR; adding l to the same line makes it list HR's
                    // objects instead.
                    if (sOwner == "")
                        command = Command.ListOwners;
                    else if (sCommand == "s" || (sCommand == "" && (sOutFile != "" || sOutDir != "")))
                        command = Command.ScriptObjects;
                    else
                        command = Command.ListObjects;
                }
            }

            // Shared by the database branches. Each branch opens its own connection, and the
            // finally blocks close whatever is non-null when the branch ends.
            OracleConnection conn = null;
            OracleCommand cmd = null;
            // SqlDataReader comes from deviolib. The branches treat an exception from its
            // constructor as the query failing, and since the assignment never happens then, rdr
            // stays null and the next catalog view is tried.
            SqlDataReader rdr = null;

            if (command == Command.ScriptObjects && meta == MetaGet.Granted)
                command = Command.ScriptGrants;

            switch (command)
            {
                case Command.Null:
                    break;
                case Command.Help:
                    {
                        // The banner takes the product name from the first
                        // AssemblyProductAttribute on the running assembly and the version from
                        // the assembly's name.
                        System.Reflection.Assembly assembly = System.Reflection.Assembly.GetExecutingAssembly();
                        Object[] attributes = assembly.GetCustomAttributes(typeof(System.Reflection.AssemblyProductAttribute), false);
                        Console.WriteLine((attributes[0] as System.Reflection.AssemblyProductAttribute).Product
                                + " " + assembly.GetName().Version.ToString() + " (c) by vendor.example 2009-2010");
                        // A verbatim string, so its line breaks and indentation print exactly as
                        // laid out.
                        Console.WriteLine(@"
    list and script databases and database objects.

    usage: oraddlscript [options] [command]

    options: (leading '-' or '/')

    -s server       TNS name or host name or host:port
    -svc service    service name (if host name is provided)
    -o owner        owner name

    -u username     username (default: integrated authentication)
    -p password     password (if -u is missing, password for sa)

    -f filename     output to file
    -F directory    output to directory

    -xml            generate XML file

    -A              current ANSI codepage
    -O              ASCII
    -T              Unicode
    -U              UTF8
    
    commands:

    l               list objects
    s               script object/s (using dbms_meta.get*ddl)

    list object owners on server (implied by -s)
    list objects in database (implied by -s -o)
    script all objects (implied by -s -o -F/-f)
");
                    }
                    break;
                case Command.ListOwners:
                    {
                        // Any exception from opening the connection or reading rows lands in the
                        // outer catch, which prints the whole InnerException chain.
                        try
                        {
                            // Records which catalog level answered, DBA, ALL or USER, and it is
                            // shown in the heading.
                            string sMode = "";

                            conn = new OracleConnection(
                                GetDBConnectionString(sServer, sServiceName, sUsername, sPassword)
                                );
                            conn.Open();
                            // DBA_OBJECTS is tried first because it covers every schema in the
                            // database. If the reader cannot be created, the empty catch leaves
                            // rdr null and the narrower ALL_OBJECTS view is tried.
                            cmd = new OracleCommand("SELECT DISTINCT OWNER FROM DBA_OBJECTS ORDER BY 1", conn);
                            try
                            {
                                rdr = new SqlDataReader(cmd);
                                sMode = "DBA";
                            }
                            catch
                            {
                            }

                            // ALL_OBJECTS holds only objects the connected user can access, so the
                            // owner list may be shorter than the DBA one.
                            if (rdr == null)
                            {
                                cmd = new OracleCommand("SELECT DISTINCT OWNER FROM ALL_OBJECTS ORDER BY 1", conn);
                                try
                                {
                                    rdr = new SqlDataReader(cmd);
                                    sMode = "ALL";
                                }
                                catch
                                {
                                }
                            }

                            if (rdr == null)
                            {
                                // The last fallback lists only the connected user's own name. The
                                // column is aliased to OWNER so the read loop needs no change.
                                cmd = new OracleCommand("SELECT USERNAME AS OWNER FROM USER_USERS ORDER BY 1", conn);
                                try
                                {
                                    rdr = new SqlDataReader(cmd);
                                    sMode = "USER";
                                }
                                catch
                                {
                                }
                            }

                            if (rdr == null)
                            {
                                Console.Error.WriteLine("Error: failed to query DBA_OBJECTS, ALL_OBJECTS and USER_USERS");
                                // A break inside the try leaves the switch, but the finally block
                                // still runs and closes the connection.
                                break;
                            }

                            Console.WriteLine("Object owners on server " + sServer + " (" + sMode + "):");

                            while (rdr.Read())
                            {
                                // Columns are read by name. This works for all three queries
                                // because each one returns an OWNER column.
                                Console.WriteLine(rdr.GetString("OWNER"));
                            }

                        }
                        catch (Exception ex)
                        {
                            Console.Error.WriteLine("Error: " + ex.Message);
                            // Walks the InnerException chain so wrapped driver errors are shown
                            // too. The other two branches print only the outermost message.
                            while (ex.InnerException != null)
                            {
                                ex = ex.InnerException;
                                Console.Error.WriteLine("Error: " + ex.Message);
                            }
                        }
                        finally
                        {
                            if (rdr != null)
                                rdr.Close();
                            if (conn != null)
                                conn.Close();
                        }
                    }
                    break;
                case Command.ListObjects:
                    {
                        try
                        {
                            string sMode = "";

                            conn = new OracleConnection(
                                GetDBConnectionString(sServer, sServiceName, sUsername, sPassword)
                                );
                            conn.Open();
                            // Sorted by type, then name, so the listing groups objects by type.
                            // The owner is bound as a parameter rather than pasted into the text.
                            cmd = new OracleCommand("SELECT OBJECT_TYPE, OBJECT_NAME FROM DBA_OBJECTS WHERE OWNER = :OWNER ORDER BY 1, 2", conn);
                            cmd.Parameters.Add(":OWNER", sOwner);
                            try
                            {
                                rdr = new SqlDataReader(cmd);
                                sMode = "DBA";
                            }
                            catch
                            {
                            }

                            if (rdr == null)
                            {
                                // A new command object has no parameters yet, so the owner is
                                // bound again for the fallback query.
                                cmd = new OracleCommand("SELECT OBJECT_TYPE, OBJECT_NAME FROM ALL_OBJECTS WHERE OWNER = :OWNER ORDER BY 1, 2", conn);
                                cmd.Parameters.Add(":OWNER", sOwner);
                                try
                                {
                                    rdr = new SqlDataReader(cmd);
                                    sMode = "ALL";
                                }
                                catch
                                {
                                }
                            }

                            if (rdr == null)
                            {
                                // USER_OBJECTS has no OWNER column and takes no filter, so this
                                // fallback lists the connected user's own objects whatever -o
                                // named. The heading still shows the -o owner.
                                cmd = new OracleCommand("SELECT OBJECT_TYPE, OBJECT_NAME FROM USER_OBJECTS ORDER BY 1, 2", conn);
                                try
                                {
                                    rdr = new SqlDataReader(cmd);
                                    sMode = "USER";
                                }
                                catch
                                {
                                }
                            }

                            if (rdr == null)
                            {
                                Console.Error.WriteLine("Error: failed to query DBA_OBJECTS, ALL_OBJECTS and USER_OBJECTS");
                                break;
                            }

                            Console.WriteLine("Objects in schema " + sOwner + " on server " + sServer + " (" + sMode + "):");

                            while (rdr.Read())
                            {
                                Console.WriteLine(rdr.GetString("OBJECT_TYPE") + " "
                                        + rdr.GetString("OBJECT_NAME")
                                        );
                            }

                        }
                        catch (Exception ex)
                        {
                            Console.Error.WriteLine("Error: " + ex.Message);
                        }
                        finally
                        {
                            if (rdr != null)
                                rdr.Close();
                            if (conn != null)
                                conn.Close();
                        }
                    }
                    break;
                case Command.ScriptObjects:
                    {
                        try
                        {
                            string sMode = "";

                            conn = new OracleConnection(
                                GetDBConnectionString(sServer, sServiceName, sUsername, sPassword)
                                );
                            conn.Open();

                            // Sets the SQLTERMINATOR transform for this session so each GET_DDL
                            // result ends with a terminator. It must run on the same connection,
                            // and before any metadata call, to take effect.
                            cmd = new OracleCommand("BEGIN DBMS_METADATA.SET_TRANSFORM_PARAM(DBMS_METADATA.SESSION_TRANSFORM, 'SQLTERMINATOR', true); END;", conn);
                            cmd.ExecuteNonQuery();

                            // The function name is pasted into the later SELECT text because a
                            // bind variable can carry values but cannot name the function to call.
                            string sMeta = "";
                            if (bXml)
                                sMeta = "GET_XML";
                            else
                                sMeta = "GET_DDL";

                            // This is the list of object types sent to the IN clause, in
                            // DBMS_METADATA spelling. Types not listed here are never scripted.
                            // 'DATABASE LINK', 'MATERIALIZED VIEW' and 'JAVA SOURCE' are the
                            // catalog spellings and are mapped below.
                            string sFilter =
@"'AQ_QUEUE','AQ_QUEUE_TABLE','AQ_TRANSFORM','ASSOCIATION','AUDIT','AUDIT_OBJ','CLUSTER','COMMENT','CONSTRAINT',
'CONTEXT','DEFAULT_ROLE','DIMENSION','DIRECTORY','FGA_POLICY','FUNCTION','INDEX_STATISTICS',
'INDEX','INDEXTYPE','JAVA_SOURCE','JOB','LIBRARY','MATERIALIZED_VIEW','MATERIALIZED_VIEW_LOG','OBJECT_GRANT',
'OPERATOR','OUTLINE','PACKAGE','PACKAGE_SPEC','PACKAGE_BODY','PROCEDURE','PROFILE','PROXY','REF_CONSTRAINT',
'REFRESH_GROUP','RESOURCE_COST','RLS_CONTEXT','RLS_GROUP','RLS_POLICY','RMGR_CONSUMER_GROUP',
'RMGR_INTITIAL_CONSUMER_GROUP','RMGR_PLAN','RMGR_PLAN_DIRECTIVE','ROLE','ROLE_GRANT','ROLLBACK_SEGMENT',
'SEQUENCE','SYNONYM','SYSTEM_GRANT','TABLE','TABLE_DATA','TABLE_EXPORT','TABLE_STATISTICS','TABLESPACE',
'TABLESPACE_QUOTA','TRANSPORTABLE_EXPORT','TRIGGER','TRUSTED_DB_LINK','TYPE','TYPE_SPEC','TYPE_BODY',
'USER','VIEW','XMLSCHEMA','DATABASE LINK','MATERIALIZED VIEW','JAVA SOURCE'";
                            

                            // The type list is concatenated into the SQL while the owner is bound.
                            // Ordering by type, owner and name sets the order in which objects are
                            // scripted and written.
                            cmd = new OracleCommand(
@"SELECT OBJECT_TYPE, OWNER, OBJECT_NAME
FROM DBA_OBJECTS 
WHERE OWNER = :OWNER 
AND	OBJECT_TYPE IN (" + sFilter + ") ORDER BY 1, 2, 3", conn);
                            cmd.Parameters.Add(":OWNER", sOwner);
                            try
                            {
                                rdr = new SqlDataReader(cmd);
                                sMode = "DBA";
                            }
                            catch
                            {
                            }

                            if (rdr == null)
                            {
                                cmd = new OracleCommand(
@"SELECT OBJECT_TYPE, OWNER, OBJECT_NAME
FROM ALL_OBJECTS 
WHERE OWNER = :OWNER 
AND	OBJECT_TYPE IN (" + sFilter + ") ORDER BY 1, 2, 3", conn);
                                cmd.Parameters.Add(":OWNER", sOwner);
                                try
                                {
                                    rdr = new SqlDataReader(cmd);
                                    sMode = "ALL";
                                }
                                catch
                                {
                                }
                            }

                            if (rdr == null)
                            {
                                // SYS_CONTEXT supplies the OWNER column that USER_OBJECTS lacks.
                                // All three queries then share the same column names for the read
                                // loop.
                                cmd = new OracleCommand(
 @"SELECT OBJECT_TYPE, SYS_CONTEXT('USERENV', 'SESSION_USER') AS OWNER, OBJECT_NAME
FROM USER_OBJECTS 
WHERE OBJECT_TYPE IN (" + sFilter + ") ORDER BY 1, 2, 3"
                               , conn);
                                try
                                {
                                    rdr = new SqlDataReader(cmd);
                                    sMode = "USER";
                                }
                                catch
                                {
                                }
                            }

                            if (rdr == null)
                            {
                                Console.Error.WriteLine("Error: failed to query DBA_OBJECTS, ALL_OBJECTS and USER_OBJECTS");
                                break;
                            }

                            // Each entry is stored as "TYPE:NAME". The reader is drained into this
                            // list and closed before the metadata loop, which reuses rdr for every
                            // object.
                            List<string> lObjects = new List<string>();

                            while (rdr.Read())
                            {
                                // From USER_OBJECTS the owner is the session user, not the -o
                                // owner, and the metadata calls below need the real one.
                                sOwner = rdr.GetString("OWNER");
                                lObjects.Add(rdr.GetString("OBJECT_TYPE") + ":" + rdr.GetString("OBJECT_NAME"));
                            }

                            rdr.Close();

                            // One command serves every object. Its type and name parameters start
                            // empty and are set inside the loop, while :OWNER keeps the last owner
                            // read from the list.
                            cmd = new OracleCommand("SELECT DBMS_METADATA." + sMeta + "(:OBJECT_TYPE, :OBJECT_NAME, :OWNER) AS OBJECT_DDL FROM DUAL", conn);
                            cmd.Parameters.Add(":OBJECT_TYPE", "");
                            cmd.Parameters.Add(":OBJECT_NAME", "");
                            cmd.Parameters.Add(":OWNER", sOwner);

                            // Written before any redirect, so this heading always reaches the
                            // console and never lands in the output file.
                            Console.WriteLine("Objects in schema " + sOwner + " on server " + sServer + " (" + sMode + "):");

                            StreamWriter sw = null;
                            TextWriter savedStdOut = Console.Out;

                            // With /f, all script output goes to one file in the chosen encoding.
                            // The console writer is kept in savedStdOut so it can be restored afterwards.
                            if (sOutFile != "")
                            {
                                try
                                {
                                    sw = new StreamWriter(sOutFile, false, ecHost);
                                    Console.SetOut(sw);
                                }
                                catch (Exception ex)
                                {
                                    Console.Error.WriteLine("Error creating file '" + sOutFile + "': " + ex.Message);
                                    // A break here skips scripting completely, and the outer
                                    // finally still closes the connection.
                                    break;
                                }
                            }

                            try
                            {
                                // Used for XML sent to the console or to one file. They hold the
                                // first and last lines of the first object's XML and stay empty
                                // until that object is printed.
                                string sHeader = "";
                                string sTrailer = "";

                                foreach (string s in lObjects)
                                {
                                    // Splitting on ':' gives the type and then the name. Only the
                                    // first two pieces are used.
                                    string[] ss = s.Split(":".ToCharArray());
                                    string sType = ss[0];
                                    string sName = ss[1];

                                    string sDBMSType = sType;

                                    switch (sDBMSType)
                                    {
                                        // These object-type names in the catalog view have a space,
                                        // but DBMS_METADATA expects DB_LINK for database links and
                                        // '_' in place of the space for the others.
                                        // The original type is still used for the folder name and
                                        // the messages.
                                        case "DATABASE LINK":
                                            sDBMSType = "DB_LINK";
                                            break;
                                        case "MATERIALIZED VIEW":
                                        case "JAVA SOURCE":
                                            sDBMSType = sDBMSType.Replace(' ', '_');
                                            break;
                                    }

                                    // Only these two parameter values change between objects. The
                                    // command text and the owner binding stay fixed for the whole
                                    // loop.
                                    cmd.Parameters[":OBJECT_TYPE"].Value = sDBMSType;
                                    cmd.Parameters[":OBJECT_NAME"].Value = sName;

                                    // Reset so that, if creating the reader throws, the catch does
                                    // not close the previous object's reader again.
                                    rdr = null;
                                    try
                                    {
                                        rdr = new SqlDataReader(cmd);

                                        if (rdr != null)
                                        {

                                            // An object whose call returns no row is skipped
                                            // without any message, and its reader is still closed
                                            // below.
                                            if (rdr.Read())
                                            {
                                                // With /F, each object gets its own file at
                                                // <dir>/<TYPE>/<OWNER>.<NAME>.sql. The type folder
                                                // is created if it is missing. The file is opened
                                                // only after a row is read, so objects that return
                                                // no definition leave no empty file.
                                                if (sOutDir != "")
                                                {
                                                    string sOutPath = sOutDir + sType + Path.DirectorySeparatorChar + sOwner + "." + sName + ".sql";
                                                    try
                                                    {
                                                        System.IO.Directory.CreateDirectory(sOutDir + sType);
                                                        sw = new StreamWriter(sOutPath, false, ecHost);
                                                        Console.SetOut(sw);
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        Console.Error.WriteLine("Error creating file '" + sOutPath + "': " + ex.Message);
                                                        // This return ends Main and skips the remaining
                                                        // objects.
                                                        return;
                                                    }
                                                }

                                                // savedStdOut is the console writer saved before any
                                                // redirect. When output goes to a file or folder,
                                                // the object type and name still show on the console
                                                // as progress. With console-only output they are
                                                // skipped so they don't mix into the script.
                                                if (savedStdOut != Console.Out)
                                                    savedStdOut.WriteLine(sType + " " + sName);

                                                // XML written to a folder keeps each document whole
                                                // in its own file. XML sent to the console or one
                                                // file is merged into a single document. DDL is
                                                // always followed by a slash line.
                                                if (bXml)
                                                {
                                                    string sDDL = rdr.GetString("OBJECT_DDL");

                                                    if (string.IsNullOrEmpty(sOutDir))
                                                    {
                                                        if (sHeader == "")
                                                        {
                                                            // Taken from the first object only and printed once,
                                                            // before that object's body. The trailer is held
                                                            // back until every object has been written.
                                                            sHeader = sDDL.Substring(0, sDDL.IndexOf("\n"));
                                                            sTrailer = sDDL.Substring(sDDL.LastIndexOf("\n") + 1);
                                                            Console.WriteLine(sHeader);
                                                        }
                                                        // This prints the text between the first and last
                                                        // newline. For "A\nB\nC\nD"
                                                        // the first newline is at 1 and the last at 5, so
                                                        // the start is 2 and the length is 5 - 1 - 1 = 3,
                                                        // which gives "B\nC". Each object's own header and
                                                        // trailer lines are left out, so the combined output
                                                        // has one header and one trailer.
                                                        Console.WriteLine(sDDL.Substring(sDDL.IndexOf("\n") + 1,
                                                            sDDL.LastIndexOf("\n") - sDDL.IndexOf("\n") - 1));
                                                    }
                                                    else
                                                        Console.WriteLine(rdr.GetString("OBJECT_DDL"));
                                                }
                                                else
                                                {
                                                    Console.WriteLine(rdr.GetString("OBJECT_DDL"));
                                                    // In SQL*Plus a line holding only '/' runs the
                                                    // statement just entered, so the script can be run
                                                    // there.
                                                    Console.WriteLine("/");
                                                }

                                                // Each per-object file is flushed and closed right
                                                // after it is written, and the console writer is
                                                // restored, so the next object starts from the
                                                // console again.
                                                if (sOutDir != "")
                                                {
                                                    sw.Flush();
                                                    sw.Close();
                                                    Console.SetOut(savedStdOut);
                                                }
                                            }

                                            // Closes the reader on the success path; the catch
                                            // below closes it when the call fails.
                                            rdr.Close();
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        // Newlines in the Oracle message become "; " so each
                                        // failed object is reported on a single error line and the
                                        // loop moves on to the next one.
                                        Console.Error.WriteLine("Error: " + sMeta + " failed for " + sType + " " + sOwner + "." + sName + ": "
                                            + ex.Message.Replace("\n", "; ")
                                            );
                                        // This closes what the object opened, so that the next
                                        // object can run and the console is restored.
                                        if (rdr != null)
                                            rdr.Close();
                                        if (sOutDir != "" && Console.Out != savedStdOut)
                                        {
                                            Console.SetOut(savedStdOut);
                                            sw.Close();
                                        }
                                    }
                                }

                                // Ends the merged XML with the trailer taken from the first
                                // object. In DDL mode, or when no XML was printed, sTrailer is
                                // empty and this writes one blank line.
                                if (string.IsNullOrEmpty(sOutDir))
                                    Console.WriteLine(sTrailer);

                            }
                            catch (Exception ex)
                            {
                                // Reached only for an error outside the per-object catch. The
                                // console writer is put back before leaving the branch.
                                Console.Error.WriteLine("Error iterating objects: " + ex.Message);
                                Console.SetOut(savedStdOut);
                                break;
                            }

                            // With -f the single file stays open across all objects, and is
                            // flushed and closed only here, after the loop, before the console
                            // writer comes back.
                            if (sOutFile != "")
                            {
                                sw.Flush();
                                sw.Close();
                                Console.SetOut(savedStdOut);
                            }


                        }
                        catch (Exception ex)
                        {
                            Console.Error.WriteLine("Error: " + ex.Message);
                        }
                        finally
                        {
                            // Only the connection is closed here, because the readers were already
                            // closed after the object list and after each object.
                            if (conn != null)
                                conn.Close();
                        }
                    }
                    break;
                case Command.ScriptGrants:
                    {
                    }
                    break;
            }
        }

        /// <summary>
        /// Builds the ODP.NET connection string. With no service name, the server text goes into
        /// Data Source as given, so a TNS alias works there. With a service name, it builds a full
        /// TCP connect descriptor around host, optional port and service.
        /// </summary>
        static string GetDBConnectionString(string sServer, string sServiceName, string sUsername, string sPassword)
        {
            string cs = "";
            if (sServiceName == null || sServiceName == "")
            {
                cs = "Data Source="
                    + sServer
                    + ";User Id="
                    + sUsername
                    + ";Password="
                    + sPassword
                    + ";";
            }
            else
            {
                // Example: "dbhost:1522" splits into "dbhost" and "1522", which gives HOST=dbhost
                // and PORT=1522. "dbhost" alone, or "dbhost:" with its empty part dropped, leaves
                // out PORT.
                string[] sParts = sServer.Split(":".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);

                // SERVER=DEDICATED asks the listener for a dedicated server process, and
                // SERVICE_NAME takes the -svc value unchanged.
                cs = "Data Source=(DESCRIPTION=(ADDRESS_LIST=(ADDRESS=(PROTOCOL=TCP)(HOST="
                    + sParts[0] + ")"
                    + (sParts.Length > 1 ? ("(PORT=" + sParts[1] + ")") : "")
                    + "))(CONNECT_DATA=(SERVER=DEDICATED)(SERVICE_NAME="
                    + sServiceName
                    + ")));User Id="
                    + sUsername
                    + ";Password="
                    + sPassword
                    + ";";
            }
            return cs;
        }

    }
}
