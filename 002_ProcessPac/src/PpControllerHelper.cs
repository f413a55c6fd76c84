/*
 * Queries and updates RAPID modules and data on the robot controller behind an RsTask, through the
 * task's RapidTaskContext and its RobControllerConnection. The two bool array helpers resolve a
 * data symbol from "/RAPID/" plus the data name and read its value text. One parses that text into
 * a bool array; the other rewrites every element with a single value. Writes go through
 * RobDataTrySetValue, which takes Motion mastership around the write and releases it afterwards.
 * Most methods are asynchronous and must be awaited, while GetRapidSymbol resolves synchronously
 * against the task's symbol table.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using System;

using DRAVEVIO.Robotics.RobotStudio.Stations;

using RobotStudio.Services.RobApi;
using RobotStudio.Services.Rapid;
using RobotStudio.Services.RapidLanguage;
using RobotStudio.Services.RapidLanguage.Symbols;

using RobotStudio.Services.Controller;

namespace DRAVEVIO.Robotics.ProcessPac
{
    public static class PpControllerHelper
    {
        public static async Task<string[]> GetOpenProgramModuleNamesInController(RsTask task, bool IncludeSystemModules)
        {
            List<string> nameList = new List<string>();

            try
            {
                RapidTaskContext taskCtx = task.GetTaskContext();
                // Modules are listed for the task's name; a name already accepted into the list is
                // not queried for attributes again.
                foreach (RobModuleInfo moduleInfo in await taskCtx.RobControllerConnection.Rapid.GetModules(task.Name))
                {
                    if (!nameList.Contains(moduleInfo.Name))
                    {
                        RobModuleAttributes attr = await taskCtx.RobControllerConnection.Rapid.GetModuleAttributes(task.Name, moduleInfo.Name);

                        // A module is kept only if none of ReadOnly, NoStepIn, Hidden or
                        // ShowSource is set.
                        if (!attr.HasFlag(RobModuleAttributes.ReadOnly)
                            && !attr.HasFlag(RobModuleAttributes.NoStepIn) 
                            && !attr.HasFlag(RobModuleAttributes.Hidden)
                            && !attr.HasFlag(RobModuleAttributes.ShowSource))
                        {
                            // System modules pass only when IncludeSystemModules is true; all
                            // other modules that cleared the flags above pass regardless.
                            if (IncludeSystemModules || !attr.HasFlag(RobModuleAttributes.SystemModule))
                            {
                                nameList.Add(moduleInfo.Name);
                            }
                        }
                    }
                }
            }
            catch (System.Exception Ex)
            {
                // Controller errors propagate to the caller, so no partial list is returned.
                throw Ex;
            }

            return nameList.ToArray();
        }

        public static async Task<bool[]> GetInstalledBoolArray(RsTask task, string DataName)
        {
            bool[] result = null;

            RapidTaskContext taskCtx = task.GetTaskContext();
            // For example, the data name myData gives the URL /RAPID/myData.
            string symbolUrl = "/RAPID/" + DataName;
            RobSymbol ds0 = await taskCtx.RobControllerConnection.Rapid.GetSymbol(symbolUrl);
            if (ds0 != null)
            {
                // Only data declarations have a value to read; any other symbol kind leaves the
                // result null.
                if (ds0 is RobSymbolDataDeclaration)
                {
                    RobSymbolDataDeclaration ds = (RobSymbolDataDeclaration)ds0;
                    if (ds != null)
                    {
                        string value = await taskCtx.RobControllerConnection.RobData.TryGetValue(ds.Url);
                        // An empty value string also leaves the result null, so callers must
                        // handle null as well as an array.
                        if (value.Length > 0)
                        {
                            // The value text "[TRUE,FALSE,TRUE]" loses its brackets and splits
                            // into three parts, giving {true, false, true}; bool.TryParse ignores
                            // case.
                            string[] parts = value.TrimStart('[').TrimEnd(']').Split(',');
                            result = new bool[parts.Length];
                            for (int i = 0; i < result.Length; i++)
                            {
                                bool temp = false;
                                // A part that does not parse stays false in the array.
                                if (bool.TryParse(parts[i], out temp))
                                {
                                    result[i] = temp;
                                }
                            }
                        }
                    }
                }
            }
            return result;
        }

        public static async Task<RobApiResult> SetInstalledBoolArray(RsTask task, string DataName, bool Value)
        {
            RobApiResult retVal = null;
            RapidTaskContext taskCtx = task.GetTaskContext();
            string symbolUrl = "/RAPID/" + DataName;
            RobSymbol ds0 = await taskCtx.RobControllerConnection.Rapid.GetSymbol(symbolUrl);
            if (ds0 != null)
            {
                if (ds0 is RobSymbolDataDeclaration)
                {
                    RobSymbolDataDeclaration ds = (RobSymbolDataDeclaration)ds0;
                    if (ds != null)
                    {
                        string str = await taskCtx.RobControllerConnection.RobData.TryGetValue(ds.Url);
                        // The current value is read only to learn how many elements the array has;
                        // its contents are not used.
                        if (str.Length > 0)
                        {
                            string[] parts = str.TrimStart('[').TrimEnd(']').Split(',');
                            string strNewValues = "[";
                            string Delimiter = "";
                            // With a current value of "[TRUE,FALSE,TRUE]" and Value true, the loop
                            // builds "[True,True,True]", using bool.ToString's capitalized form.
                            for(int i = 0;i< parts.Length;i++)
                            {
                                strNewValues += Delimiter + Value.ToString();
                                Delimiter = ",";
                            }
                            strNewValues += "]";
                            // retVal stays null if the symbol is missing, is not a data
                            // declaration, or has an empty value.
                            retVal = await PpControllerHelper.RobDataTrySetValue(taskCtx.RobControllerConnection, ds.Url, strNewValues);
                        }
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// Set values of non-persistent RAPID data.
        /// </summary>
        /// <param name="SymbolUrl"> This parameter must refer to a declaration of data that is non-persistent.</param>
        /// <param name="Value">The value to be set on the robot controller</param>
        /// <returns>A RobApiResult-object with return value and any error messages.
        /// Or if failed with exception, null will be returned.</returns>
        public static async Task<RobApiResult> RobDataTrySetValue(RobControllerConnection ControllerConnection, string SymbolUrl, string Value)
        {
            RobApiResult retVal = null;
            try
            {
                // Motion mastership is requested first, and the write runs only if the controller
                // then reports that this connection holds it.
                await ControllerConnection.Mastership.Request(RobMastershipResource.Motion);
                try
                {
                    if ((await ControllerConnection.Mastership.GetInfo(RobMastershipResource.Motion)).HeldByMe)
                    {
                        retVal = await ControllerConnection.RobData.TrySetValue(SymbolUrl, Value, false);
                    }
                }
                finally
                {
                    // Release runs in finally so mastership is given back even if the write
                    // throws.
                    await ControllerConnection.Mastership.TryRelease(RobMastershipResource.Motion);
                }
            }
            catch
            {

            }
            // Any exception, including a failed mastership request, is swallowed, and null is
            // returned to signal it.
            return retVal;
        }

        public static RapidSymbol GetRapidSymbol(RsTask task, string DataName, string DataType)
        {
            RapidTaskContext taskCtx = task.GetTaskContext();
            string symbolUrl = "/RAPID/" + DataName;
            // The symbol is resolved from the task context's symbol table rather than by a
            // controller call, which is why this method needs no await.
            return taskCtx.SymbolTable.GetSymbolFromUrl((RapidUrl)symbolUrl);
        }
    }
}
