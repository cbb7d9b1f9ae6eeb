/*
 * A command-line tool that connects to an Oracle database and either prints usage, lists the
 * schema owners, lists one owner's objects, or writes DDL or XML for those objects through
 * DBMS_METADATA. Main reads the switches into local strings in one pass, turns them into a single
 * Command, and runs one branch of a switch. Each database branch gets its connection string from
 * GetDBConnectionString, then tries the DBA_, ALL_ and USER_ dictionary views in that order and
 * uses the first one whose reader opens. Scripting first collects the type and name pairs, then
 * reruns one parameterized metadata query for each object. Output goes to the console, to one file
 * (-f), or to one file per object (-F), by redirecting Console.Out and restoring it afterwards.
 */
using System;
using System.Collections.Generic;
using System.Text;

using System.Data;
using DDTek.Oracle;
using deviolib; 
using System.Reflection;
using System.IO;

namespace oraddlscript
{
    class Program
    {
        /// <summary>
        /// Null is the do-nothing state chosen after any argument error, so that only the messages
        /// already written to Console.Error appear; Help is both the starting value and the result
        /// when connection details are incomplete.
        /// </summary>
        enum Command { Null, Help, ListOwners, ListObjects, ScriptObjects, ScriptGrants }
        enum MetaGet { DDL, Granted }

