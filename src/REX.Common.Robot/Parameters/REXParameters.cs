/*
 * Reads and writes per-element extension parameters in a RobotOM project and answers selection
 * queries for the extension framework. `Setup` stores the application and clears any cached COM
 * objects. `Initialize` then lazily creates and caches the project's "Extensions.Parameters"
 * schema. `GetElementParameter` and `SetElementParameter` use that cached schema; `GetValue` and
 * `SetValue` wrap them for callers. The extension-lookup methods combine the Extension parameter
 * value with the base class's module list, walking the current selection of `ObjectTypes`.
 * `UnInitialize` releases both COM objects so that the next `Initialize` call builds them again.
 */
using System;
using RobotOM;
using REX.Common.Parameters;
using System.Collections.Generic;

namespace REX.Common.Robot.Parameters
{
    public class REXParameters : REXParametersControl2<RobotApplication, long>
    {
        /// <summary>
        /// Parameter server of the open project and the schema created from it; both stay null
        /// until `Initialize` succeeds and return to null after `UnInitialize`.
        /// </summary>
        protected IRobotParamServer ExtParameters = null;
        protected IRobotParamSchema ExtParametersSchema = null;
        /// <summary>
        /// Object type whose selection the selection queries read; `Setup` sets it to
        /// `I_OT_OBJECT`.
        /// </summary>
        protected IRobotObjectType ObjectTypes;

        /// <summary>
        /// Returns the parameter's string for the element, or null if initialization fails, no
        /// parameter matches the type, or the schema call throws.
        /// </summary>
        protected String GetElementParameter(long Element, REXParameter.ParameterType ParameterType)
        {
            if (!Initialize()) return null;

            String Parameter = null;

            try
            {
                REXParameter REXParameter = FindParameter(ParameterType);
                // `Convert.ToInt32` throws `OverflowException` for ids outside the int range, e.g.
                // 3000000000; the catch then logs and returns null.
                if (REXParameter != null) ExtParametersSchema.GetParam(Convert.ToInt32(Element), REXParameter.Name, out Parameter); else return null;
            }
            catch (Exception Ex)
            {
                REXLogger.Set("");
                REXLogger.Log(REXLogger.Level.ERROR, "Robot.Parameters.GetElementParameter exception!:", Ex);
                return null;
            }

            return Parameter;
        }

        /// <summary>
        /// Writes the value under the schema name of the parameter found for the type. A null from
        /// `FindParameter` raises an exception here, which the catch logs and turns into false.
        /// </summary>
        protected Boolean SetElementParameter(long Element, REXParameter.ParameterType ParameterType, ref String Parameter)
        {

            if (!Initialize()) return false;
            try
            {
                ExtParametersSchema.SetParam(Convert.ToInt32(Element), FindParameter(ParameterType).Name, Parameter);
            }
            catch (Exception Ex)
            {
                REXLogger.Set("");
                REXLogger.Log(REXLogger.Level.ERROR, "Robot.Parameters.SetElementParameter exception!:", Ex);
                return false;
            }
            return true;
        }
        /// <summary>
        /// Lazy and idempotent: once the schema is cached it returns true at once without touching
        /// the application again.
        /// </summary>
        protected bool Initialize()
        {
            if (ExtParametersSchema != null) return true;
            if (Valid())
            {
                ExtParameters = AppRef.Project.Structure.ExtParams;
                if (ExtParameters != null)
                {
                    ExtParametersSchema = ExtParameters.Schemas.Create("Extensions.Parameters");
                }
            }
            return (ExtParametersSchema != null);
        }
        /// <summary>
        /// Releases the cached COM wrappers and nulls both fields, so later calls to `Initialize`
        /// recreate them from the current project.
        /// </summary>
        protected void UnInitialize()
        {
            Valid();

            if (ExtParameters != null)
            {
                System.Runtime.InteropServices.Marshal.ReleaseComObject(ExtParameters);
            }
            if (ExtParametersSchema != null)
            {
                System.Runtime.InteropServices.Marshal.ReleaseComObject(ExtParametersSchema);
            }
            ExtParameters = null;
            ExtParametersSchema = null;
        }
        private void Project_OnClose(bool _is_modified)
        {
            UnInitialize();
        }
        /// <summary>
        /// `AppRef` is stored even when App is null, so `Valid` then reports false. `UnInitialize`
        /// runs before use so a schema cached from an earlier application is not reused.
        /// </summary>
        public override Boolean Setup(RobotApplication App, DelegateGetExtensionName GetExtensionName)
        {
            AppRef = App;
            this.GetExtensionName = GetExtensionName;

            if (App == null) return false;
            UnInitialize();
            ObjectTypes = IRobotObjectType.I_OT_OBJECT;
          
            UseParameters();
            return true;
        }
        public override Boolean Valid()
        {
            if (AppRef == null) return false;
            if (AppRef.Project == null) return false;

            return true;
        }

