/*
 * Stores an extension's parameters on host elements in two layouts and moves data from the older
 * one to the newer. In the older layout, one extension per element is named in Extension, with its
 * strings in the Data slots, the element id in Id and "name.4" in Parameters. In the newer layout,
 * every extension's text is joined into one character buffer across the Buffer slots, and the
 * Extensions value lists each extension's name, start, size and host id. The base class holds the
 * host hooks, the two parameter-name sets and the older format. The derived class adds the buffer
 * layout and falls back between the two name sets. The module class reads and writes the
 * Extensions list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;

namespace REX.Common.Parameters
{
    using REXSystem = REXVersionControl;

    #region REXParametersControl

    /// <summary>Base of the parameters control: the parameters' definitions, their values on a host element and the
    /// previous storage, one extension an element, in Extension, Data..Data4, Id and Parameters.</summary>
    public class REXParametersControl<TApplication, TElement> : REXSerializationHelper
    {
        /// <summary>Format of the previous storage's Parameters value; the Extensions buffer is format 5.</summary>
        private const int PreviousFormat = 4;

        /// <summary>
        /// Application the host hooks act on; Setup sets it, and Exists swaps it only for the
        /// length of one call.
        /// </summary>
        protected TApplication AppRef;
        /// <summary>
        /// Asked for the extension's name when InternalExtensionName is null.
        /// </summary>
        protected DelegateGetExtensionName GetExtensionName;
        /// <summary>
        /// When set, it replaces the delegate's name; the named SaveToHost, LoadFromHost and
        /// RemoveFromHost overloads set it only for the length of one call.
        /// </summary>
        protected string? InternalExtensionName;
        /// <summary>
        /// Number after the first '.' of the last Parameters value read; the previous layout writes
        /// 4 and the buffer layout writes 5.
        /// </summary>
        protected int VersionLoaded;

        /// <summary>
        /// Parameter definitions in their default naming, one per ParameterType.
        /// </summary>
        private readonly Dictionary<REXParameter.ParameterType, REXParameter> CurrentParameters = new Dictionary<REXParameter.ParameterType, REXParameter>();
        /// <summary>
        /// The same types, each named "REX" plus the type name, used to reach data kept under the
        /// compatible names.
        /// </summary>
        private readonly Dictionary<REXParameter.ParameterType, REXParameter> CompatibleParameters = new Dictionary<REXParameter.ParameterType, REXParameter>();
        /// <summary>
        /// Points at one of the two sets above, never at a copy, so UseParameters switches what
        /// FindParameter returns.
        /// </summary>
        private Dictionary<REXParameter.ParameterType, REXParameter> ActiveParameters;

        public REXParametersControl()
        {
            // Every ParameterType value gets an entry in both sets, so FindParameter never misses
            // a key whichever set is active.
            foreach (REXParameter.ParameterType Type in Enum.GetValues(typeof(REXParameter.ParameterType)))
            {
                CurrentParameters[Type] = new REXParameter(Type);
                CompatibleParameters[Type] = new REXParameter(Type);
                CompatibleParameters[Type].Name = "REX" + Type;
            }
            // The current names are active until UseParameters(true) is called.
            ActiveParameters = CurrentParameters;
        }

        public string ExtensionName
        {
            // For example, with InternalExtensionName null and a delegate that returns "X", the
            // name is "X"; with neither one available, it is "".
            get { return InternalExtensionName ?? GetExtensionName?.Invoke(REXExtensionNameContext.DataSerialization) ?? ""; }
        }

        /// <summary>Whether that application has somewhere to keep parameters.</summary>
        public virtual bool Exists(TApplication App)
        {
            // AppRef is put back after the check, so asking about another application leaves this
            // control's setup unchanged.
            TApplication Saved = AppRef;
            AppRef = App;
            bool Exists = Valid();
            AppRef = Saved;
            return Exists;
        }

        /// <summary>Makes the current parameters active.</summary>
        public void UseParameters()
        {
            UseParameters(false);
        }

        /// <summary>Makes the compatible parameters of the previous storage active, or the current ones.</summary>
        public void UseParameters(bool Compatible)
        {
            ActiveParameters = Compatible ? CompatibleParameters : CurrentParameters;
        }

        public REXParameter FindParameter(REXParameter.ParameterType Type)
        {
            return ActiveParameters[Type];
        }

        #region //Host

        public virtual bool Setup(TApplication App, DelegateGetExtensionName GetExtensionName)
        {
            AppRef = App;
            this.GetExtensionName = GetExtensionName;
            // A new setup always starts on the current names, even if the compatible ones were
            // left active.
            UseParameters();
            // The application and delegate are stored even when App is null, but the result then
            // reports failure.
            return App != null;
        }

        /// <summary>
        /// The members below are host defaults for a control with no host: no element has an id
        /// (-1), nothing is selected, and no value can be read ("") or written (false).
        /// </summary>
        public virtual bool Valid() { return AppRef != null; }
        public virtual bool ValidParameter(TElement Element, REXParameter.ParameterType ParameterType) { return Valid(); }
        public virtual TElement GetProjectElement() { return default!; }
        public virtual TElement GetElement(long Id) { return default!; }
        public virtual long GetElementId(TElement Element) { return -1; }
        public virtual bool Multiselection() { return Multiselection(true); }
        public virtual bool Multiselection(bool HostsOnly) { return false; }
        public virtual bool NoSelection() { return true; }
        public virtual string GetExtensionIdFromSelection() { return ""; }
        public virtual string GetExtensionIdFromSelection(ref TElement HostElementRet) { return ""; }
        public virtual string GetExtensionIdFromElement(TElement Element, ref TElement HostElementRet) { return GetExtensionIdFromElement(Element, ref HostElementRet, true); }
        public virtual string GetExtensionIdFromElement(TElement Element, ref TElement HostElementRet, bool RecognizeHost) { return ""; }
        public virtual List<string> GetExtensionsListIdFromSelection(ref List<TElement> HostElementsRet) { return new List<string>(); }
        public virtual List<string> GetExtensionsIdFromElement(TElement Element, ref List<TElement> HostElementsRet) { return GetExtensionsIdFromElement(Element, ref HostElementsRet, true); }
        public virtual List<string> GetExtensionsIdFromElement(TElement Element, ref List<TElement> HostElementsRet, bool RecognizeHost) { return new List<string>(); }
        public virtual string GetValue(TElement Element, REXParameter.ParameterType Type) { return ""; }
        public virtual bool SetValue(TElement Element, REXParameter.ParameterType Type, ref string Value) { return false; }

        public virtual string[]? GetExtensionsIdFromSelection()
        {
            // The host element found is dropped; only the ids are returned.
            TElement HostElement = default!;
            return GetExtensionsIdFromSelection(ref HostElement);
        }

        /// <summary>The extensions whose data the selected elements carry, the first one's host in the ref; null when none.</summary>
        public string[]? GetExtensionsIdFromSelection(ref TElement HostElementRet)
        {
            List<TElement> HostElements = new List<TElement>();
            List<string> Extensions = GetExtensionsListIdFromSelection(ref HostElements);
            // Null, rather than an empty array, means no selected element carries extension data.
            if (Extensions == null || Extensions.Count == 0) return null;
            // The host list is read at index 0 here, so an override that returns ids must also
            // return at least one host.
            HostElementRet = HostElements[0];
            return Extensions.ToArray();
        }

        #endregion //Host

        #region //Values

        public string GetValueData(TElement Element, int Index)
        {
            // The index counts on from Data in the enum, so 0 reads Data and 2 reads the member
            // two places after it.
            return GetValue(Element, REXParameter.ParameterType.Data + Index);
        }

        public bool SetValueData(TElement Element, ref string Value, int Index)
        {
            return SetValue(Element, REXParameter.ParameterType.Data + Index, ref Value);
        }

        public string GetValueBuffer(TElement Element, int Index)
        {
            // Same counting from Buffer; the buffer layout walks these slots from 0 up to
            // MaxBuffer.
            return GetValue(Element, REXParameter.ParameterType.Buffer + Index);
        }

        public bool SetValueBuffer(TElement Element, ref string Value, int Index)
        {
            return SetValue(Element, REXParameter.ParameterType.Buffer + Index, ref Value);
        }

        public List<REXExtensionModule> GetExtensions(TElement Element)
        {
            // An empty or missing Extensions value gives an empty list.
            return REXExtensionModule.GetExtensions(GetValue(Element, REXParameter.ParameterType.Extensions));
        }

        public bool SetExtensions(TElement Element, ref List<REXExtensionModule> Modules)
        {
            // Modules is rebuilt into the text form "name<data>start<data>size<data>id", with the
            // modules joined by <module>.
            string Value = REXExtensionModule.BuildExtensions(ref Modules);
            return SetValue(Element, REXParameter.ParameterType.Extensions, ref Value);
        }

        public REXExtensionModule? GetExtensionModule(TElement Element, string Name)
        {
            // Matches the first module whose name equals Name exactly; null when none does.
            return GetExtensions(Element).Find(Module => Module.Name == Name);
        }

        public virtual REXParameter.ParameterState State(TElement Element)
        {
            // Only this extension's data counts, in either layout.
            return State(Element, false);
        }

        /// <summary>The state of the element's parameters; with AnyExtension, the data of any extension will do.</summary>
        public REXParameter.ParameterState State(TElement Element, bool AnyExtension)
        {
            // ParameterError means the element cannot take the newer layout's Extensions parameter
            // under the active names.
            if (!ValidParameter(Element, REXParameter.ParameterType.Extensions)) return REXParameter.ParameterState.ParameterError;
            string Extension = GetValue(Element, REXParameter.ParameterType.Extension);
            // Missing means neither layout holds anything: no older-layout owner and an empty
            // Extensions list.
            if (String.IsNullOrEmpty(Extension) && String.IsNullOrEmpty(GetValue(Element, REXParameter.ParameterType.Extensions))) return REXParameter.ParameterState.Missing;
            // Other means data exists, but neither the older-layout owner nor any module in the
            // list is this extension.
            if (!AnyExtension && Extension != ExtensionName && GetExtensionModule(Element, ExtensionName) == null) return REXParameter.ParameterState.Other;
            // Copied means the stored Id is not this element's own id; for example, Id "12" on an
            // element whose id is 15. The Id written by SetHostId leads here too.
            if (GetValue(Element, REXParameter.ParameterType.Id) != GetElementId(Element).ToString()) return REXParameter.ParameterState.Copied;
            return REXParameter.ParameterState.Ok;
        }

        #endregion //Values

        #region //Previous storage

        public virtual bool SaveToHost(TElement Element, REXSystem.DataOperationType OperationType)
        {
            return SaveToHost(Element, OperationType, true);
        }

        public virtual bool SaveToHost(TElement Element, REXSystem.DataOperationType OperationType, bool SaveData)
        {
            string[] Strings = new string[0];
            // If SaveToString fails, nothing has been written yet, so the element keeps its old
            // values.
            if (SaveData && !SaveToString(ref Strings, OperationType)) return false;
            string Value = ExtensionName;
            bool Success = SetValue(Element, REXParameter.ParameterType.Extension, ref Value);
            // All MaxData slots are written when SaveData is true, and those past the new strings
            // are set to "", so shorter data leaves no leftovers for LoadFromHost to read.
            for (int i = 0; SaveData && i < REXParameter.MaxData; i++)
            {
                Value = i < Strings.Length ? Strings[i] : "";
                Success &= SetValueData(Element, ref Value, i);
            }
            // Storing the element's own id lets State report Ok here and Copied after the values
            // are copied to another element.
            Value = GetElementId(Element).ToString();
            Success &= SetValue(Element, REXParameter.ParameterType.Id, ref Value);
            Value = REXSystem.ENG_DedicatedVersionName + "." + PreviousFormat;
            // The format marker is written only if every earlier write succeeded.
            return Success && SetValue(Element, REXParameter.ParameterType.Parameters, ref Value);
        }

        public virtual bool LoadFromHost(TElement Element, REXSystem.DataOperationType OperationType)
        {
            return LoadFromHost(Element, OperationType, false);
        }

        /// <summary>With Header, only checks that the extension's data is there.</summary>
        public virtual bool LoadFromHost(TElement Element, REXSystem.DataOperationType OperationType, bool Header)
        {
            // Fails at once when the older layout belongs to another extension or holds nothing.
            if (GetValue(Element, REXParameter.ParameterType.Extension) != ExtensionName) return false;
            // In header mode a matching owner is enough; no data is parsed.
            if (Header) return true;
            string[] Format = GetValue(Element, REXParameter.ParameterType.Parameters).Split('.');
            // For "name.4", VersionLoaded becomes 4; with no '.', it keeps its earlier value.
            if (Format.Length > 1) Int32.TryParse(Format[1], out VersionLoaded);
            List<string> Strings = new List<string>();
            for (int i = 0; i < REXParameter.MaxData; i++)
            {
                string Value = GetValueData(Element, i);
                // Reading stops at the first empty slot, so for saved strings ["a","b"] the slots
                // "a","b","" give two strings.
                if (Value == "") break;
                Strings.Add(Value);
            }
            string[] Data = Strings.ToArray();
            return LoadFromString(ref Data, OperationType);
        }

        public virtual bool SetHostId(TElement HostElement, TElement Element)
        {
            // Gives the element its host's id, so State on that element then reports Copied unless
            // the host is the element itself.
            string Id = GetElementId(HostElement).ToString();
            return SetValue(Element, REXParameter.ParameterType.Id, ref Id);
        }

        /// <summary>The host's id, -1 when none.</summary>
        public virtual long GetHostId(TElement Element)
        {
            // Any Id that is not a number, including "", gives -1.
            return Int64.TryParse(GetValue(Element, REXParameter.ParameterType.Id), out long Id) ? Id : -1;
        }

        #endregion //Previous storage
    }
    #endregion //REXParametersControl

    #region REXParametersControl2

    /// <summary>Control class for parameters operations.</summary>
    public class REXParametersControl2<TApplication, TElement> : REXParametersControl<TApplication, TElement>
    {
        /// <summary>
        /// Set only while a stream overload of SaveToHost or LoadFromHost runs; while it is set,
        /// the internal hooks move raw bytes through it instead of calling the On... overrides.
        /// </summary>
        private Stream? InternalStream;
        /// <summary>
        /// Set by LoadFromHost when the data was found only under the compatible names, so that the
        /// next successful SaveToHost removes that old copy.
        /// </summary>
        private bool RemoveCompatible;

        #region //OnCheck

        /// <summary>Override if you need to check header data.</summary>
        public virtual bool OnCheckExtensionModuleData(ref string[] Strings, REXSystem.DataOperationType OperationType, REXExtensionData.DataMode DataModeSet)
        {
            return true;
        }

        #endregion //OnCheck

        #region //OnSerialization

        /// <summary>Override if you need to load your parameters from string[].</summary>
        public virtual bool OnLoadFromString(ref string[] Strings, REXSystem.DataOperationType OperationType, REXExtensionData.DataMode DataModeSet)
        {
            return true;
        }

        /// <summary>Override if you need to save your parameters to string[].</summary>
        public virtual bool OnSaveToString(ref string[] Strings, REXSystem.DataOperationType OperationType, REXExtensionData.DataMode DataModeSet)
        {
            return true;
        }

        #endregion //OnSerialization

        #region //Context

        public virtual bool OnSaveContext(TElement element, REXSystem.DataOperationType OperationType, REXExtensionData.DataMode DataModeSet)
        {
            return true;
        }

        /// <summary>Override if you need to load your parameters from specific host element.</summary>
        public virtual bool OnLoadContext(TElement element, REXSystem.DataOperationType OperationType, REXExtensionData.DataMode DataModeSet)
        {
            return true;
        }

        #endregion //Context

        #region //Internal

        public virtual bool OnInternalLoadFromString(ref string[] Strings, REXSystem.DataOperationType OperationType, REXExtensionData.DataMode DataModeSet)
        {
            // In stream mode, the strings read from storage are turned back into bytes and
            // appended to the caller's stream, and OnLoadFromString is not called.
            if (InternalStream != null)
            {
                BinaryReader TempReader = REXSerialization.CreateBinaryReader(ref Strings);
                if (TempReader != null)
                {
                    // The whole reader is read in one go, so the data must fit into a single
                    // int-sized array.
                    byte[] ByteArray = TempReader.ReadBytes((int)TempReader.BaseStream.Length);
                    InternalStream.Write(ByteArray, 0, ByteArray.Length);
                    return true;
                }
            }
            return OnLoadFromString(ref Strings, OperationType, DataModeSet);
        }

        public virtual bool OnInternalSaveToString(ref string[] Strings, REXSystem.DataOperationType OperationType, REXExtensionData.DataMode DataModeSet)
        {
            if (InternalStream != null)
            {
                // In stream mode, the stream's content becomes the saved strings, and
                // OnSaveToString is not called.
                BinaryWriter TempWriter = new BinaryWriter(InternalStream);
                return REXSerialization.SaveToString(ref Strings, TempWriter);
            }
            return OnSaveToString(ref Strings, OperationType, DataModeSet);
        }

        #endregion //Internal

        #region //Core

        #region //Project

        /// <summary>Save parameters to the host project.</summary>
        public virtual bool SaveToProject(REXSystem.DataOperationType OperationType)
        {
            if (!Valid())
            {
                return false;
            }
            // The project element goes through the same buffer layout as any host, only tagged
            // ModeProject for the hooks.
            return SaveToElement(GetProjectElement(), OperationType, REXExtensionData.DataMode.ModeProject);
        }

        /// <summary>Load parameters from the host project.</summary>
        public virtual bool LoadFromProject(REXSystem.DataOperationType OperationType)
        {
            if (!Valid())
            {
                return false;
            }
            return LoadFromElement(GetProjectElement(), OperationType, REXExtensionData.DataMode.ModeProject);
        }

        public virtual bool RemoveFromProject(REXSystem.DataOperationType OperationType)
        {
            if (!Valid())
            {
                return false;
            }
            // Removes only from the buffer layout under the names active now; the older layout is
            // not touched.
            return RemoveFromElement(GetProjectElement());
        }

        #endregion //Project

        #region //Host

        public virtual bool RemoveFromHost(TElement element, string name)
        {
            // The name only needs to stand in for ExtensionName during the removal; the previous
            // override is restored afterwards.
            string SavedName = InternalExtensionName;
            InternalExtensionName = name;
            bool Success = RemoveFromElement(element);
            InternalExtensionName = SavedName;
            return Success;
        }

        public virtual object? LoadFromHost(TElement element, string name)
        {
            using (MemoryStream Buffer = new MemoryStream())
            {
                // Uses the name-and-stream overload, which loads the saved bytes into Buffer.
                if (LoadFromHost(element, name, Buffer))
                {
                    BinaryFormatter Formatter = new BinaryFormatter();
                    // The stream is rewound because the load left its position at the end.
                    Buffer.Seek(0, SeekOrigin.Begin);
                    // Returns whatever object graph the BinaryFormatter reads from the saved
                    // bytes.
                    return Formatter.Deserialize(Buffer);
                }
            }
            return null;
        }

        public virtual bool SaveToHost(TElement element, string name, object? obj)
        {
            if (obj == null)
            {
                return false;
            }
            using (MemoryStream Buffer = new MemoryStream())
            {
                BinaryFormatter Formatter = new BinaryFormatter();
                Formatter.Serialize(Buffer, obj);
                // The stream is rewound to its start before it is handed to the stream overload.
                Buffer.Seek(0, SeekOrigin.Begin);
                return SaveToHost(element, name, Buffer);
            }
        }

        public virtual bool SaveToHost(TElement Element, string Name, Stream Data)
        {
            // Stream mode and the name override both apply only for this one save and are cleared
            // afterwards.
            InternalStream = Data;
            string SavedName = InternalExtensionName;
            InternalExtensionName = Name;
            // Always saves every operation type, in object mode.
            bool Success = SaveToElement(Element, REXSystem.DataOperationType.All, REXExtensionData.DataMode.ModeObject);
            InternalExtensionName = SavedName;
            InternalStream = null;
            return Success;
        }

        public override bool SaveToHost(TElement Element, REXSystem.DataOperationType OperationType)
        {
            return SaveToHost(Element, OperationType, true);
        }

        public override bool SaveToHost(TElement Element, REXSystem.DataOperationType OperationType, bool SaveData)
        {
            // A null element fails before any parameter names are switched.
            if (Element == null)
            {
                return false;
            }
            if (!ValidParameter(Element, REXParameter.ParameterType.Extensions))
            {
                // A host without the newer Extensions parameter gets the older single-extension
                // layout instead.
                return base.SaveToHost(Element, OperationType, SaveData);
            }
            UseParameters(true);
            // If the older layout under the compatible names belongs to this extension, its owner
            // is cleared, so later loads stop taking the old path.
            if (GetValue(Element, REXParameter.ParameterType.Extension) == ExtensionName)
            {
                string Empty = "";
                SetValue(Element, REXParameter.ParameterType.Extension, ref Empty);
            }
            UseParameters();
            bool Success = true;
            // Written under the current names in the buffer layout.
            Success &= SaveToElement(Element, OperationType, REXExtensionData.DataMode.ModeObject, SaveData);
            // Moves the data over: after a load that succeeded only under the compatible names,
            // the copy kept there is removed once the new one is saved.
            if (Success && RemoveCompatible)
            {
                UseParameters(true);
                RemoveFromElement(Element);
                UseParameters();
            }
            return Success;
        }

        public virtual bool LoadFromHost(TElement Element, string Name, Stream Data)
        {
            // Mirror of the stream save: the loaded bytes end up in Data, and the name override is
            // undone afterwards.
            InternalStream = Data;
            string SavedName = InternalExtensionName;
            InternalExtensionName = Name;
            bool Success = LoadFromElement(Element, REXSystem.DataOperationType.All, REXExtensionData.DataMode.ModeObject);
            InternalExtensionName = SavedName;
            InternalStream = null;
            return Success;
        }

        public override bool LoadFromHost(TElement Element, REXSystem.DataOperationType OperationType)
        {
            return LoadFromHost(Element, OperationType, false);
        }

        public override bool LoadFromHost(TElement Element, REXSystem.DataOperationType OperationType, bool Header)
        {
            // Cleared on every call, so RemoveCompatible only describes the most recent load.
            RemoveCompatible = false;
            if (Element == null)
            {
                return false;
            }
            if (!ValidParameter(Element, REXParameter.ParameterType.Extensions))
            {
                return base.LoadFromHost(Element, OperationType, Header);
            }
            UseParameters(true);
            // Data still kept in the older layout under the compatible names is loaded from there
            // with the Data operation, whatever OperationType was passed.
            if (GetValue(Element, REXParameter.ParameterType.Extension) == ExtensionName)
            {
                bool Success = base.LoadFromHost(Element, REXSystem.DataOperationType.Data, Header);
                UseParameters();
                return Success;
            }
            UseParameters();
            // Tries the buffer layout under the current names first.
            bool Success1 = LoadFromElement(Element, OperationType, REXExtensionData.DataMode.ModeObject, Header);
            if (!Success1)
            {
                try
                {
                    UseParameters(true);
                    // Then retries under the compatible names, and remembers a success for
                    // SaveToHost.
                    Success1 = LoadFromElement(Element, OperationType, REXExtensionData.DataMode.ModeObject, Header);
                    if (Success1)
                    {
                        RemoveCompatible = true;
                    }
                }
                catch (Exception e)
                {
                    // The current names are restored before the exception goes on to the caller.
                    UseParameters();
                    throw e;
                }
                UseParameters();
            }
            return Success1;
        }

        public virtual bool RemoveFromHost(TElement Element)
        {
            if (Element == null)
            {
                return false;
            }
            // Unlike save and load, there is no older-layout path here; an element without
            // Extensions is reported as failed.
            if (!ValidParameter(Element, REXParameter.ParameterType.Extensions))
            {
                return false;
            }
            bool Success = true;
            UseParameters(true);
            // Older layout under the compatible names: the owner, the Id and every Data slot are
            // blanked, and the result stays true.
            if (GetValue(Element, REXParameter.ParameterType.Extension) == ExtensionName)
            {
                string Empty = "";
                SetValue(Element, REXParameter.ParameterType.Extension, ref Empty);
                SetValue(Element, REXParameter.ParameterType.Id, ref Empty);
                for (int i = 0; i < REXParameter.MaxData; i++)
                {
                    SetValueData(Element, ref Empty, i);
                }
            }
            else
            {
                UseParameters();
                // Otherwise the module is removed under the current names and, if that fails,
                // under the compatible ones.
                Success = RemoveFromElement(Element);
                if (!Success)
                {
                    UseParameters(true);
                    Success = RemoveFromElement(Element);
                }
            }
            // Whichever branch ran, the current names are active on return.
            UseParameters();
            return Success;
        }

        public override bool SetHostId(TElement HostElement, TElement Element)
        {
            if (HostElement == null || Element == null)
            {
                return false;
            }
            // This check runs under whichever names are active, before the Extensions check.
            if (GetValue(Element, REXParameter.ParameterType.Extension) == ExtensionName)
            {
                return base.SetHostId(HostElement, Element);
            }
            if (!ValidParameter(Element, REXParameter.ParameterType.Extensions))
            {
                return base.SetHostId(HostElement, Element);
            }
            List<REXExtensionModule> TempModules = GetExtensions(Element);
            REXExtensionModule? Module = null;
            for (int i = 0; i < TempModules.Count; i++)
            {
                if (TempModules[i].Name == ExtensionName)
                {
                    Module = TempModules[i];
                    break;
                }
            }
            // A module that does not exist yet is added with no data (start and size -1), only to
            // carry the host id.
            if (Module == null)
            {
                Module = new REXExtensionModule();
                Module.Name = ExtensionName;
                Module.Size = -1;
                Module.Start = -1;
                TempModules.Add(Module);
            }
            // The host id lives in the module's entry, not in the element's Id value.
            Module.Id = GetElementId(HostElement);
            return SetExtensions(Element, ref TempModules);
        }

        public override long GetHostId(TElement Element)
        {
            if (Element == null)
            {
                return -1;
            }
            REXExtensionModule? Module;
            if (!ValidParameter(Element, REXParameter.ParameterType.Extensions))
            {
                // Without the Extensions parameter, the older Id is tried first; if it gives -1,
                // the code falls through to the module list.
                long Id = base.GetHostId(Element);
                if (Id != -1)
                {
                    return Id;
                }
            }
            Module = GetExtensionModule(Element, ExtensionName);
            if (Module != null)
            {
                return Module.Id;
            }
            // -1 when no module is found, or when the module was stored with no id.
            return -1;
        }

        public override REXParameter.ParameterState State(TElement Element)
        {
            UseParameters();
            // Checked under the current names first.
            REXParameter.ParameterState State = base.State(Element);
            if (State == REXParameter.ParameterState.ParameterError)
            {
                // Only a ParameterError, meaning the current names cannot be used on this element,
                // leads to a retry under the compatible names.
                UseParameters(true);
                State = base.State(Element);
                UseParameters();
            }
            return State;
        }

        #endregion //Host

        #region //Buffer

        private void GetBuffer(TElement Element, ref List<char> Buffer)
        {
            // The buffer is the Buffer slots joined in order, stopping at the first null or empty
            // one; for example, "abc","de","" gives 5 characters.
            Buffer = new List<char>();
            for (int i = 0; i < REXParameter.MaxBuffer; i++)
            {
                string? Value = GetValueBuffer(Element, i);
                if ((Value == null) || (Value == ""))
                {
                    break;
                }
                Buffer.AddRange(Value);
            }
        }

        private bool SetBuffer(TElement Element, ref List<char> Buffer)
        {
            bool Success = true;
            var TempBuffer = Buffer.ToArray();
            List<string> TempStrings = new List<string>();
            // The characters are cut into pieces of at most Int32.MaxValue - 1; anything shorter
            // stays as one string.
            if (TempBuffer.Length > Int32.MaxValue - 1)
            {
                int i = 0;
                for (; i + Int32.MaxValue - 1 < TempBuffer.Length; i += Int32.MaxValue - 1)
                {
                    TempStrings.Add(new String(TempBuffer, i, Int32.MaxValue - 1));
                }
                if (i < TempBuffer.Length)
                {
                    TempStrings.Add(new String(TempBuffer, i, TempBuffer.Length - i));
                }
            }
            else
            {
                // The usual case: the whole buffer becomes the single string for slot 0, and an
                // empty buffer gives one "".
                TempStrings.Add(new String(TempBuffer));
            }
            // Slots are written only when there are between 1 and MaxBuffer - 1 pieces; otherwise
            // nothing is written and the result stays true.
            if (TempStrings.Count > 0 && TempStrings.Count < REXParameter.MaxBuffer)
            {
                string TempString = "";
                for (int i = 0; i < REXParameter.MaxBuffer; i++)
                {
                    // Slots past the last piece are set to "", so a buffer that has shrunk leaves
                    // no old tail for GetBuffer to join.
                    TempString = "";
                    if (i < TempStrings.Count)
                    {
                        TempString = TempStrings[i];
                    }
                    SetValueBuffer(Element, ref TempString, i);
                    // Each write is read back, and the first slot whose value differs stops the
                    // loop and fails the save.
                    if (GetValueBuffer(Element, i) != TempString)
                    {
                        Success = false;
                        break;
                    }
                }
            }
            return Success;
        }

        private bool SaveToBuffer(ref List<char> Buffer, REXSystem.DataOperationType Operation, REXExtensionData.DataMode DataModeSet)
        {
            string[] TempStrings = new string[0];
            // Fills TempStrings through the save hooks, from the stream in stream mode or from
            // OnSaveToString otherwise.
            if (OnInternalSaveToString(ref TempStrings, Operation, DataModeSet))
            {
                // Strings are appended only when there are between 1 and MaxData - 1 of them.
                if (TempStrings.Length != 0 && TempStrings.Length < REXParameter.MaxData)
                {
                    string TempString = "";
                    for (int i = 0; i < REXParameter.MaxData; i++)
                    {
                        TempString = "";
                        if (i < TempStrings.Length)
                        {
                            TempString = TempStrings[i];
                        }
                        // Appending stops at the first empty string; the strings are joined with
                        // no separator, so a later load gets them back as one string.
                        if (TempString == "")
                        {
                            break;
                        }
                        Buffer.AddRange(TempString);
                    }
                }
                // Zero strings still count as success, which leaves the module with a size of 0.
                return TempStrings.Length < REXParameter.MaxData;
            }
            return false;
        }

        private bool LoadFromBuffer(ref List<char> Buffer, REXSystem.DataOperationType Operation, REXExtensionData.DataMode DataModeSet) {
            // Loads the data; header mode is off.
            return LoadFromBuffer(ref Buffer, Operation, DataModeSet, false);
        }

        private bool LoadFromBuffer(ref List<char> Buffer, REXSystem.DataOperationType Operation, REXExtensionData.DataMode DataModeSet, bool Header)
        {
            // Rebuilds the module's characters into strings, with the same piece limit that
            // SetBuffer uses.
            var TempBuffer = Buffer.ToArray();
            List<string> TempStrings = new List<string>();
            if (TempBuffer.Length > Int32.MaxValue - 1)
            {
                int i = 0;
                for (; i + Int32.MaxValue - 1 < TempBuffer.Length; i += Int32.MaxValue - 1)
                {
                    TempStrings.Add(new String(TempBuffer, i, Int32.MaxValue - 1));
                }
                if (i < TempBuffer.Length)
                {
                    TempStrings.Add(new String(TempBuffer, i, TempBuffer.Length - i));
                }
            }
            else
            {
                TempStrings.Add(new String(TempBuffer));
            }
            string[] Strings = TempStrings.ToArray();
            if (Header)
            {
                // Header mode only lets the check hook look at the data; nothing is loaded.
                return OnCheckExtensionModuleData(ref Strings, Operation, DataModeSet);
            }
            return OnInternalLoadFromString(ref Strings, Operation, DataModeSet);
        }

        #endregion //Buffer

        #region //Element

        /// <summary>Will remove your parameters from provided host element.</summary>
        protected bool RemoveFromElement(TElement Element)
        {
            if (Element == null)
            {
                return false;
            }
            // The module list and the buffer are both read fresh from the element, so nothing is
            // kept between calls.
            List<REXExtensionModule> TempModules = GetExtensions(Element);
            REXExtensionModule? Module = null;
            for (int i = 0; i < TempModules.Count; i++)
            {
                if (TempModules[i].Name == ExtensionName)
                {
                    Module = TempModules[i];
                    break;
                }
            }
            if (Module == null)
            {
                return false;
            }
            List<char>? Buffer = null;
            GetBuffer(Element, ref Buffer);
            if (Buffer == null)
            {
                return false;
            }
            if (Module.Start != -1)
            {
                // Cuts this module's characters out and moves every later module back by its size.
                // For example, with A at 0 (size 10) and B at 10 (size 4), removing A gives B a
                // start of 0.
                Buffer.RemoveRange(Module.Start, Module.Size);
                for (int i = 0; i < TempModules.Count; i++)
                {
                    if (!Module.Equals(TempModules[i]))
                    {
                        if (TempModules[i].Start > Module.Start)
                        {
                            TempModules[i].Start -= Module.Size;
                        }
                    }
                }
                Module.Start = -1;
                Module.Size = -1;
            }
            // A module that never held data (start -1) is simply dropped from the list.
            TempModules.Remove(Module);
            // The shortened buffer is written before the list, so on failure the old list is left
            // in place.
            if (!SetBuffer(Element, ref Buffer))
            {
                return false;
            }
            string Id = GetElementId(Element).ToString();
            // The element's own id goes back into Id, and the remaining module list is written.
            SetValue(Element, REXParameter.ParameterType.Id, ref Id);
            return SetExtensions(Element, ref TempModules);
        }

        /// <summary>Will save your parameters to provided host element.</summary>
        protected bool SaveToElement(TElement Element, REXSystem.DataOperationType Operation, REXExtensionData.DataMode DataModeSet)
        {
            return SaveToElement(Element, Operation, DataModeSet, true);
        }

        protected bool SaveToElement(TElement Element, REXSystem.DataOperationType Operation, REXExtensionData.DataMode DataModeSet, bool SaveData)
        {
            if (Element == null)
            {
                return false;
            }
            // Finds this extension's module, or adds an empty one at the end of the list.
            List<REXExtensionModule> TempModules = GetExtensions(Element);
            REXExtensionModule? Module = null;
            for (int i = 0; i < TempModules.Count; i++)
            {
                if (TempModules[i].Name == ExtensionName)
                {
                    Module = TempModules[i];
                    break;
                }
            }
            if (Module == null)
            {
                Module = new REXExtensionModule();
                Module.Name = ExtensionName;
                Module.Size = -1;
                Module.Start = -1;
                TempModules.Add(Module);
            }
            if (SaveData) {
                List<char>? Buffer = null;
                GetBuffer(Element, ref Buffer);
                if (Buffer == null) {
                    return false;
                }
                // An existing module's old range is cut out first, and later modules move back by
                // its size, so the new data can go at the end.
                if (Module.Start != -1) {
                    Buffer.RemoveRange(Module.Start, Module.Size);
                    for (int i = 0; i < TempModules.Count; i++)
                    {
                        if (!Module.Equals(TempModules[i]))
                        {
                            if (TempModules[i].Start > Module.Start)
                            {
                                TempModules[i].Start -= Module.Size;
                            }
                        }
                    }
                    Module.Start = -1;
                    Module.Size = -1;
                }
                if (Module.Start == -1)
                {
                    // The new data always starts at the current end of the buffer.
                    Module.Start = Buffer.Count;
                }
                // If the hooks fail, the read buffer is dropped, so the element keeps its old
                // values.
                if (!SaveToBuffer(ref Buffer, Operation, DataModeSet))
                {
                    return false;
                }
                if (Module.Size == -1)
                {
                    // The size is the number of characters appended. For example, with B left as
                    // the 4 characters at 0 and A saving 6, A gets start 4 and size 6.
                    Module.Size = Buffer.Count - Module.Start;
                }
                if (!SetBuffer(Element, ref Buffer))
                {
                    return false;
                }
            }
            // Id and Parameters ("name.5") are written even when SaveData is false, so a
            // header-only save still marks the element as using the buffer layout.
            string Id = GetElementId(Element).ToString();
            SetValue(Element, REXParameter.ParameterType.Id, ref Id);
            string Data = REXSystem.ENG_DedicatedVersionName + "." + 5.ToString();
            SetValue(Element, REXParameter.ParameterType.Parameters, ref Data);
            var Success = SetExtensions(Element, ref TempModules);
            if (Success == true && SaveData == true)
            {
                // The context hook runs only after a successful full save.
                Success &= OnSaveContext(Element, Operation, DataModeSet);
            }
            return Success;
        }
        
        /// <summary>Will load your parameters from provided host element.</summary>
        protected bool LoadFromElement(TElement Element, REXSystem.DataOperationType Operation, REXExtensionData.DataMode DataModeSet)
        {
            return LoadFromElement(Element, Operation, DataModeSet, false);
        }

        protected bool LoadFromElement(TElement Element, REXSystem.DataOperationType Operation, REXExtensionData.DataMode DataModeSet, bool Header)
        {
            if (Element == null)
            {
                return false;
            }
            // Uses the base check, so only data that belongs to this extension, seen as Ok or
            // Copied, goes on to load.
            REXParameter.ParameterState State = base.State(Element);
            if ((State != REXParameter.ParameterState.Ok) && (State != REXParameter.ParameterState.Copied))
            {
                return false;
            }
            REXExtensionModule? Module = GetExtensionModule(Element, ExtensionName);
            if (Module == null)
            {
                // No module for this extension counts as success, with nothing loaded.
                return true;
            }
            var Parameters = GetValue(Element, REXParameter.ParameterType.Parameters);
            if (Parameters != null && Parameters != "") {
                // For "name.5", VersionLoaded becomes 5.
                string[] Format = Parameters.Split('.');
                if (Format != null && Format.Length > 1) {
                    Int32.TryParse(Format[1], out VersionLoaded);
                }
            }
            List<char>? Buffer = null;
            GetBuffer(Element, ref Buffer);
            if (Buffer == null)
            {
                return false;
            }
            List<char>? TempBuffer = null;
            // A module that has an id but no data (start -1) leaves TempBuffer null, and the load
            // fails.
            if (Module.Start != -1)
            {
                // The module's slice is taken with the stored start and size, so they must lie
                // inside the joined buffer.
                TempBuffer = Buffer.GetRange(Module.Start, Module.Size);
            }
            if (TempBuffer == null)
            {
                return false;
            }
            var Success = LoadFromBuffer(ref TempBuffer, Operation, DataModeSet, Header);
            if (Success == true)
            {
                // The context hook runs only after the data has loaded.
                Success &= OnLoadContext(Element, Operation, DataModeSet);
            }
            return Success;
        }

        #endregion //Element

        #endregion //Core
    }
    #endregion //REXParametersControl2

    #region REXExtensionModule

    /// <summary>Class that represents a module extension.</summary>
    public class REXExtensionModule
    {
        /// <summary>
        /// Extension name the entry belongs to; entries are matched by it.
        /// </summary>
        public string? Name;
        /// <summary>
        /// Number of characters in the joined buffer, or -1 when there are none.
        /// </summary>
        public int Size;
        /// <summary>
        /// Offset of the first character in the joined buffer, or -1 when there is none.
        /// </summary>
        public int Start;
        /// <summary>
        /// Id of the host element, or -1.
        /// </summary>
        public long Id;

        public const string TAG_MODULE = "<module>";
        public const string TAG_DATA = "<data>";

        protected REXExtensionModule? GetExtensionModule(string Extensions, string Name)
        {
            // Parses the list and returns the first entry whose name is Name exactly, or null.
            List<REXExtensionModule> TempModules = GetExtensions(Extensions);
            for (int i = 0; i < TempModules.Count; i++)
            {
                if (TempModules[i].Name == Name)
                {
                    return TempModules[i];
                }
            }
            return null;
        }

        public static List<REXExtensionModule> GetExtensions(string? Extensions)
        {
            List<REXExtensionModule> TempModules = new List<REXExtensionModule>();
            if (Extensions != null && Extensions != "")
            {
                // Each module text must have four parts split by <data>, with numeric start, size
                // and id; otherwise the index or Convert call throws.
                string[] Modules = Extensions.Split(new string[] { TAG_MODULE }, StringSplitOptions.None);
                foreach (var TempString in Modules)
                {
                    REXExtensionModule TempModule = new REXExtensionModule();
                    string[] TempData = TempString.Split(new string[] { TAG_DATA }, StringSplitOptions.None);
                    // For example, "A<data>0<data>10<data>5" gives name A, start 0, size 10 and id
                    // 5.
                    TempModule.Name = TempData[0];
                    TempModule.Start = Convert.ToInt32(TempData[1]);
                    TempModule.Size = Convert.ToInt32(TempData[2]);
                    TempModule.Id = Convert.ToInt64(TempData[3]);
                    TempModules.Add(TempModule);
                }
            }
            return TempModules;
        }

        public static string BuildExtensions(ref List<REXExtensionModule> Extensions)
        {
            string Value = "";
            foreach (var Temp in Extensions)
            {
                Value += Temp.Name + REXExtensionModule.TAG_DATA;
                Value += Temp.Start.ToString() + REXExtensionModule.TAG_DATA;
                Value += Temp.Size.ToString() + REXExtensionModule.TAG_DATA;
                Value += Temp.Id.ToString();
                // The separator is left out only after the last list entry, matched by reference
                // since Equals is not overridden, giving
                // "A<data>0<data>10<data>5<module>B<data>10<data>4<data>7".
                if (!Temp.Equals(Extensions[Extensions.Count - 1]))
                {
                    Value += REXExtensionModule.TAG_MODULE;
                }
            }
            return Value;
        }

        public REXExtensionModule()
        {
            // A new entry has no data and no host until one is assigned.
            Size = -1;
            Start = -1;
            Id = -1;
        }
    }
    #endregion //REXExtensionModule
}