        static void Main(string[] args)
        {
            // Help stays selected unless the later checks find server, user and password all
            // present, so a bare run, or one without -s, prints usage.
            Command cmd = Command.Help;
            int ai = 0;
            bool fError = false;

            string sServer = "";
            string sServiceName = "";
            string sOwner = "";
            string sUser = "";
            string sPassword = "";
            string sFilename = "";
            string sDirectory = "";
            string sObject = "";

            string sObjects = "";

            // Codepage only affects files written for -f or -F; console output keeps its own
            // encoding. The last codepage switch wins, so "-U -A" ends with the ANSI default.
            System.Text.Encoding Codepage = Console.OutputEncoding;

            bool fXML = false; 
            MetaGet metaGet = MetaGet.DDL; 

            // Switches are matched case-sensitively: -f is a file and -F a directory, -o is the
            // owner and -O the ASCII codepage, -u is the user and -U UTF8.
            while (ai < args.Length)
            {
                switch (args[ai])
                {
                    case "/s":
                    case "-s":
                        // Each value-taking switch moves ai to its value. If the switch is the
                        // last argument, ai now equals args.Length, the ai++ at the loop's end
                        // pushes it past, and the loop ends with fError set.
                        ai++;
                        if (ai < args.Length)
                            sServer = args[ai];
                        else
                        {
                            Console.Error.WriteLine("/s: host or TNS name expected");
                            fError = true;
                        }
                        break;
                    case "/svc":
                    case "-svc":
                        ai++;
                        if (ai < args.Length)
                            sServiceName = args[ai];
                        else
                        {
                            Console.Error.WriteLine("/svc: service name expected");
                            fError = true;
                        }
                        break;
                    case "/o":
                    case "-o":
                        ai++;
                        if (ai < args.Length)
                            sOwner = args[ai];
                        else
                        {
                            Console.Error.WriteLine("/user: owner name expected");
                            fError = true;
                        }
                        break;
                    case "/u":
                    case "-u":
                        ai++;
                        if (ai < args.Length)
                            sUser = args[ai];
                        else
                        {
                            Console.Error.WriteLine("/u: username expected");
                            fError = true;
                        }
                        break;
                    case "/p":
                    case "-p":
                        ai++;
                        if (ai < args.Length)
                            sPassword = args[ai];
                        else
                        {
                            Console.Error.WriteLine("/p: password expected");
                            fError = true;
                        }
                        break;
                    case "-f":
                    case "/f":
                        ai++;
                        if (ai < args.Length)
                            sFilename = args[ai];
                        else
                        {
                            Console.Error.WriteLine("/f: filename expected");
                            fError = true;
                        }
                        break;
                    case "-F":
                    case "/F":
                        ai++;
                        if (ai < args.Length)
                        {
                            sDirectory = args[ai];
                            // Adding the separator lets later code append a type folder directly,
                            // so "out" becomes "out" plus the separator, and per-object files then
                            // land under "out", the type name and the separator again.
                            if (!sDirectory.EndsWith(Path.DirectorySeparatorChar))
                                sDirectory += Path.DirectorySeparatorChar;
                        }
                        else
                        {
                            Console.Error.WriteLine("/F: directory expected");
                            fError = true;
                        }
                        break;

                    case "-O":
                    case "/O":
                        Codepage = System.Text.Encoding.ASCII;
                        break;
                    case "-A":
                    case "/A":
                        Codepage = System.Text.Encoding.Default;
                        break;
                    case "-U":
                    case "/U":
                        Codepage = System.Text.Encoding.UTF8;
                        break;
                    case "-T":
                    case "/T":
                        Codepage = System.Text.Encoding.Unicode;
                        break;

                    // The bare words l and s are commands rather than switches. The word itself is
                    // kept in sObject and only compared later, where anything other than s falls
                    // back to listing.
                    case "l":
                    case "s":
                        sObject = args[ai];
                        break;

                    case "-xml":
                    case "/xml":
                        fXML = true;
                        break;

                    default:
                        Console.Error.WriteLine("Error: unrecognized command/option " + args[ai]);
                        fError = true;
                        // Setting ai to args.Length stops parsing at the first unknown word, so
                        // any later arguments are neither checked nor reported.
                        ai = args.Length;
                        break;
                }
                ai++;
            }


            // Without both credentials, a run is only valid as a help request: with no command
            // word it shows usage, but an explicit l or s is reported as an error.
            if (String.IsNullOrEmpty(sUser) || String.IsNullOrEmpty(sPassword))
            {
                if (String.IsNullOrEmpty(sObject))
                    cmd = Command.Help;
                else
                {
                    fError = true;
                    Console.Error.WriteLine("Error: username / password missing");
                }
            }

            if ((!String.IsNullOrEmpty(sFilename)) && (!String.IsNullOrEmpty(sDirectory)))
            {
                fError = true;
                Console.Error.WriteLine("Error: /f and /F mutually exclusive");
            }


            // Example: "-s orcl -u scott -p tiger" gives ListOwners, and adding "-o HR" gives
            // ListObjects. Adding "-F out" or "s" as well gives ScriptObjects, while "l" with -F
            // still lists, because sObject is then non-empty and not s. Without -s, the command
            // stays Help even when credentials are given.
            if (fError)
            {
                cmd = Command.Null;
            }
            else if (!String.IsNullOrEmpty(sServer) && !String.IsNullOrEmpty(sUser) && !String.IsNullOrEmpty(sPassword))
            {
                if (String.IsNullOrEmpty(sOwner))
                    cmd = Command.ListOwners;
                else
                {
                    if (sObject == "s"
                        || ((String.IsNullOrEmpty(sObject)) && ((!String.IsNullOrEmpty(sFilename)) || (!String.IsNullOrEmpty(sDirectory)))))
                        cmd = Command.ScriptObjects;
                    else
                        cmd = Command.ListObjects;
                }
            }



            // All three are shared by every branch. A null dr after the fallback queries means no
            // dictionary view could be read, and each branch's finally closes what was opened.
            OracleConnection cn = null;
            OracleCommand cm = null;
            SqlDataReader dr = null;

            if (cmd == Command.ScriptObjects
                && metaGet == MetaGet.Granted)
                cmd = Command.ScriptGrants;

            switch (cmd)
            {
                case Command.Null:
                    break;

                case Command.Help:
                    // The banner needs an AssemblyProductAttribute on the executing assembly,
                    // since attributes[0] is read without a length check. The version comes from
                    // the assembly name.
                    System.Reflection.Assembly a = System.Reflection.Assembly.GetExecutingAssembly();
                    Object[] attributes = a.GetCustomAttributes(typeof(AssemblyProductAttribute), false);
                    Console.WriteLine((attributes[0] as AssemblyProductAttribute).Product 
                        + " " + a.GetName().Version.ToString() + " (c) by vendor.example 2009-2010");
                    Console.WriteLine(@"
    list and script databases and database objects.

    usage: oraddlscriptdd [options] [command]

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
                    break;


                case Command.ListOwners:
                    try
                    {
                        // The inner try reports the failure and then each inner exception's
                        // message in turn. The outer finally closes the reader and the connection
                        // on every path, including the break below.
                        try
                        {
                            string sSource = "";
                            // Failures in building or opening the connection are reported by the
                            // catch below, and the finally skips whatever is still null.
                            cn = new OracleConnection(GetDBConnectionString(sServer, sServiceName, sUser, sPassword));
                            cn.Open();

                            // DBA_OBJECTS is tried first. When the SqlDataReader constructor
                            // throws, the empty catch leaves dr null, which triggers the next,
                            // narrower view. sSource records which view answered and is shown in
                            // the heading.
                            cm = new OracleCommand("SELECT DISTINCT OWNER FROM DBA_OBJECTS ORDER BY 1", cn);
                            try
                            {
                                dr = new deviolib.SqlDataReader(cm);
                                sSource = "DBA";
                            }
                            catch {}
                            if (dr == null)
                            {
                                cm = new OracleCommand("SELECT DISTINCT OWNER FROM ALL_OBJECTS ORDER BY 1", cn);
                                try
                                {
                                    dr = new deviolib.SqlDataReader(cm);
                                    sSource = "ALL";
                                }
                                catch { }
                            }
                            if (dr == null)
                            {
                                // USER_USERS yields only the session's own user name, aliased to
                                // OWNER so that the read loop below works unchanged.
                                cm = new OracleCommand("SELECT USERNAME AS OWNER FROM USER_USERS ORDER BY 1", cn);
                                try
                                {
                                    dr = new deviolib.SqlDataReader(cm);
                                    sSource = "USER";
                                }
                                catch {}
                            }
                            if (dr == null)
                            {
                                Console.Error.WriteLine("Error: failed to query DBA_OBJECTS, ALL_OBJECTS and USER_USERS");
                                // This break leaves the switch case from inside the try; the
                                // finally blocks still run and close the connection.
                                break;
                            }
                            Console.WriteLine("Object owners on server " + sServer + " (" + sSource + "):");
                            // Rows are read by column name, so each fallback query must expose an
                            // OWNER column.
                            while (dr.Read())
                                Console.WriteLine(dr.GetString("OWNER"));
                        }
                        catch (Exception e)
                        {
                            Console.Error.WriteLine("Error: " + e.Message);
                            while (e.InnerException != null)
                            {
                                e = e.InnerException;
                                Console.Error.WriteLine("Error: " + e.Message);
                            }
                        }
                    }
                    finally
                    {
                        if (dr != null)
                            dr.Close();

                        if (cn != null)
                            cn.Close();
                    }
                    break;

                case Command.ListObjects:
                    try
                    {
                        string sSource = "";
                        cn = new OracleConnection(GetDBConnectionString(sServer, sServiceName, sUser, sPassword));
                        cn.Open();

                        // The owner is passed as a bound value for the single ? marker rather than
                        // spliced into the SQL text. ORDER BY 1, 2 sorts by type, then by name.
                        cm = new OracleCommand(
                            @"SELECT OBJECT_TYPE, OBJECT_NAME FROM DBA_OBJECTS WHERE OWNER = ? ORDER BY 1, 2",
                            cn);
                        cm.Parameters.AddWithValue("@owner", sOwner);
                        try
                        {
                            dr = new SqlDataReader(cm);
                            sSource = "DBA";
                        }
                        catch { }
                        if (dr == null)
                        {
                            cm = new OracleCommand(
                                @"SELECT OBJECT_TYPE, OBJECT_NAME FROM ALL_OBJECTS WHERE OWNER = ? ORDER BY 1, 2",
                                cn);
                            cm.Parameters.AddWithValue("@OWNER", sOwner);
                            try
                            {
                                dr = new deviolib.SqlDataReader(cm);
                                sSource = "ALL";
                            }
                            catch { }
                        }
                        if (dr == null)
                        {
                            // USER_OBJECTS has no owner filter, so in this last fallback the
                            // listing shows the session user's objects, whatever -o named.
                            cm = new OracleCommand(
                                @"SELECT OBJECT_TYPE, OBJECT_NAME FROM USER_OBJECTS ORDER BY 1, 2",
                                cn);
                            try
                            {
                                dr = new deviolib.SqlDataReader(cm);
                                sSource = "USER";
                            }
                            catch {}
                        }
                        if (dr == null)
                        {
                            Console.Error.WriteLine("Error: failed to query DBA_OBJECTS, ALL_OBJECTS and USER_OBJECTS");
                            break;
                        }
                        Console.WriteLine(@"Objects in schema " + sOwner + " on server " + sServer + @" (" + sSource + @"):");
                        while (dr.Read())
                           Console.WriteLine(dr.GetString("OBJECT_TYPE") + " " + dr.GetString("OBJECT_NAME"));
                    }
                    catch (Exception e)
                    {
                        // Unlike the owner listing, only the outermost exception message is
                        // printed here.
                        Console.Error.WriteLine("Error: " + e.Message);
                    }
                    finally
                    {
                        if (dr != null)
                            dr.Close();

                        if (cn != null)
                            cn.Close();
                    }
                    break;

                case Command.ScriptObjects:
                    try
                    {
                        string sSource = "";
                        cn = new OracleConnection(GetDBConnectionString(sServer, sServiceName, sUser, sPassword));
                        cn.Open();

                        // DBMS_METADATA transform parameters hold for the session, so this must
                        // run on the same connection before the GET_DDL calls. SQLTERMINATOR makes
                        // each returned statement end with a terminator.
                        OracleCommand cmTransform = new OracleCommand(
                            @"BEGIN DBMS_METADATA.SET_TRANSFORM_PARAM(DBMS_METADATA.SESSION_TRANSFORM, 'SQLTERMINATOR', true); " +
                            @"END;", cn);
                        cmTransform.ExecuteNonQuery();

                        // The type names are inlined into an IN list. Both underscore and space
                        // forms appear because the dictionary views report types such as DATABASE
                        // LINK with a space. The switch inside the loop maps the spaced forms to
                        // the names passed to the metadata call.
                        sObjects = @"'AQ_QUEUE','AQ_QUEUE_TABLE','AQ_TRANSFORM','ASSOCIATION','AUDIT','AUDIT_OBJ','CLUSTER','COMMENT','CONSTRAINT',
'CONTEXT','DEFAULT_ROLE','DIMENSION','DIRECTORY','FGA_POLICY','FUNCTION','INDEX_STATISTICS',
'INDEX','INDEXTYPE','JAVA_SOURCE','JOB','LIBRARY','MATERIALIZED_VIEW','MATERIALIZED_VIEW_LOG','OBJECT_GRANT',
'OPERATOR','OUTLINE','PACKAGE','PACKAGE_SPEC','PACKAGE_BODY','PROCEDURE','PROFILE','PROXY','REF_CONSTRAINT',
'REFRESH_GROUP','RESOURCE_COST','RLS_CONTEXT','RLS_GROUP','RLS_POLICY','RMGR_CONSUMER_GROUP',
'RMGR_INTITIAL_CONSUMER_GROUP','RMGR_PLAN','RMGR_PLAN_DIRECTIVE','ROLE','ROLE_GRANT','ROLLBACK_SEGMENT',
'SEQUENCE','SYNONYM','SYSTEM_GRANT','TABLE','TABLE_DATA','TABLE_EXPORT','TABLE_STATISTICS','TABLESPACE',
'TABLESPACE_QUOTA','TRANSPORTABLE_EXPORT','TRIGGER','TRUSTED_DB_LINK','TYPE','TYPE_SPEC','TYPE_BODY',
'USER','VIEW','XMLSCHEMA','DATABASE LINK','MATERIALIZED VIEW','JAVA SOURCE'";

                        // -xml only changes which DBMS_METADATA function is called. The name is
                        // concatenated into the SQL text, since a function name cannot be a bind
                        // value.
                        string sDDLType = "";
                        if (fXML)
                            sDDLType = "GET_XML";
                        else
                            sDDLType = "GET_DDL";

                        // Sorting by type, owner and name groups the script output, and the order
                        // in which files are written, by object type.
                        cm = new OracleCommand(
                            @"SELECT OBJECT_TYPE, OWNER, OBJECT_NAME
FROM DBA_OBJECTS 
WHERE OWNER = ?
AND	OBJECT_TYPE IN (" + sObjects + ") ORDER BY 1, 2, 3", cn);
                        cm.Parameters.AddWithValue("@OWNER", sOwner);
                        try
                        {
                            dr = new deviolib.SqlDataReader(cm);
                            sSource = "DBA";
                        }
                        catch { }
                        // The ALL_OBJECTS fallback keeps the same owner filter, so it scripts only
                        // those objects of that owner that the session can see.
                        if (dr == null)
                        {
                            cm = new OracleCommand(
                            @"SELECT OBJECT_TYPE, OWNER, OBJECT_NAME
FROM ALL_OBJECTS 
WHERE OWNER = ?
AND	OBJECT_TYPE IN (" + sObjects + ") ORDER BY 1, 2, 3", cn);
                            cm.Parameters.AddWithValue("@OWNER", sOwner);
                            try
                            {
                                dr = new deviolib.SqlDataReader(cm);
                                sSource = "ALL";
                            }
                            catch { }
                        }
                        if (dr == null)
                        {
                            // SYS_CONTEXT supplies the session user as OWNER, so the row shape
                            // matches the DBA and ALL queries.
                            cm = new OracleCommand(
                                @"SELECT OBJECT_TYPE, SYS_CONTEXT('USERENV', 'SESSION_USER') AS OWNER, OBJECT_NAME
FROM USER_OBJECTS 
WHERE OBJECT_TYPE IN (" + sObjects + ") ORDER BY 1, 2, 3", cn);
                            try
                            {
                                dr = new deviolib.SqlDataReader(cm);
                                sSource = "USER";
                            }
                            catch { }
                        }
                        if (dr == null)
                        {
                            Console.Error.WriteLine("Error: failed to query DBA_OBJECTS, ALL_OBJECTS and USER_OBJECTS");
                            break;
                        }
                        // All type and name pairs are read into memory and the reader is closed
                        // before any metadata call, so the per-object query runs with no result
                        // set from this one still open. Each entry is joined with a colon, e.g.
                        // "TABLE:EMP", and split again in the loop.
                        List<string> objs = new List<string>();
                        while (dr.Read())
                        {
                            // From USER_OBJECTS the owner is the session user, not the -o owner.
                            sOwner = dr.GetString("OWNER");
                            objs.Add(dr.GetString("OBJECT_TYPE") + ":" + dr.GetString("OBJECT_NAME"));
                        }
                        dr.Close();


                        // One command is built and reused. Its parameters are added in the order
                        // of the three ? markers (object type, name and schema), and only the
                        // first two change for each object.
                        cm = new OracleCommand(
                            @"SELECT DBMS_METADATA."
                            + sDDLType +
                            @"(?, ?, ?) AS OBJECT_DDL FROM DUAL",
                            cn);
                        cm.Parameters.AddWithValue("@OBJECT_TYPE", "");
                        cm.Parameters.AddWithValue("@OBJECT_NAME", "");
                        cm.Parameters.AddWithValue("@OWNER", sOwner);

                        // The heading is written before any redirection, so it always goes to the
                        // real console, even with -f.
                        Console.WriteLine("Objects in schema " + sOwner + " on server " + sServer + @" (" + sSource + @"):");

                        StreamWriter sw = null;
                        // savedStdOut is the reference for every redirection below. Comparing
                        // Console.Out to it tells whether a file is currently receiving output,
                        // and each path that closes a file sets the console back to it.
                        TextWriter savedStdOut = Console.Out;

                        if (!String.IsNullOrEmpty(sFilename))
                        {
                            try
                            {
                                // With -f, a single writer in the chosen codepage, overwriting any
                                // existing file, takes all console output for the whole loop. If
                                // it cannot be created, the case ends before any object is
                                // scripted, and the finally closes the connection.
                                sw = new StreamWriter(sFilename, false, Codepage);
                                Console.SetOut(sw);
                            }
                            catch (Exception e)
                            {
                                Console.Error.WriteLine(@"Error creating file '" + sFilename + "': " + e.Message);
                                break;
                            }
                        }

                        try
                        {
                            // pre and post hold the first and last lines of the first XML
                            // document. pre staying empty marks that no document has been printed
                            // yet.
                            string pre = ""; string post = "";
                            foreach (string obj in objs)
                            {
                                string[] os = obj.Split(@":".ToCharArray()); 
                                string sType = os[0], sName = os[1];
                                string sType1 = sType;

                                // Only the name passed to the metadata call is mapped: DATABASE
                                // LINK becomes DB_LINK, and MATERIALIZED VIEW becomes
                                // MATERIALIZED_VIEW. sType keeps the dictionary spelling for
                                // folder names and messages.
                                switch (sType1)
                                {
                                    case @"DATABASE LINK":
                                        sType1 = @"DB_LINK";
                                        break;
                                    case @"MATERIALIZED VIEW":
                                    case @"JAVA SOURCE":
                                        sType1 = sType1.Replace(' ', '_');
                                        break;
                                }

                                // PARAMETER
                                cm.Parameters["@OBJECT_TYPE"].Value = sType1;
                                cm.Parameters["@OBJECT_NAME"].Value = sName;

                                // Resetting dr keeps the catch below from closing a reader that
                                // belongs to an earlier object.
                                dr = null;
                                try
                                {
                                    dr = new deviolib.SqlDataReader(cm);
                                    if (dr != null)
                                    {
                                        // When the query returns no row, nothing is written and no
                                        // file is created for that object.
                                        if (dr.Read())
                                        {
                                            if (!String.IsNullOrEmpty(sDirectory))
                                            {
                                                // create subdirectory based on object type
                                                string sFile = sDirectory + sType + Path.DirectorySeparatorChar + sOwner + "." + sName + ".sql";
                                                try
                                                {
                                                    // Each object gets its own file under a folder named
                                                    // after its dictionary type, e.g. out, TABLE,
                                                    // separator, HR.EMP.sql. The name ends in .sql even
                                                    // with -xml, and CreateDirectory does nothing when
                                                    // the folder already exists.
                                                    System.IO.Directory.CreateDirectory(sDirectory + sType);
                                                    sw = new StreamWriter(sFile, false, Codepage);
                                                    Console.SetOut(sw);

                                                }
                                                catch (Exception e)
                                                {
                                                    Console.Error.WriteLine(@"Error creating file '" + sFile + "': " + e.Message);
                                                    // Returning ends Main, but the enclosing finally
                                                    // still closes the connection.
                                                    return;
                                                }
                                            }
                                            // While a file receives the script, a progress line
                                            // with the type and object name goes to the saved
                                            // console writer instead.
                                            if (Console.Out != savedStdOut)
                                                savedStdOut.WriteLine(sType + " " + sName);
                                            if (fXML)
                                            {
                                                string sddl = dr.GetString("OBJECT_DDL");
                                                if (String.IsNullOrEmpty(sDirectory))
                                                {
                                                    // strip xml and xmlns in concatenated files
                                                    if (pre == "")
                                                    {
                                                        // Example: for a document "A\nB\nC", IndexOf gives 1
                                                        // and LastIndexOf gives 3, so pre is "A", post is
                                                        // "C", and the body printed is Substring(2, 1),
                                                        // which is "B". Only the first document's outer
                                                        // lines are kept, so the concatenated output has one
                                                        // opening and one closing line around all bodies. A
                                                        // document without a newline makes Substring throw,
                                                        // and the per-object catch reports it.
                                                        pre = sddl.Substring(0, sddl.IndexOf("\n"));
                                                        post = sddl.Substring(sddl.LastIndexOf("\n") + 1);
                                                        Console.WriteLine(pre);
                                                    }
                                                    Console.WriteLine(sddl.Substring(sddl.IndexOf("\n") + 1,
                                                        sddl.LastIndexOf("\n") - sddl.IndexOf("\n") - 1));
                                                }
                                                else
                                                {
                                                    // directory: output exact content of get_xml
                                                    Console.WriteLine(dr.GetString("OBJECT_DDL"));
                                                }
                                            }
                                            else
                                            {
                                                // In DDL mode each statement is followed by a line
                                                // holding only a slash.
                                                Console.WriteLine(dr.GetString("OBJECT_DDL"));
                                                Console.WriteLine("/");
                                            }
                                            // In -F mode the per-object file is flushed and closed
                                            // and the console restored, so the next object starts
                                            // from the real console again.
                                            if (!String.IsNullOrEmpty(sDirectory))
                                            {
                                                sw.Flush();
                                                sw.Close();
                                                Console.SetOut(savedStdOut);
                                            }
                                        }
                                        dr.Close();
                                    }
                                }
                                catch (Exception e)
                                {
                                    // Newlines in the message are replaced, so each failed object
                                    // is reported on one line of Console.Error, and the loop goes
                                    // on with the next object.
                                    Console.Error.WriteLine(@"Error: " + sDDLType + @" failed for " + sType
                                        + " " + sOwner + "." + sName + @": " + e.Message.Replace("\n", "; "));
                                    // Close what this object opened, so that the next one can run.
                                    if (dr != null)
                                        dr.Close();
                                    // The file is closed only in -F mode; with -f, the shared file
                                    // stays open for the remaining objects.
                                    if (!String.IsNullOrEmpty(sDirectory) && Console.Out != savedStdOut)
                                    {
                                        Console.SetOut(savedStdOut);
                                        sw.Close();
                                    }
                                }

                            }
                            // Outside -F mode, post ends the concatenated XML begun by pre. In DDL
                            // mode post is still empty, so this writes a blank line.
                            if (String.IsNullOrEmpty(sDirectory))
                                Console.WriteLine(post);
                        }
                        catch (Exception e)
                        {
                            Console.Error.WriteLine("Error iterating objects: " + e.Message);
                            // The break from here still runs the outer finally, which closes the
                            // connection.
                            Console.SetOut(savedStdOut);
                            break;
                        }

                        if (!String.IsNullOrEmpty(sFilename))
                        {
                            // The single -f file is flushed and closed, then output returns to the
                            // console.
                            sw.Flush();
                            sw.Close();
                            Console.SetOut(savedStdOut);
                        }
                    }
                    catch (Exception e)
                    {
                        Console.Error.WriteLine("Error: " + e.Message);
                    }
                    finally
                    {
                        if (cn != null)
                            cn.Close();
                    }
                    break;

                case Command.ScriptGrants:
                    break;
            }
        }

        

        /// <summary>
        /// With a service name, the server argument is read as host or host:port, e.g.
        /// "dbhost:1522" gives Host=dbhost;Port=1522. Without one, it is passed whole as Data
        /// Source, e.g. a TNS name. Empty pieces are dropped by the split, so ":1522" yields
        /// Host=1522. Main calls this only when the server string is non-empty, so ss[0] exists.
        /// </summary>
        private static string GetDBConnectionString(string sServer, string sServiceName, string sUsername, string sPassword)
        {
            string sConnstr = "";
            if (!String.IsNullOrEmpty(sServiceName))
            {
                string[] ss = sServer.Split(@":".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                sConnstr = @"Host=" + ss[0] + (ss.Length > 1 ? ";Port=" + ss[1] : "")
                    + @";User ID=" + sUsername + @";Password=" + sPassword + @";Service Name=" + sServiceName;
            }
            else
            {
                sConnstr = @"Data Source=" + sServer + @";User ID=" + sUsername + @";Password=" + sPassword;
            }
            return sConnstr;
        }
    }
}