        /// <summary>
        /// The ParameterType argument is not consulted: the element counts as valid only when its
        /// Extensions parameter can be read (non-null).
        /// </summary>
        public override Boolean ValidParameter(long Element, REXParameter.ParameterType ParameterType)
        {
            if (GetElementParameter(Element, REXParameter.ParameterType.Extensions) == null) return false;
            return true;
        }

        /// <summary>
        /// Elements and their ids are the same long value here, and 0 stands for the project
        /// itself.
        /// </summary>
        public override long GetProjectElement()
        {
            return 0;
        }

        public override long GetElement(long Id)
        {
            return Id;
        }

        public override long GetElementId(long Element)
        {
            return Element;
        }
        public override Boolean Multiselection()
        {
            return Multiselection(true);
        }
        /// <summary>
        /// `HostsOnly` does not change the result; it is true only when more than one object is
        /// selected.
        /// </summary>
        public override Boolean Multiselection(bool HostsOnly)
        {
            if (!Valid()) return false;
            return (AppRef.Project.Structure.Selections.Get(ObjectTypes).Count > 1);
        }
        public override Boolean NoSelection()
        {
            if (!Valid()) return false;

            return (AppRef.Project.Structure.Selections.Get(ObjectTypes).Count == 0);
        }

        public override string GetExtensionIdFromSelection()
        {
            long HostElement = -1;
            return GetExtensionIdFromSelection(ref HostElement);
        }
        /// <summary>
        /// When the caller passes a host other than -1, that host is tried first. Otherwise each
        /// selected object is tried in order, and the first non-empty extension id wins; the host
        /// found is written back through the ref.
        /// </summary>
        public override string GetExtensionIdFromSelection(ref Int64 HostElementRet)
        {
            if (!Initialize()) return "";

            String Extension = "";

            if (HostElementRet != -1)
            {
                Extension = GetExtensionIdFromElement(HostElementRet, ref HostElementRet);
                if (Extension != "" && Extension != null) return Extension;
            }
            RobotOM.RobotSelection RobotSelection = AppRef.Project.Structure.Selections.Get(ObjectTypes);
            for (int Index = 0; Index < RobotSelection.Count; Index++)
            {
                Extension = GetExtensionIdFromElement(RobotSelection.Get(Index), ref HostElementRet);
                if (Extension != "" && Extension != null) return Extension;
            }

            return Extension;
        }
        public override string GetExtensionIdFromElement(Int64 Element, ref Int64 HostElementRet)
        {
            return GetExtensionIdFromElement(Element, ref HostElementRet, true);
        }
        /// <summary>
        /// -1 means no element and yields "". `RecognizeHost` is not used. Only the Ok, Copied and
        /// Other states are read; Missing and ParameterError give "".
        /// </summary>
        public override string GetExtensionIdFromElement(Int64 Element, ref Int64 HostElementRet, bool RecognizeHost)
        {

            if (!Initialize()) return "";

            String Extension = "";
            Int64 Host = Element;
            if (Host == -1) return Extension;

            REXParameter.ParameterState State = this.State(Host, true);
            if (State == REXParameter.ParameterState.Ok || State == REXParameter.ParameterState.Copied || State == REXParameter.ParameterState.Other)
            {
                Extension = GetValue(Host, REXParameter.ParameterType.Extension);

                if (Extension != "" && Extension != null)
                {
                    HostElementRet = Host;
                    return Extension;
                }
                // Fallback when the Extension parameter is empty: take the first id from the full
                // list, whose host list is filled in step with it.
                List<Int64> HostsRet = new List<Int64>();
                List<String> Extensions = GetExtensionsIdFromElement(Element, ref HostsRet);
                if (Extensions != null && Extensions.Count > 0)
                {
                    HostElementRet = HostsRet[0];
                    return Extensions[0];
                }
            }

            return Extension;
        }

        public override String[] GetExtensionsIdFromSelection()
        {
            Int64 HostElement = -1;
            return GetExtensionsIdFromSelection(ref HostElement);
        }

