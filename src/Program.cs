/*
 * Runs one operation per process from the command line and reports the outcome through the process
 * exit code. Main regroups the raw arguments so that values made of several words stay whole, and
 * hands them to ParseCommandArgs, which binds the switches onto an EpeStandaloneParameters object.
 * That object goes to an EpeStandalone engine, and the Option value picks which engine method
 * runs. The McsSaExitCode that method returns becomes the exit code. Missing arguments, parse
 * errors and an unknown option exit with 1, and exceptions map to 4, 3 or 10, with
 * GetMostInnerException supplying the deepest message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fclp;

using EasyPayUtilLib;

namespace EasyPayClientService
{
    /// <summary>
    /// Holds the values bound from the command line; the whole object goes to the EpeStandalone
    /// constructor, while Main itself reads only Option, BatchRefId, IdList and the two path
    /// properties.
    /// </summary>
    public class EpeStandaloneParameters
    {
        public string SageApi { get; set; }
        /// <summary>
        /// Names the operation to run; it must equal one of the case labels in Main exactly,
        /// because the switch compares the strings as they are, case included.
        /// </summary>
        public string Option { get; set; }
        public string DbServerName { get; set; }
        public string DbName { get; set; }
        public string DbUserName { get; set; }
        public string DbPassword { get; set; }
        public string ApiUser { get; set; }
        public string ApiPassword { get; set; }
        public string ApiKey { get; set; }
        public string ApiUrl { get; set; }
        public string LogPath { get; set; }
        public string DebugPath { get; set; }
        public string BatchRefId { get; set; }
        public DateTime FromDate { get; set; }
        /// <summary>
        /// Main passes this through unparsed, as one string, to the engine methods that take it.
        /// </summary>
        public string IdList { get; set; }
    }

    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main(string[] args)
        {
            // With no arguments nothing is parsed, and the else branch logs an error and exits
            // with 1.
            if ( args.Length > 0)
            {
                string ArgStringTemp = "";
                List<string> ArgList = new List<string>();
                string[] ArgArray;

                // Each token that starts with a slash stays its own entry, and the tokens between
                // switches are joined with spaces into one value. For example /d My Db /o
                // SendLookups becomes /d, My Db, /o, SendLookups, so a value the shell split into
                // words is rebuilt before parsing.
                for (int argIdx = 0; argIdx < args.Length; argIdx++)
                {
                    if (args[argIdx].StartsWith("/"))
                    {
                        if (!string.IsNullOrWhiteSpace(ArgStringTemp))
                        {
                            ArgList.Add(ArgStringTemp.Trim());
                        }
                        ArgList.Add(args[argIdx]);
                        ArgStringTemp = "";
                    }
                    else
                    {
                        // The leading space added here is removed by Trim when the value is
                        // flushed.
                        ArgStringTemp = ArgStringTemp + " " + args[argIdx];
                    }
                }

                // Flushes the last value, because no later switch is left to trigger the flush
                // inside the loop.
                if (!string.IsNullOrWhiteSpace(ArgStringTemp))
                {
                    ArgList.Add(ArgStringTemp.Trim());
                    ArgStringTemp = "";
                }

                ArgArray = ArgList.ToArray();

                try
                {

                    FluentCommandLineParser<EpeStandaloneParameters> parser
                = new FluentCommandLineParser<EpeStandaloneParameters>();

                    ICommandLineParserResult parseResult
                        = ParseCommandArgs(parser, ArgArray);

                    if (parseResult.HasErrors == false)
                    {
                        EpeStandaloneParameters argsProg = parser.Object;

                        // Both log targets are set before any logging below, so the parameter dump
                        // already goes to the requested files.
                        if (string.IsNullOrEmpty(argsProg.DebugPath) == false)
                        {
                            Logger.SetEpeDebugPath(argsProg.DebugPath);
                        }

                        if (string.IsNullOrEmpty(argsProg.LogPath) == false)
                        {
                            Logger.SetEpeLogPath(argsProg.LogPath);
                        }

                        Logger.LogDebug("Submission Parameters");
                        Logger.DashLine(false);
                        Logger.LogDebug("Batch Reference Id : " + argsProg.BatchRefId);
                        Logger.LogDebug("Log File           : " + argsProg.LogPath);
                        Logger.LogDebug("Debug File         : " + argsProg.DebugPath);
                        Logger.EmptyLine(false);

                        // The engine receives the same parsed object, including the database and
                        // API values that Main never reads itself.
                        EpeStandalone EpeEngine = new EpeStandalone(parser.Object);

                        Logger.LogDebug("ECS engine created");
                        Logger.EmptyLine(false);

                        // Every case overwrites this value and the default case ends the process,
                        // so the starting value is never what gets returned.
                        McsSaExitCode McsSageResult = McsSaExitCode.SageConnectionOk;

                        switch (parser.Object.Option)
                        {
                            case "ConnectApi":
                                McsSageResult = EpeEngine.EpeConnectApi();
                                break;

                            case "SendLookups":
                                McsSageResult = EpeEngine.PostEpeLookupsToWebApi();
                                break;

                            case "SendLeaveBalances":
                                McsSageResult = EpeEngine.PostEmpLeaveBalancesToWebApi(argsProg.BatchRefId, argsProg.IdList);
                                break;

                            case "SendPayslips":
                                McsSageResult = EpeEngine.PostPaySlipsToWebApi(argsProg.BatchRefId, argsProg.IdList);
                                break;

                            case "SendEmployees":
                                McsSageResult = EpeEngine.PostEpeEmployeeToWebApi(argsProg.BatchRefId, argsProg.IdList);
                                break;

                            case "GetLeaveApplication":
                                McsSageResult = EpeEngine.GetLeaveApplications();
                                break;

                            case "UpdateLeaveStatus":
                                McsSageResult = EpeEngine.UpdateLeaveStatus(argsProg.IdList);
                                break;

                            case "ResendLeaveStatus":
                                McsSageResult = EpeEngine.ResendLeaveStatus();
                                break;

                            case "ResetLeaveStatus":
                                McsSageResult = EpeEngine.ResetLeaveStatus(argsProg.IdList);
                                break;

                            case "SendHolidaysLvePat":
                                McsSageResult = EpeEngine.PostEpeHolidaysLvePatToWebApi(argsProg.IdList);
                                break;

                            default:
                                Logger.LogError("ECS option not found: " + parser.Object.Option);
                                Environment.Exit(1);
                                break;
                        }

                        // Only a SageConnectionOk result is recorded through LogInternal; any
                        // other result goes straight to the exit code.
                        if (McsSageResult == McsSaExitCode.SageConnectionOk)
                        {
                            Logger.LogInternal("ECS " + parser.Object.Option);
                        }                        
                        
                        // The numeric value of the engine's result becomes the process exit code,
                        // so callers tell outcomes apart by that number.
                        Environment.Exit((int)McsSageResult);
                    }
                    else
                    {
                        Logger.LogError(parseResult.ErrorText);
                        Environment.Exit(1);
                    }




                }
                catch (UnauthorizedAccessException e)
                {
                    // These two specific handlers give their own exit codes, 4 and 3, and the
                    // general handler below turns every other exception into 10.
                    Logger.LogError("Unauthorized " + GetMostInnerException(e).Message + "\n" + e.Message); Environment.Exit(4);
                }
                catch (System.Net.Http.UnsupportedMediaTypeException e)
                {
                    Logger.LogError("HTTP Error" + GetMostInnerException(e).Message + "\n" + e.Message); Environment.Exit(3);
                }
                catch (Exception e)
                {
                    // Generic exception
                    Logger.LogError("Unknown " + GetMostInnerException(e).Message + "\n" + e.Message); Environment.Exit(10);
                }
            }
            else
            {
                Logger.LogError("Invalid command line parameters.");
                Environment.Exit(1);
            }



        }

        /// <summary>
        /// Parse the Command arguments
        /// </summary>
        /// <param name="fclp"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        /// 
        private static Fclp.ICommandLineParserResult ParseCommandArgs
            (Fclp.FluentCommandLineParser<EpeStandaloneParameters> fclp, string[] args)
        {
            // Registers every switch before parsing. Leaving out dbname, dbuser, dbpass or option
            // makes HasErrors true, and Main then exits with 1. SageApi, DbServerName and FromDate
            // get no setup here, so parsing never sets them.
            fclp.Setup(arg => arg.DbName)
                .As('d', "dbname")
                .Required();

            fclp.Setup(arg => arg.DbUserName)
                .As('u', "dbuser")
                .Required();

            fclp.Setup(arg => arg.DbPassword)
                .As('p', "dbpass")
                .Required();

            fclp.Setup(arg => arg.Option)
                .As('o', "option")
                .Required();

            fclp.Setup(arg => arg.LogPath)
                .As('l', "logpath");

            fclp.Setup(arg => arg.DebugPath)
                .As('g', "debugpath");

            fclp.Setup(arg => arg.BatchRefId)
                .As('r', "batchrefid");

            fclp.Setup(arg => arg.IdList)
                .As('i', "idlist");

            // The API switches have only long names, with no single-letter form.
            fclp.Setup(arg => arg.ApiUser)
                .As("apiuser");

            fclp.Setup(arg => arg.ApiPassword)
                .As("apipass");

            fclp.Setup(arg => arg.ApiKey)
                .As("apikey");

            fclp.Setup(arg => arg.ApiUrl)
                .As("apiurl");

            return fclp.Parse(args);
        }

        /// <summary>
        /// Get the Inner Most exception
        /// </summary>
        /// <param name="e"></param>
        /// <returns></returns>
        private static Exception GetMostInnerException(Exception e)
        {
            // Follows the InnerException chain to its end; an exception with no inner one is
            // returned as it is.
            while (e.InnerException != null)
                e = e.InnerException;

            return e;
        }

    }
}