        /// <summary>
        /// Gathers distinct extension ids over all selected objects. `HostElementsRet` gets the
        /// host of each id at the same index, appended after any entries it already holds. The host
        /// list stays aligned because `GetExtensionsIdFromElement` adds to its two lists together.
        /// </summary>
        public override List<string> GetExtensionsListIdFromSelection(ref List<Int64> HostElementsRet)
        {
            if (!Initialize()) return null;

            List<string> Exts = new List<string>();
            RobotOM.RobotSelection RobotSelection = AppRef.Project.Structure.Selections.Get(ObjectTypes);

            if (HostElementsRet != null && HostElementsRet.Count > 0)
            {
                for (int Index = 0; Index < RobotSelection.Count; Index++)
                {
                    List<Int64> HostsRet = new List<Int64>();
                    List<String> Extensions = GetExtensionsIdFromElement(RobotSelection.Get(Index), ref HostsRet);
                    if (Extensions != null && Extensions.Count > 0)
                    {
                        for (int Index2 = 0; Index2 < Extensions.Count; Index2++)
                        {
                            if (!Exts.Contains(Extensions[Index2]))
                            {
                                Exts.Add(Extensions[Index2]);
                                HostElementsRet.Add(HostsRet[Index2]);
                            }
                        }
                    }
                }
                return Exts;
            }

            for (int Index = 0; Index < RobotSelection.Count; Index++)
            {
                List<Int64> HostsRet = new List<Int64>();
                List<String> Extensions = GetExtensionsIdFromElement(RobotSelection.Get(Index), ref HostsRet);
                if (Extensions != null && Extensions.Count > 0)
                {
                    for (int Index2 = 0; Index2 < Extensions.Count; Index2++)
                    {
                        if (!Exts.Contains(Extensions[Index2]))
                        {
                            Exts.Add(Extensions[Index2]);
                            // The null-conditional lets a caller pass a null host list and receive
                            // only the ids.
                            HostElementsRet?.Add(HostsRet[Index2]);
                        }
                    }
                }
            }
            return Exts;
        }

        public override List<string> GetExtensionsIdFromElement(Int64 Element, ref List<Int64> HostElementsRet)
        {
            return (GetExtensionsIdFromElement(Element, ref HostElementsRet, true));
        }

        /// <summary>
        /// Returns null for -1 or failed initialization; otherwise a list, possibly empty.
        /// `HostElementsRet` must not be null. Both passes look at the same element with
        /// `UseParameters(true)` and then `UseParameters(false)`, collecting the Extension value
        /// and module names without duplicates; the last call left in effect is
        /// `UseParameters(false)`.
        /// </summary>
        public override List<String> GetExtensionsIdFromElement(Int64 Element, ref List<Int64> HostElementsRet, bool RecognizeHost)
        {
            if (!Initialize()) return null;

            List<String> Exts = new List<String>();
            String Extension = "";
            Int64 Host = Element;
            if (Host == -1) return null;

            for (byte Pass = 0; Pass < 2; Pass++)
            {
                this.UseParameters(Pass == 0);

                REXParameter.ParameterState State = this.State(Host, true);
                if (State == REXParameter.ParameterState.Ok || State == REXParameter.ParameterState.Copied || State == REXParameter.ParameterState.Other)
                {
                    Extension = GetValue(Host, REXParameter.ParameterType.Extension);
                    if (Extension != "" && Extension != null && !Exts.Contains(Extension))
                    {
                        Exts.Add(Extension);
                        HostElementsRet.Add(Host);
                    }
                }
                List<REXExtensionModule> Modules = GetExtensions(Host);
                if (Modules != null)
                {
                    foreach (REXExtensionModule Module in Modules)
                    {
                        if (Module.Name != "" && !Exts.Contains(Module.Name))
                        {
                            Exts.Add(Module.Name);
                            HostElementsRet.Add(Host);
                        }
                    }
                }
            }
            return Exts;
        }

        public override Boolean SetValue(Int64 Element, REXParameter.ParameterType Type, ref String Value)
        {
            if (!Initialize()) return false;

            return SetElementParameter(Element, Type, ref Value);
        }

        /// <summary>
        /// Maps every null from `GetElementParameter` to "", so callers test only for the empty
        /// string.
        /// </summary>
        public override string GetValue(Int64 Element, REXParameter.ParameterType Type)
        {
            if (!Initialize()) return "";

            String Value = GetElementParameter(Element, Type);

            if (Value == null)
                return "";

            return Value;

        }

        /// <summary>
        /// Runs the base class's host and project load/save/remove/id calls once each, in sequence,
        /// on element 0, and then fetches the selection's extension ids.
        /// </summary>
        public void TestSaveLoad()
        {
            int Object = 0;
            LoadFromHost(Object, REXSystem.DataOperationType.All);
            SaveToHost(Object, REXSystem.DataOperationType.All);
            LoadFromHost(Object, REXSystem.DataOperationType.All);
            RemoveFromHost(Object);
            SetHostId(Object, Object);
            GetHostId(Object);
            GetExtensionsIdFromSelection();

            SaveToProject(REXSystem.DataOperationType.All);
            LoadFromProject(REXSystem.DataOperationType.All);


        }
    }
}
